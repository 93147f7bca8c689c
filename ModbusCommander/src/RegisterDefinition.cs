using System.Runtime.Serialization;

namespace ModbusCommander
{
    /// <summary>
    /// A block of exactly one register; the default is address 0 with function code 3.
    /// </summary>
    [DataContract]
    public class RegisterDefinition : RegisterBlockDefinition
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public RegisterDefinition() : this(0, 3) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public RegisterDefinition(ushort address, byte functionCode = 3)
            : base(address, 1, functionCode) { }
    }
}
