using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ModbusCommander {
    /// <summary>
    /// Structure corresponding to a GenericViewEncoder, to be used for serialization.
    /// </summary>
    [DataContract]
    public abstract class ViewEncoder<T> : GenericViewEncoder {

        /// <summary>
        /// Decodes the data. 
        /// </summary>
        /// <returns>The decoded type.</returns>
        /// <param name="data">Data to be decoded.</param>
        /// <param name="offset">Offset within data to begin decoding from.</param>
        /// <param name="length">Length of data.</param>
        protected abstract T Decode(ushort[] data, int offset, int length);

        /// <summary>
        /// Encodes a type. 
        /// </summary>
        /// <param name="data">Data to be encoded, passed back to calling function.</param>
        /// <param name="offset">Offset within data to begin encoding at.</param>
        /// <param name="length">Length of data.</param>
        /// <param name="value">Value to be encoded.</param>
        protected abstract void Encode(ushort[] data, int offset, int length, T value);

        /// <summary>
        /// Generic decode function that calls the typed encoder.
        /// </summary>
        /// <returns>The decoded type.</returns>
        /// <param name="data">Data to be decoded.</param>
        /// <param name="offset">Offset within data to begin decoding from.</param>
        /// <param name="length">Length of data.</param>
        public override object DecodeObject(ushort[] data, int offset, int length) {
            // For a value type T the result is boxed.
            return Decode(data, offset, length);
        }

        /// <summary>
        /// Generic encode function that calls the typed encoder.
        /// </summary>
        /// <param name="data">Data to be encoded, passed back to calling function.</param>
        /// <param name="offset">Offset within data to begin encoding at.</param>
        /// <param name="length">Length of data.</param>
        /// <param name="value">Value to be encoded.</param>
        public override void EncodeObject(ushort[] data, int offset, int length, object value) {
            // The type check runs before the read-only check, so a value of the wrong type gives a
            // FormatException even on a read-only encoder. Null passes the type check. When T is a
            // value type, the cast below throws on null.
            if(!(value is T) && value != null) throw new FormatException("Cannot encode a value of type " + value.GetType());
            if(ReadOnly) throw new Exception("This object is read-only.");
            Encode(data, offset, length, (T)value);
        }
    }
}
