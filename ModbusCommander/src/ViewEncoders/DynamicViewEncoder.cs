using System;
using System.Runtime.Serialization;
using static ModbusCommander.GenericViewEncoder;

namespace ModbusCommander.ViewEncoders
{
    /// <summary>
    /// Shows an expression view's result as it comes, in whatever type the expression gives.
    /// Expression views do not read registers through their encoder, so this one decodes none.
    /// </summary>
    [DataContract]
    [FriendlyName("Dynamic")]
    public class DynamicViewEncoder : GenericViewEncoder
    {
        public override object DecodeObject(ushort[] data, int offset, int length)
        {
            throw new NotSupportedException("The dynamic format only shows the results of expressions.");
        }

        public override void EncodeObject(ushort[] data, int offset, int length, object value)
        {
            throw new NotSupportedException("The dynamic format only shows the results of expressions.");
        }
    }
}
