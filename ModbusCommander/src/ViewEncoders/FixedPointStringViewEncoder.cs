using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Numerics;
using static ModbusCommander.GenericViewEncoder;
using System.ComponentModel;
using System.Globalization;

namespace ModbusCommander.ViewEncoders
{
    /// <summary>
    /// Stores a decimal as a scaled signed integer: with 2 decimal places, raw 1234 is shown as
    /// 12.34 followed by Units.
    /// </summary>
    [FriendlyName("Fixed-Point")]
    [DataContract]
    public class FixedPointStringViewEncoder : ReversibleViewEncoder<string>, HasUnits
    {
        [DataMember, DefaultValue(2),DisplayName("Decimal Places")]
        public int DecimalPlaces { get; set; }

        [DataMember, DefaultValue("")]
        public string Units { get; set; }

        /// <summary>
        /// The first register is the most significant; the bytes are reversed so BigInteger, which
        /// reads little-endian two's complement, gets the same number.
        /// </summary>
        protected override string Decode(ushort[] values, int offset, int length)
        {
            byte[] data = new byte[length * 2];

            //reverse the order of the registers and swap each pair of bytes
            for (int i = 0; i < data.Length; i += 2)
            {
                data[i] = (byte)(values[offset + length - 1 - i / 2] & 0xFF);
                data[i + 1] = (byte)(values[offset + length - 1 - i / 2] >> 8);
            }

            BigInteger val = new BigInteger(data);
            // Padding to DecimalPlaces + 1 digits keeps a leading zero, so raw 5 with 2 places
            // gives "0.05", not ".05".
            String valStr = val.ToString("d" + (DecimalPlaces + 1));
            while (valStr.Length < (DecimalPlaces + 1))
                valStr = "0" + valStr;

            return valStr.Substring(0, valStr.Length - DecimalPlaces) + (DecimalPlaces > 0 ? "." : "") + valStr.Substring(valStr.Length - DecimalPlaces) + Units;
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            // Units are matched ignoring case and removed before parsing, so "12.5 V" and "12.5"
            // give the same result.
            if (Units != null &&
                Units != String.Empty &&
                value.ToLower().EndsWith(Units.ToLower().Trim()))
                value = value.Substring(0, value.Length - Units.Trim().Length).Trim();

            if (value.IndexOf('.') != value.LastIndexOf('.'))
                throw new FormatException("Fixed-Point numbers can not contain more than one decimal point.");

            // Digits are padded or cut to DecimalPlaces after the point, then the point is dropped:
            // "1.5" and "1.504" with 2 places become 150.
            if (!value.Contains('.'))
                value = value + "." + new String('0', DecimalPlaces);
            else if (value.IndexOf('.') >= (value.Length - DecimalPlaces)) //too few digits after the '.'
                value = value + new String('0', DecimalPlaces - ((value.Length - 1) - value.IndexOf('.')));
            else //too many digits after the '.'
                value = value.Substring(0, value.IndexOf('.') + 1 + DecimalPlaces);
            value = value.Replace(".", "");

            BigInteger bi;
            // With "0x", the digits before the point are hex and the decimal places are scaled
            // on: "0x10" with 2 places gives 1600.
            if (value.StartsWith("0x"))
            {
                value = value.Substring(2);
                bi = BigInteger.Parse(value.Substring(0, value.Length - DecimalPlaces), NumberStyles.HexNumber) * BigInteger.Pow(10, DecimalPlaces)
                    + BigInteger.Parse("0" + value.Substring(value.Length - DecimalPlaces));

            }
            else
            {
                bi = BigInteger.Parse(value, NumberStyles.Number);
            }

            byte[] bytes = new byte[length * 2];
            byte[] bigIntBytes = bi.ToByteArray();
            // The byte count is rounded up to whole registers; two's complement may add a sign
            // byte, so 32768 needs two registers.
            if (((bigIntBytes.Length - 1) / 2 + 1) > length)
                throw new FormatException("Fixed-Point Integer" + value + " will not fit in a " + (length * 16) + "-bit register.");
            Array.Copy(bigIntBytes, bytes, bigIntBytes.Length);
            // Negative values are sign-extended with 0xFF, so -1 fills every register.
            if (bi.Sign < 0)
                for (int i = bigIntBytes.Length; i < bytes.Length; i++)
                    bytes[i] = 0xFF;
            // Copies bytes into registers in reverse order.
            for (int i = 0; i < bytes.Length; i += 2)
            {
                data[offset + length - 1 - i / 2] = (ushort)((bytes[i + 1] << 8) | bytes[i]);
            }
        }

        public FixedPointStringViewEncoder() : this(2)
        {
        }

        public FixedPointStringViewEncoder(int decimalPlaces)
        {
            DecimalPlaces = decimalPlaces;
        }

    }
}
