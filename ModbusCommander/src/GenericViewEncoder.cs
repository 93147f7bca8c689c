using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace ModbusCommander {

    /// <summary>
    /// Base class that all View encoders should inherit from.
    /// </summary>
    [DataContract]
    public abstract class GenericViewEncoder : System.ICloneable {

        private static readonly Type[] availableEncoders;

        /// <summary>
        /// Decodes the data. 
        /// </summary>
        /// <returns>The decoded type.</returns>
        /// <param name="data">Data to be decoded.</param>
        /// <param name="offset">Offset within data to begin decoding from.</param>
        /// <param name="length">Length of data.</param>
        public abstract object DecodeObject(ushort[] data, int offset, int length);

        /// <summary>
        /// Encodes a type. 
        /// </summary>
        /// <param name="data">Data to be encoded, passed back to calling function.</param>
        /// <param name="offset">Offset within data to begin encoding at.</param>
        /// <param name="length">Length of data.</param>
        /// <param name="value">Value to be encoded.</param>
        public abstract void EncodeObject(ushort[] data, int offset, int length, object value);

        /// <summary>
        /// Gets the types of all custom View encoders.
        /// </summary>
        /// <returns>A list of Type objects.</returns>
        public static Type[] AvailableTypes {
            get { return availableEncoders; }
        }

        /// <summary>
        /// A property that denotes whether this View accepts writes from the user; it is false by default.
        /// </summary>
        [DataMember()]
        [Browsable(false)]
        public bool ReadOnly { get; set; }

        public GenericViewEncoder() { //Views are read-write by default.
            ReadOnly = false;
        }

        static GenericViewEncoder() {
            Assembly assembly = Assembly.GetAssembly(typeof(GenericViewEncoder));
            // Every type whose namespace is exactly ModbusCommander.ViewEncoders is included,
            // abstract and nested types too. Types in sub-namespaces and in other assemblies are
            // left out.
            availableEncoders = assembly.GetTypes().Where(t => string.Equals(t.Namespace, "ModbusCommander.ViewEncoders", StringComparison.Ordinal)).ToArray();
            // The list is ordered by friendly name, falling back to the type name, using
            // culture-sensitive string comparison.
            Array.Sort(availableEncoders, new FriendlyNameComparer());
        }

        /// <summary>
        /// Sets an existing encoder to its default settings.
        /// </summary>
        /// <param name="encoder">Encoder to set to defaults.</param>
        public static void SetDefaults(GenericViewEncoder encoder) {
            // Uses the runtime type, so properties declared on the concrete encoder are reset as
            // well.
            SetDefaults(encoder, encoder.GetType());
        }

        /// <summary>
        /// Sets an existing encoder to its default settings.
        /// </summary>
        /// <param name="encoder">Encoder to set to defaults.</param>
        /// <param name="encoderType">Type of the encoder (can be base class)</param>
        public static void SetDefaults(GenericViewEncoder encoder, Type encoderType) {
            // Only public instance properties that carry a DefaultValueAttribute are touched. When
            // encoderType is a base class, properties added by subclasses keep their values.
            PropertyInfo[] properties = encoderType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach(PropertyInfo info in properties) {
                DefaultValueAttribute attrib = (DefaultValueAttribute) Attribute.GetCustomAttribute(info, typeof(DefaultValueAttribute));
                if(attrib == null) {
                    continue;
                }
                object o = attrib.Value;
                try {
                    // A property that cannot take the default, for example one with no setter or a
                    // mismatched type, is skipped without error, and the loop goes on.
                    info.SetValue(encoder, o, null);
                }
                catch(Exception) {
                }
            }
        }

        /// <summary>
        /// A nice string to display to the user for the encoder.
        /// </summary>
        /// <returns>The string descriptor.</returns>
        public override string ToString() {
            // Attributes are looked up with inherit set to false, so a subclass without its own
            // FriendlyName shows its type name rather than its base's name.
            object[] res = GetType().GetCustomAttributes(typeof(FriendlyNameAttribute), false);
            if(res.Length > 0) return ((FriendlyNameAttribute) res[0]).Value;
            else return GetType().Name;
        }
        
        /// <summary>
        /// Gets a clone of the encoder.
        /// </summary>
        /// <returns>The cloned object.</returns>
        public object Clone() {
            // The clone is shallow, so reference-type fields are shared with the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Gets the friendly name specified in the attribute of the encoder's real type.
        /// </summary>
        /// <returns>The name.</returns>
        public string FriendlyName() {
            return FriendlyName(GetType());
        }

        /// <summary>
        /// Gets the friendly name for a given encoder type.
        /// </summary>
        /// <param name="viewType">The encoder type to get the name of.</param>
        /// <returns>The friendly name represented by the attribute.</returns>
        public static string FriendlyName(Type viewType) {
            // Inherited attributes are not considered. A type without its own
            // FriendlyNameAttribute falls back to its type name, the same as ToString.
            object[] result = viewType.GetCustomAttributes(typeof(FriendlyNameAttribute), false);
            if(result.Length != 0) return ((FriendlyNameAttribute)result[0]).Value;
            else return viewType.Name;
        }

        /// <summary>
        /// Gets the expression name specified in the attribute of the encoder's real type.
        /// </summary>
        /// <returns>The name.</returns>
        public string ExpressionName() {
            return ExpressionName(GetType());
        }

        /// <summary>
        /// Gets the expression name for a given encoder type.
        /// </summary>
        /// <param name="viewType">The encoder type to get the name of.</param>
        /// <returns>The expression name represented by the attribute.</returns>
        public static string ExpressionName(Type viewType) {
            object[] result = viewType.GetCustomAttributes(typeof(ExpressionNameAttribute), false);
            if(result.Length != 0) return ((ExpressionNameAttribute) result[0]).Value;
            else return viewType.Name;
        }

        /// <summary>
        /// Returns the value of ExpressionLengthAttribute on the runtime type, or 1 when that type
        /// has none.
        /// </summary>
        public ushort ExpressionLength() {
            return ExpressionLength(GetType());
        }

        public static ushort ExpressionLength(Type viewType) {
            object[] result = viewType.GetCustomAttributes(typeof(ExpressionLengthAttribute), false);
            // The int attribute value is cast to ushort without a range check, so values outside 0
            // to 65535 wrap. For example, 70000 becomes 4464.
            if(result.Length != 0) return (ushort) ((ExpressionLengthAttribute) result[0]).Value;
            else return 1;
        }

        public Type ExpressionType() {
            return ExpressionType(GetType());
        }

        public static Type ExpressionType(Type viewType) {
            object[] result = viewType.GetCustomAttributes(typeof(ExpressionTypeAttribute), false);
            // Returns null when the encoder type declares no ExpressionTypeAttribute.
            if(result.Length != 0) return ((ExpressionTypeAttribute) result[0]).Value;
            else return null;
        }

        /// <summary>
        /// Attribute used to provide a human friendly name for a given encoder.
        /// </summary>
        public class FriendlyNameAttribute : Attribute {
            public readonly string Value;

            public FriendlyNameAttribute(string value) {
                this.Value = value;
            }
        }

        public class ExpressionNameAttribute : Attribute {
            public readonly string Value;

            public ExpressionNameAttribute(string value) {
                this.Value = value;
            }
        }

        public class ExpressionLengthAttribute : Attribute {
            public readonly int Value;

            public ExpressionLengthAttribute(int value) {
                this.Value = value;
            }
        }

        public class ExpressionTypeAttribute : Attribute {
            public readonly Type Value;

            public ExpressionTypeAttribute(Type type) {
                this.Value = type;
            }
        }

        internal class FriendlyNameComparer : IComparer<Type> {
            public int Compare(Type x, Type y) {
                // Types without a FriendlyNameAttribute are sorted by their type name.
                return GenericViewEncoder.FriendlyName(x).CompareTo(GenericViewEncoder.FriendlyName(y));
            }
        }
    }
}
