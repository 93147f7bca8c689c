/*
 * Writes one coil through the master's WriteSingleCoil and returns an acknowledgement that carries
 * only the request. A slave exception becomes a TimeoutException when a gateway reports that the
 * target did not respond, and otherwise a ModbusException wrapping an exception response for this
 * request. Other exceptions pass through.
 */
using System;

namespace ModbusCommander.Modbus
{
	public class WriteSingleCoilRequest : ModbusRequest<GeneralAcknowledgementResponse<WriteSingleCoilRequest>>, WriteRequest
	{
		public const byte Code = 0x5;

		public override byte FunctionCode { get { return Code; } }

		// Address of single bit
		public ushort Address { get { return Definition.Address; } }
		/// <summary>
		/// Fixed at 1 whatever the definition's length.
		/// </summary>
		public ushort Length { get { return 1; } }
		public RegisterBlockDefinition Definition { get; protected set; }
		public bool Value { get; protected set; }

		public WriteSingleCoilRequest(ushort address, bool value)
		{
			// Builds a coil definition at the given address.
			Definition = new RegisterDefinition(address, RegisterType.Coil);
			Value = value;
		}

		public WriteSingleCoilRequest(RegisterBlockDefinition definition, bool value)
		{
			if (definition.FunctionCode != Code)
				throw new ArgumentException("Function code of register, " + definition.FunctionCode + ", can not be written with the modbus function code " + Code);
			// Rejects any definition whose length is not one, so a length of 2 throws.
			if (definition.Length != 1)
				throw new ArgumentException("The register is " + definition.Length + " words long, but only 1 value was provided.");
			Definition = definition;
			Value = value;
		}

		public override GeneralAcknowledgementResponse<WriteSingleCoilRequest> Execute(ModbusProtocol master, byte modbusAddress)
		{
			try
			{
				master.MasterDevice.WriteSingleCoil(modbusAddress, Address, Value);
				// A single-coil write returns no data, so the response carries only the request.
				return new GeneralAcknowledgementResponse<WriteSingleCoilRequest>(this);
			}
			catch (global::Modbus.SlaveException e)
			{
				if (e.SlaveExceptionCode == (byte)ModbusExceptionCodes.GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND)
					throw new System.TimeoutException("A gateway reported that it timed out while waiting for the modbus device to respond.", e);
				else
					throw new ModbusException(new ExceptionResponse<WriteSingleCoilRequest>(this, e.SlaveExceptionCode));
			}
		}

		public override void ReceiveVisitor(IModbusRequestVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
