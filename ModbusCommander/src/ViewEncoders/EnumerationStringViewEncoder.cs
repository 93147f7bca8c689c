/*
 * Shows a register value as one of a configured list of labels and turns a typed label back into
 * its index. Both directions go through one shared IntegerViewEncoder, so the register layout and
 * length limits are those of the integer encoding. Decode maps an index to its label, falling back
 * to the bare number. Encode matches the typed text against TextCodes without regard to case, and
 * throws FormatException listing the valid labels when no single entry fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using static ModbusCommander.GenericViewEncoder;
using System.ComponentModel;
using System.Drawing.Design;

namespace ModbusCommander.ViewEncoders
{
	[DataContract]
    [FriendlyName("Enumeration")]
    public class EnumerationStringViewEncoder : ViewEncoder<string>
    {
        /// <summary>
        /// Shared by all instances; it is used only to move the index number in and out of the
        /// registers.
        /// </summary>
        private static ViewEncoder<int> integerEncoder = new IntegerViewEncoder();

        [DataMember]
        [Editor("System.Windows.Forms.Design.StringCollectionEditor,System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor)),
        Description("A list of values, one per line. If the register reads 0, the first one is shown. If it reads 1, the second is shown, and so on."), DisplayName("Values")]
        public List<string> TextCodes { get; set; }

        [DataMember]
        [DisplayName("Allow Partial Matches"),DefaultValue(false),Description("Allows you to enter only the first part of the text in order to write the corresponding index value. The value must not be ambiguous for this to work.")]
        public bool AllowPartialMatches { get; set; }

        public EnumerationStringViewEncoder()
        {
            TextCodes = new List<string>();
        }

        override protected string Decode(ushort[] data, int offset, int length)
        {
            int index = (int)integerEncoder.DecodeObject(data, offset, length);
            // An index past the end of the list is shown as its number, so with labels Off, On a
            // reading of 2 shows "2".
            if (TextCodes.Count > index)
                return TextCodes[index];
            else
                return index.ToString();
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            int exactMatchIndex = -1;
            int partialMatchIndex = -1;
            List<string> partialMatches = new List<string>();

            // Both sides are lowered before comparing. The first exact match ends the loop, so a
            // duplicate label always resolves to its first index, and prefix matches found before
            // it are ignored.
            for (int i = 0; i < TextCodes.Count; i++)
            {
                if (TextCodes[i].ToLower() == value.ToLower())
                {
                    exactMatchIndex = i;
                    break;
                }
                else if (TextCodes[i].ToLower().StartsWith(value.ToLower()))
                {
                    // An empty value is a prefix of every label, so it counts as a partial match
                    // for each entry.
                    partialMatchIndex = i;
                    partialMatches.Add(TextCodes[i]);
                }
            }

            if (exactMatchIndex >= 0)
            {
                integerEncoder.EncodeObject(data, offset, length, exactMatchIndex);
            }
            else if (AllowPartialMatches && partialMatchIndex >= 0 && partialMatches.Count == 1)
            {
                // A prefix is accepted only when it is the sole prefix match. With labels Start,
                // Stop, "st" matches both and falls through to the ambiguity error, while "sta"
                // encodes 0.
                integerEncoder.EncodeObject(data, offset, length, partialMatchIndex);
            }
            else
            {
                StringBuilder sb = new StringBuilder(100);
                foreach (string s in TextCodes)
                {
                    sb.Append(s);
                    sb.Append(", ");
                }
                // The check covers an empty TextCodes list, where there is no trailing separator
                // to strip.
                if (sb.Length > 0)
                    sb.Remove(sb.Length - 2, 2); //remove last comma

                // Several prefix matches give the ambiguity message only when partial matching is
                // on; otherwise the text is reported as not a value.
                if (AllowPartialMatches && partialMatchIndex >= 0 && partialMatches.Count > 1)
                {
                    StringBuilder matchesSb = new StringBuilder(100);
                    foreach (string s in partialMatches)
                    {
                        matchesSb.Append(s);
                        matchesSb.Append(", ");
                    }
                    matchesSb.Remove(matchesSb.Length - 2, 2); //remove last comma
                    throw new FormatException("Value \"" + value + "\" is ambiguous; it matches the beginning of more than one value in this enumeration." +
                                "The matches values are: " + matchesSb.ToString() + 
                                "\r\nValid values are: " + sb.ToString());
                }
                else if (exactMatchIndex == -1)
                {
                    throw new FormatException("Value \"" + value + "\" is not one of the values in this ennumeration" +
                                "\r\nValid values are: " + sb.ToString());
                }
            }
        }

    }
}
