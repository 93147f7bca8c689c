/*
 * Binds a view to one register block: it names that block as the only one to read, takes that
 * block's exception from the poll's data, and decodes the block's registers with the view's
 * encoder.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace ModbusCommander
{
    /// <summary>
    /// A view of one register block, decoded and encoded by its encoder.
    /// </summary>
    [DataContract]
    public class RegisterView : View
    {
        /// <summary>
        /// The function code of holding registers.
        /// </summary>
        public const byte Registers = RegisterType.HoldingRegister;

        [DataMember]
        public RegisterBlockDefinition Register { get; set; }

        public RegisterView(RegisterBlockDefinition definition, Point location, GenericViewEncoder encoder, string label)
            : base(location, encoder, label)
        {
            Register = definition;
        }

        public override object UpdateData(DataBlockCollection data)
        {
            // Decoding starts at index 0 and spans Register.Length registers, so the returned
            // array is read as beginning at this block's first register.
            return Encoder.DecodeObject(data.GetData(Register), 0, Register.Length);
        }

        public override Exception GetException(DataBlockCollection data)
        {
            return data.GetException(Register);
        }

        public override RegisterBlockDefinition[] RequiredRegisters()
        {
            // The view depends on its own block alone.
            return new RegisterBlockDefinition[] { Register };
        }
    }
}
