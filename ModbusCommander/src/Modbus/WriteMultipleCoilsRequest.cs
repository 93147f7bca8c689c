/*
 * Builds a Modbus function 15 request that writes a block of coils, one bool per coil. It runs the
 * write through the master device of a ModbusProtocol. Execute either returns an acknowledgement
 * wrapping the request or turns the slave's exception into a timeout or a ModbusException carrying
 * the code.
 */
using System;
using Modbus;

namespace ModbusCommander.Modbus
{
    public class WriteMultipleCoilsRequest : ModbusRequest<GeneralAcknowledgementResponse<WriteMultipleCoilsRequest>>, WriteRequest
    {
        public const byte Code = 15;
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
        public bool[] Values { get; protected set; }

        #endregion

        public WriteMultipleCoilsRequest(ushort address, bool[] values)
        {
            // The block length is the array length, so each bool becomes one coil. A null array
            // throws here.
            Definition = new RegisterBlockDefinition(address, (ushort)values.Length, RegisterType.Coil);
            Values = values;
        }

        public WriteMultipleCoilsRequest(RegisterBlockDefinition definition, bool[] values)
        {
            // The definition must report function code 15 and supply exactly one value per coil.
            // Otherwise an ArgumentException is thrown before anything is stored.
            if (definition.FunctionCode != Code)
                throw new ArgumentException("Function code of register, " + definition.FunctionCode + ", can not be written with the modbus function code " + Code);
            
            if (definition.Length != values.Length)
                throw new ArgumentException("The register is " + definition.Length + " words long, but " + values.Length + " values were provided.");

            Definition = definition;
            Values = values;
        }

        /// <summary>
        /// Only SlaveException is translated; any other failure from the master device propagates
        /// unchanged.
        /// </summary>
        public override GeneralAcknowledgementResponse<WriteMultipleCoilsRequest> Execute(ModbusProtocol master, byte modbusAddress)
        { try
            {
                master.MasterDevice.WriteMultipleCoils(modbusAddress, Address, Values);
                return new GeneralAcknowledgementResponse<WriteMultipleCoilsRequest>(this);
            }
            catch (SlaveException e)
            {
                // A gateway's target-did-not-respond code is reported as a TimeoutException that
                // keeps the slave exception as its inner exception. Every other code becomes a
                // ModbusException.
                if (e.SlaveExceptionCode == (byte)ModbusExceptionCodes.GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND)
                {
                    throw new TimeoutException("A gateway reported that it timed out while waiting for the modbus device to respond.", e);
                }
                throw new ModbusException(new ExceptionResponse<WriteMultipleCoilsRequest>(this, e.SlaveExceptionCode));
            }
        }

        public override void ReceiveVisitor(IModbusRequestVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
