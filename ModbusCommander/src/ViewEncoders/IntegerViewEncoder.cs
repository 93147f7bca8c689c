/*
 * Reads and writes a signed 32-bit integer held in one or two registers, with the first register
 * holding the high 16 bits; any other length throws FormatException.
 */
using System;
using System.Runtime.Serialization;
using static ModbusCommander.GenericViewEncoder;

namespace ModbusCommander.ViewEncoders
{ 
	[DataContract]
    [FriendlyName("Integer")]
    [ExpressionName("int")]
    [ExpressionLength(2)]
    [ExpressionType(typeof(int))]
    public class IntegerViewEncoder : ReversibleViewEncoder<int>
    {

        protected override int Decode(ushort[] data, int offset, int length)
        {
            // In the two-register case the high register is shifted into the sign bit, so 0xFFFF,
            // 0xFFFF decodes as -1; a single register is not sign-extended and reads as 0 to
            // 65535.
            if (length == 1)
                return data[offset];
            else if (length == 2)
                return (data[offset]<<16) | data[offset + 1];
            else
                throw new FormatException("Cannot decode an integer larger than 32 bits");
        }

        protected override void Encode(ushort[] data, int offset, int length, int value)
        {
            // Only the low 16 bits are kept, so -1 stores 0xFFFF, which reads back as 65535.
            if (length == 1)
                data[offset] = (ushort)(value & 0xFFFF);
            else if (length == 2)
            {
                data[offset] = (ushort)(value >> 16);
                data[offset + 1] = (ushort)(value & 0xFFFF);
            }
            else
                throw new FormatException("Cannot encode an integer larger than 32 bits");
        }

    }
}
