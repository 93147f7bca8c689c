/*
 * Shows a block of registers as one hexadecimal number, with the first register most significant
 * and an optional indicator before or after it. It parses such text, or plain decimal, back into
 * the same registers. Both directions go through BigInteger, whose byte arrays are little-endian
 * two's complement, so register order is reversed on the way in and out.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Globalization;
using System.Numerics;
using ModbusCommander.Properties;

namespace ModbusCommander.ViewEncoders
{
    [GenericViewEncoder.FriendlyName("Hexadecimal")]
    [DataContract]
    public class HexadecimalStringViewEncoder : ReversibleViewEncoder<string>
    {
        [DataMember]
        [DefaultValue("0x")]
        [DisplayName("Hexadecimal Indicator")]
        [Description("Text used to visually indicate that the number is in hexadecimal, such as a leading 0x, or a trailing h")]
        public string HexadecimalIndicator { get; set; }
        [DataMember]
        [DefaultValue(false)]
        [DisplayName("Indicator After Value")]
        [Description("Display the Hexadecimal Indicator trailing the value, instead of before it")]
        public bool IndicatorAfterValue { get; set; }

        protected override string Decode(ushort[] values, int offset, int length)
        {
            byte[] byteArray = new byte[length * 2];
            // Bytes are filled from the last register backwards, so registers 0x1234 and 0x5678
            // give the bytes 78 56 34 12.
            for (int i = 0; i < length * 2; i += 2)
            {
                byteArray[i] = (byte)(values[offset + length - 1 - i / 2] & 0xFF);//least significant
                byteArray[i + 1] = (byte)(values[offset + length - 1 - i / 2] >> 8);//most significant
            }
            //"Cast" it as a big-integer
            BigInteger bigint = new BigInteger(byteArray);
            // Pads to four hex digits per register, so registers 0x0012 and 0x3456 print as
            // 0x00123456 with indicator 0x.
            string strVal = bigint.ToString("X" + (length * 4));

            return (IndicatorAfterValue?"":HexadecimalIndicator)+strVal + (IndicatorAfterValue ? HexadecimalIndicator : "");
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            BigInteger bigint;

            // The indicator is matched case-insensitively, on the side chosen by
            // IndicatorAfterValue. Text without it is read as decimal, so "10" stores 0x000A.
            if (!IndicatorAfterValue && value.ToLower().StartsWith(HexadecimalIndicator.ToLower()))
            {
                value = value.Substring(HexadecimalIndicator.Length);//strip the HexadecimalIndicator, it's redundant
                // The added leading 0 stops BigInteger from reading a first digit of 8 to F as a
                // sign, so "FFFF" is 65535, not -1.
                bigint = BigInteger.Parse("0" + value, NumberStyles.HexNumber);
            }
            else if (IndicatorAfterValue && value.ToLower().EndsWith(HexadecimalIndicator.ToLower()))
            {
                value = value.Substring(0, value.Length - HexadecimalIndicator.Length);
                bigint = BigInteger.Parse("0" + value, NumberStyles.HexNumber);
            }
            else
            {
                bigint = BigInteger.Parse(value, NumberStyles.Number);
            }

            byte[] byteArray = new byte[length * 2];
            byte[] bieByteArray = bigint.ToByteArray();
            int exempt = bieByteArray.Length;
            // The zero sign byte of a positive value needs no register space: 0xFFFF is FF FF 00.
            if (bigint.Sign > 0 && bieByteArray[exempt - 1] == 0)
                exempt--;
            // (exempt - 1) / 2 + 1 is the number of registers the bytes need; for example, 3 bytes
            // need 2 registers.
            if ((exempt - 1) / 2 + 1 > length)
            {
                throw new FormatException("Integer " + value + " will not fit in a " + (length * 16)
                    + "-bit register.\r\nIt requires at least a " + (((exempt - 1) / 2 + 1) * 16) + "-bit register to store.");
            }
            Array.Copy(bieByteArray, byteArray, exempt);
            // Negative values are sign-extended with 0xFF, so -1 fills every register.
            if (bigint.Sign < 0)
                for (int i = exempt; i < byteArray.Length; i++)
                    byteArray[i] = 0xFF;
            // Byte pairs go to registers from the last one backwards, the reverse of Decode.
            for (int i = 0; i < byteArray.Length; i += 2)
            {
                data[offset + length - 1 - i/2] = (ushort)((byteArray[i + 1] << 8) | (byteArray[i]));
            }
        }

        public HexadecimalStringViewEncoder()
        {
        }
    }
}
