using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using static ModbusCommander.GenericViewEncoder;

namespace ModbusCommander.ViewEncoders
{
    /// <summary>
    /// Shows a register value as its text in TextCodes, in a drop-down list, and writes a chosen
    /// text back as its value. A value with no text is shown as the number.
    /// </summary>
    [DataContract]
    [FriendlyName("Enumeration (By Value)")]
    public class EnumerationViewEncoder : ViewEncoder<string>
    {
        private static ViewEncoder<int> integerEncoder = new IntegerViewEncoder();

        [DataMember]
        [DisplayName("Values")]
        [Description("The text shown for each register value.")]
        public Dictionary<int, string> TextCodes { get; set; }

        public EnumerationViewEncoder()
        {
            TextCodes = new Dictionary<int, string>();
        }

        protected override string Decode(ushort[] data, int offset, int length)
        {
            int value = (int)integerEncoder.DecodeObject(data, offset, length);
            string text;
            return TextCodes.TryGetValue(value, out text) ? text : value.ToString();
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            foreach (KeyValuePair<int, string> code in TextCodes)
            {
                if (string.Equals(code.Value, value, StringComparison.OrdinalIgnoreCase))
                {
                    integerEncoder.EncodeObject(data, offset, length, code.Key);
                    return;
                }
            }
            throw new FormatException("Value \"" + value + "\" is not one of the values in this enumeration.\r\nValid values are: " + string.Join(", ", TextCodes.Values));
        }
    }
}
