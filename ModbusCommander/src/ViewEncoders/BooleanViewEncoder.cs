using System.Runtime.Serialization;
using static ModbusCommander.GenericViewEncoder;

namespace ModbusCommander.ViewEncoders
{
    /// <summary>
    /// Shows registers or coils as one check box: checked when any of them is nonzero. Checked
    /// writes 1 and unchecked 0.
    /// </summary>
    [DataContract]
    [FriendlyName("Check Box")]
    public class BooleanViewEncoder : ViewEncoder<bool>
    {
        protected override bool Decode(ushort[] data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
                if (data[i] != 0)
                    return true;
            return false;
        }

        protected override void Encode(ushort[] data, int offset, int length, bool value)
        {
            for (int i = offset; i < offset + length; i++)
                data[i] = 0;
            if (value)
                data[offset + length - 1] = 1;
        }
    }
}
