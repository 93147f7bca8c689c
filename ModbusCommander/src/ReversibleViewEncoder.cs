using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace ModbusCommander
{
    /// <summary>
    /// Base class to support viewing a raw value in a different format.  This particular class contains
    /// functionality to provide support for optional different endian-nesses.  Even if you don't use the
    /// functionality, it's suggested you inherit from this class to follow orthoganal design practices.
    /// This class abstracts all the word order fiddling for the inheriting classes and allows them to deal directly
    /// with formatting modbus data in most-significant-register-first order.
    /// </summary>
    [DataContract]
    public abstract class ReversibleViewEncoder<T> : ViewEncoder<T>
    {
        protected abstract override T Decode(ushort[] data, int offset, int length);
        protected abstract override void Encode(ushort[] data, int offset, int length, T value);

        [DataMember]
        [DefaultValue(WordOrderOption.Default)]
        [DisplayName("Multi-register Word Order")]
        public WordOrderOption MultiregisterWordOrder { get; set; }

        /// <summary>
        /// Reverses a copy, so the caller's array keeps its order. A global reverse setting applies
        /// only when this view's word order is Default.
        /// </summary>
        public override object DecodeObject(ushort[] data, int offset, int length)
        {
            // Optionally reverse the word order before parsing when using an input format that uses that
            // little endian register order
            if ((MultiregisterWordOrder == WordOrderOption.Default && SettingsFile.Instance.ReverseWordOrder)
                || MultiregisterWordOrder == WordOrderOption.LeastSignificantFirst)
            {
                data = (ushort[])data.Clone();
                Array.Reverse(data, offset, length);
            }

            // Decode always sees most-significant-register-first data; e.g. registers {0x5678,
            // 0x1234} in least-significant-first order reach it as {0x1234, 0x5678}.
            return Decode(data, offset, length);
        }

        public override void EncodeObject(ushort[] data, int offset, int length, object value)
        {
            if (!(value is T))
            {
                // Null passes the type check and is handed to Encode as default(T).
                if (value != null) // `null` can be cast to anything
                    throw new FormatException("Cannot encode a value of type " + value.GetType());
            }

            // Checked after the type test, so a wrong-typed value gets a FormatException even on a
            // read-only view.
            if (ReadOnly)
                throw new Exception("This object is read-only.");

            // Encode writes most-significant-first, then the same reverse step puts the registers
            // into device order.
            Encode(data, offset, length, (T)value);
            
            // Optionally reverse the word order after parsing when using an input format that uses that
            // little endian register order
            if ((MultiregisterWordOrder == WordOrderOption.Default && SettingsFile.Instance.ReverseWordOrder)
                || MultiregisterWordOrder == WordOrderOption.LeastSignificantFirst)
                    Array.Reverse(data, offset, length);
        }
    }
}
