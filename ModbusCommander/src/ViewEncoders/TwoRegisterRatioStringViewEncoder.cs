/*
 * Shows a block of at least two registers as two unsigned integers joined by a divider character,
 * such as 3:4. The first half of the registers holds the left number and the second half holds the
 * right one. Encode requires exactly one divider, rejects negative numbers, and writes each number
 * into its half, most significant register first.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Globalization;
using System.Numerics;
using System.Linq;

namespace ModbusCommander.ViewEncoders
{
    [GenericViewEncoder.FriendlyName("Two-Register Ratio")]
    [DataContract]
    public class TwoRegisterRatioStringViewEncoder : ViewEncoder<string>
    {
        [DataMember]
        [DefaultValue(':')]
        public char Divider { get; set; }
        

        protected override string Decode(ushort[] data, int offset, int length)
        {
            if (length < 2)
                throw new FormatException("Two-register ratios must be at least 32-bits long.");
            byte[] fullBytes = new byte[length * 2];
            // Bytes run from the last register back, so the first half of the array belongs to the
            // right-hand number.
            for (int i = 0; i < fullBytes.Length; i += 2)
            {
                fullBytes[i] = (byte)(data[offset + length - 1 - i / 2] & 0xFF);//least significant
                fullBytes[i + 1] = (byte)(data[offset + length - 1 - i / 2] >> 8);//most significant
            }
            //About to do substring(): 
            byte[] lowBytes = new byte[data.Length+1];
            byte[] highBytes = new byte[data.Length+1];
            // Each half gets length bytes, which is half of the field's 2*length bytes. The rest
            // of each buffer stays zero, so BigInteger reads both halves as non-negative;
            // registers 0x0003 and 0x0004 give "3:4".
            Array.Copy(fullBytes, lowBytes, length);
            Array.Copy(fullBytes, length, highBytes, 0, length);
            lowBytes[data.Length] = 0;
            highBytes[data.Length] = 0;
            BigInteger lowInt = new BigInteger(lowBytes);
            BigInteger highInt = new BigInteger(highBytes);
            // "n0" uses the current culture's group separator, giving 1,000:3 in an English
            // culture.
            return highInt.ToString("n0") + Divider + lowInt.ToString("n0");
        }

        protected override void Encode(ushort[] data, int offset, int length, string s)
        {
            if(length < 2)
                throw new FormatException("Two-register ratios must be at least 32-bits long.");
            if (!s.Contains(Divider))
                throw new FormatException("Ratios must contain a \""+Divider+"\" character.");
            if (!(s.IndexOf(Divider) == s.LastIndexOf(Divider)))
                throw new FormatException("Ratios must only contain one \""+Divider+"\" character.");
            string[] numbers = s.Split(Divider);
            // From here on, length is the register count for each number; the left number starts
            // at offset and the right one follows it.
            length /= 2;
            foreach (string str in numbers)
            {
                BigInteger integer;
                // Only a lowercase 0x is recognized, and a leading 0 is added so a first digit of
                // 8 to F is not read as a sign.
                if (str.StartsWith("0x"))
                {
                    integer = BigInteger.Parse("0" + str.Substring(2), NumberStyles.HexNumber);//"0x" followed by "0x0f" brings problems
                }
                else
                {
                    integer = BigInteger.Parse(str, NumberStyles.Number);
                }
                if (integer.Sign < 0)
                    throw new FormatException("Integer " + str + " can not be negative in a ratio.");
                byte[] byteBuf = new byte[length*2];
                byte[] inByteBuf = integer.ToByteArray();
                int exempt = inByteBuf.Length;
                // A trailing zero sign byte takes no space, so 65535 (FF FF 00) fits in one
                // register.
                if (inByteBuf[inByteBuf.Length - 1] == 0)
                    exempt--;
                if ((exempt - 1) / 2 + 1 > (length))
                    throw new FormatException("Integer " + str + " will not fit in a " + (length * 16) + "-bit register.");
                Array.Copy(inByteBuf, byteBuf, exempt);
                // Writes this number's registers most significant first; any unused high registers
                // get zero.
                for (int i = 0; i < byteBuf.Length; i += 2)
                {
                    data[offset + length - 1 - i/2] = (ushort)((byteBuf[i + 1] << 8) | (byteBuf[i])); //opposite sequencing shit
                }
                offset += length;
            }
        }


        public TwoRegisterRatioStringViewEncoder()
            : base()
        {
            // The parameterless constructor uses ':' as the divider.
            Divider = ':';
        }
        public TwoRegisterRatioStringViewEncoder(char divider)
            : base()
        {
            Divider = divider;
        }


    }
}
