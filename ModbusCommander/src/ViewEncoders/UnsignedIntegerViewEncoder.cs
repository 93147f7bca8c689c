/*
 * Reads and writes an unsigned 32-bit integer held in one or two registers, with the first
 * register holding the high 16 bits; any other length throws FormatException.
 */
using System;
using System.Runtime.Serialization;
using static ModbusCommander.GenericViewEncoder;

namespace ModbusCommander.ViewEncoders
{ 
	[DataContract]
    [FriendlyName("Unsigned Integer")]
    [ExpressionName("uint")]
    [ExpressionLength(2)]
    [ExpressionType(typeof(uint))]
    public class UnsignedIntegerViewEncoder : ReversibleViewEncoder<uint>
    {

        protected override uint Decode(ushort[] data, int offset, int length)
        {
            // In the two-register case the cast to uint comes before the shift, so the high word
            // stays unsigned: 0x0001, 0x0002 gives 65538.
            if (length == 1)
                return data[offset];
            else if (length == 2)
                return ((uint)data[offset]<<16) | data[offset + 1];
            else
                throw new FormatException("Cannot decode an integer larger than 32 bits");
        }

        protected override void Encode(ushort[] data, int offset, int length, uint value)
        {
            // A single register keeps only the low 16 bits, so 70000 is stored as 4464.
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
