/*
 * Builds a Modbus function 16 request that writes a block of holding registers from a ushort
 * array, one value per register. It runs the write through the master device of a ModbusProtocol.
 * Execute returns an acknowledgement wrapping the request, or converts the slave's exception into
 * a timeout or a ModbusException holding the code.
 */
using System;
using Modbus;
using System.Numerics;

namespace ModbusCommander.Modbus
{
    public class WriteMultipleRegistersRequest : ModbusRequest<GeneralAcknowledgementResponse<WriteMultipleRegistersRequest>>, WriteRequest
    {
        public const byte Code = 16;
        public override byte FunctionCode
        {
            get { return Code; }
        }

        #region WriteRequest Members

        public ushort Address
        {
            get { return Definition.Address; }
        }

        public ushort Length
        {
            get { return Definition.Length; }
        }

        public RegisterBlockDefinition Definition { get; protected set; }
        public ushort[] Values { get; protected set; }

        #endregion

        public WriteMultipleRegistersRequest(ushort address, ushort[] values)
        {
            // The block length is taken from the array length, so a null array throws here.
            Definition = new RegisterBlockDefinition(address, (ushort)values.Length, RegisterView.Registers);
            Values = values;
        }

        public WriteMultipleRegistersRequest(RegisterBlockDefinition definition, ushort[] values)
        {
            // The definition must report function code 16 and hold exactly as many registers as
            // values are given. Otherwise an ArgumentException is thrown and nothing is stored.
            if (definition.FunctionCode != Code)
                throw new ArgumentException("Function code of register, " + definition.FunctionCode + ", can not be written with the modbus function code " + Code);
            
            if (definition.Length != values.Length)
                throw new ArgumentException("The register is " + definition.Length + " words long, but " + values.Length + " values were provided.");

            Definition = definition;
            Values = values;
        }

        /// <summary>
        /// Only SlaveException is translated here; other failures from the master device reach the
        /// caller as they are.
        /// </summary>
        public override GeneralAcknowledgementResponse<WriteMultipleRegistersRequest> Execute(ModbusProtocol master, byte modbusAddress)
        { try
            {
                master.MasterDevice.WriteMultipleRegisters(modbusAddress, Address, Values);
                return new GeneralAcknowledgementResponse<WriteMultipleRegistersRequest>(this);
            }
            catch (SlaveException e)
            {
                // A gateway timeout code becomes a TimeoutException wrapping the slave exception.
                // Any other code is wrapped in an ExceptionResponse and thrown as a
                // ModbusException.
                if (e.SlaveExceptionCode == (byte)ModbusExceptionCodes.GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND)
                {
                    throw new TimeoutException("A gateway reported that it timed out while waiting for the modbus device to respond.", e);
                }
                throw new ModbusException(new ExceptionResponse<WriteMultipleRegistersRequest>(this, e.SlaveExceptionCode));
            }
        }

        public override void ReceiveVisitor(IModbusRequestVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
