/*
 * Defines a single register as a register block of length one at the given address, a holding
 * register unless another function code is given.
 */
using System.Runtime.Serialization;

namespace ModbusCommander
{
    [DataContract]
    public class RegisterDefinition : RegisterBlockDefinition
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public RegisterDefinition() : this(0, RegisterType.HoldingRegister) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public RegisterDefinition(ushort address, byte functionCode = RegisterType.HoldingRegister)
            : base(address, 1, functionCode) { }
    }
}
