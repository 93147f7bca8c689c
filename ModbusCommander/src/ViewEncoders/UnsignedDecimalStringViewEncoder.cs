/*
 * Reuses the signed encoder's settings and Format but treats the registers as a non-negative
 * integer. Decode appends a zero byte so a set top bit is not read as a sign. Encode rejects
 * negatives and lets a value use every bit of the field.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Globalization;
using System.Numerics;

namespace ModbusCommander.ViewEncoders
{
    [GenericViewEncoder.FriendlyName("Decimal Number (Unsigned)")]
    [DataContract]
    public class UnsignedDecimalStringViewEncoder : SignedDecimalStringViewEncoder
    {
        protected override string Decode(ushort[] values, int offset, int length)
        {
            // The extra byte stays zero, so a single 0xFFFF register decodes to 65535 instead of
            // -1.
            byte[] byteArray = new byte[length * 2+1];
            for (int i = 0; i < byteArray.Length-1; i += 2)
            {
                byteArray[i] = (byte)(values[offset + length - 1 - i / 2] & 0xFF);//least significant
                byteArray[i + 1] = (byte)(values[offset + length - 1 - i / 2] >> 8);//most significant
            }
            byteArray[byteArray.Length-1] = 0;
            //"Cast" it as a big-integer
            BigInteger bigint = new BigInteger(byteArray);

            return Format(bigint);
        }

        protected override void Encode(ushort[] data, int offset, int length, string value)
        {
            //if the user puts in the units, like a dumbass, deal with it
            if (Units != null && Units != string.Empty && value.ToLower().EndsWith(Units.ToLower().Trim()))
                value = value.Substring(0, value.Length - Units.Trim().Length).Trim();
            BigInteger bigint;

            // Only a lowercase 0x is recognized, and the added leading 0 keeps hex digits 8 to F
            // from being read as negative.
            if (value.StartsWith("0x"))
            {
                value = value.Substring(2);//strip the "0x"
                bigint = BigInteger.Parse("0" + value, NumberStyles.HexNumber);
            }
            else
            {
                bigint = BigInteger.Parse(value, NumberStyles.Number);
            }
            // Negative text fails here, before any register is written.
            if (bigint.Sign < 0)
                throw new FormatException("Unsigned integer " + value + " can not be negative.");

            byte[] byteArray = new byte[length*2];
            byte[] bieByteArray = bigint.ToByteArray();
            int exempt = bieByteArray.Length;
            if (bieByteArray[bieByteArray.Length - 1] == 0)
                exempt--;// take 0 bit as exampt
            // 65535 is FF FF 00, so dropping the sign byte leaves 2 bytes and one register. 65536
            // is 00 00 01, which needs two registers.
            if ((exempt - 1) / 2 + 1 > length )
            {
                throw new FormatException("Unsigned integer " + value + " will not fit in a " + (length * 16)
                    + "-bit register.\r\nIt requires at least a " + (((exempt - 1) / 2 + 1) * 16) + "-bit register to store.");
            }
            Array.Copy(bieByteArray, byteArray, exempt);
            // Byte pairs are written from the last register backwards, and any unused high
            // registers end up zero.
            for (int i = 0; i < byteArray.Length; i += 2)
            {
                data[offset + length - 1 - i/2] = (ushort)((byteArray[i + 1] << 8) | (byteArray[i]));
            }
        }

        public UnsignedDecimalStringViewEncoder()
            : this(null)
        { }

        public UnsignedDecimalStringViewEncoder(string units, int leadingZeroes = 0)
            : base(units, leadingZeroes)
        { }
    }
}
