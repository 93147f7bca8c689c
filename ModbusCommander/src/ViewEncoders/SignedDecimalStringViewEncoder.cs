/*
 * Shows a block of registers as one signed two's-complement integer, with the first register most
 * significant, and parses decimal or 0x-prefixed text back into it. Decode and Encode map register
 * order to BigInteger's little-endian bytes. Format, which the unsigned subclass also uses,
 * applies leading zeroes, digit grouping and units.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Globalization;
using System.Numerics;

namespace ModbusCommander.ViewEncoders
{
    [GenericViewEncoder.FriendlyName("Decimal Number (Signed)")]
    [DataContract]
    public class SignedDecimalStringViewEncoder : ReversibleViewEncoder<string>, HasUnits
    {
        [DataMember]
        [DefaultValue("")]
        public string Units { get; set; }
        /// <summary>
        /// Zero selects grouped "n0" output. Any other value pads with "d" to that many digits and
        /// uses no group separators, so 42 with 5 becomes "00042".
        /// </summary>
        [DataMember]
        [DefaultValue(0)]
        [DisplayName("Leading Zeroes")]
        public int LeadingZeroes { get; set; }
        [DataMember]
        [DefaultValue(DigitGroupingOption.Default)]
        [DisplayName("Digit Grouping")]
        public DigitGroupingOption DigitGrouping { get; set; }

        protected override string Decode(ushort[] values, int offset, int length)
        {
            byte[] byteArray = new byte[length * 2];
            // Bytes are taken from the last register back, and BigInteger treats a set top bit as
            // negative, so a single 0xFFFF register decodes to -1.
            for (int i = 0; i < byteArray.Length; i += 2)
            {
                byteArray[i] = (byte)(values[offset + length - 1 - i / 2] & 0xFF);//least significant
                byteArray[i + 1] = (byte)(values[offset + length - 1 - i / 2] >> 8);//most significant
            }
            //"Cast" it as a big-integer
            BigInteger bigint = new BigInteger(byteArray);

            return Format(bigint);
        }

        protected string Format(BigInteger bigint)
        {
            NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            
            // Default defers to the global setting; True keeps the culture's separator and False
            // removes it.
            if (DigitGrouping == DigitGroupingOption.Default)
            {
                if (!SettingsFile.Instance.DigitGrouping)
                    nf.NumberGroupSeparator = "";
            }
            else
            {
                if (DigitGrouping == DigitGroupingOption.False)
                    nf.NumberGroupSeparator = "";
            }

            string valueStr;
            if (LeadingZeroes == 0)
                valueStr = bigint.ToString("n0", nf);
            else
                valueStr = bigint.ToString("d" + LeadingZeroes, nf);
            
            // Units follow the number directly, with no separator.
            if (Units != null)
                valueStr += Units;

            return valueStr;
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            //if the user puts in the units, like a dumbass, deal with it
            if (Units != null && Units != string.Empty && value.ToLower().EndsWith(Units.ToLower().Trim()))
                value = value.Substring(0, value.Length - Units.Trim().Length).Trim();
            BigInteger bigint;

            // The 0x prefix is matched case-insensitively, and its digits are read as two's
            // complement. So 0xFF gives -1 and fills one register with 0xFFFF, while a first digit
            // of 0 to 7 keeps the value positive.
            if (value.ToLower().StartsWith("0x"))
            {
                value = value.Substring(2);//strip the "0x"
                bigint = BigInteger.Parse(value, NumberStyles.HexNumber);
            }
            else
            {
                bigint = BigInteger.Parse(value, NumberStyles.Number);
            }

            byte[] byteArray = new byte[length * 2];
            byte[] bieByteArray = bigint.ToByteArray();
            // The size counts BigInteger's sign byte. For one register, 40000 becomes bytes 40 9C
            // 00, which needs two registers, and the message suggests Unsigned because 40000 is
            // below 65536.
            if ((bieByteArray.Length-1)/2+1 > length)
            {
                throw new FormatException("Signed integer " + value + " will not fit in a " + (length * 16)
                    + "-bit register.\r\nIt requires at least a " + (((bieByteArray.Length - 1) / 2 + 1) * 16) + "-bit register to store." + (bigint.Sign > 0 && bigint < (BigInteger.One << (length * 16)) ? "\r\nAlternatively, try setting this field's format to Unsigned Integer." : ""));
            }
            Array.Copy(bieByteArray, byteArray, bieByteArray.Length);
            // Filling the spare bytes with 0xFF keeps a negative value intact in a wider field, so
            // -2 is stored as 0xFFFE.
            if((bieByteArray[bieByteArray.Length-1] & 0x80) > 0)//check sign integer
            {
                for (int i = bieByteArray.Length; i < byteArray.Length; i++)
                    byteArray[i] = 0xFF;//extend bits.
            }
            // Byte pairs are written from the last register backwards, mirroring Decode.
            for (int i = 0; i < byteArray.Length; i += 2)
            {
                data[offset + length - 1 - i/2] = (ushort)((byteArray[i + 1] << 8) | (byteArray[i]));
            }
        }

        public SignedDecimalStringViewEncoder()
            : this(null)
        { }

        /// <summary>
        /// The parameterless constructor comes here with null units and no leading zeroes.
        /// </summary>
        public SignedDecimalStringViewEncoder(string units, int leadingZeroes = 0)
        {
            Units = units;
            LeadingZeroes = leadingZeroes;
        }
    }
}
