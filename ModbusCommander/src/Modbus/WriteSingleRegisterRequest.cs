/*
 * Writes one holding register through the master's WriteSingleRegister and returns an
 * acknowledgement that carries only the request. A slave exception becomes a TimeoutException when
 * a gateway reports that the target did not respond, and otherwise a ModbusException wrapping an
 * exception response for this request. Other exceptions pass through.
 */
using System;

namespace ModbusCommander.Modbus
{
	public class WriteSingleRegisterRequest : ModbusRequest<GeneralAcknowledgementResponse<WriteSingleRegisterRequest>>, WriteRequest
	{
		public const byte Code = 0x6;

		public override byte FunctionCode { get { return Code; } }

		public ushort Address { get { return Definition.Address; } }
		/// <summary>
		/// Fixed at 1 whatever the definition's length.
		/// </summary>
		public ushort Length { get { return 1; } }
		public RegisterBlockDefinition Definition { get; protected set; }
		public ushort Value { get; protected set; }

		public WriteSingleRegisterRequest(ushort address, ushort value)
		{
			// Builds a holding-register definition at the given address.
			Definition = new RegisterDefinition(address, RegisterType.HoldingRegister);
			Value = value;
		}

		public WriteSingleRegisterRequest(RegisterBlockDefinition definition, ushort value)
		{
			if (definition.FunctionCode != Code)
				throw new ArgumentException("Function code of register, " + definition.FunctionCode + ", can not be written with the modbus function code " + Code);
			// Rejects any definition whose length is not one, so a two-word definition throws.
			if (definition.Length != 1)
				throw new ArgumentException("The register is " + definition.Length + " words long, but only 1 value was provided.");
			Definition = definition;
			Value = value;
		}

		public override GeneralAcknowledgementResponse<WriteSingleRegisterRequest> Execute(ModbusProtocol master, byte modbusAddress)
		{
			try
			{
				master.MasterDevice.WriteSingleRegister(modbusAddress, Address, Value);
				// A single-register write returns no data, so the response carries only the
				// request.
				return new GeneralAcknowledgementResponse<WriteSingleRegisterRequest>(this);
			}
			catch (global::Modbus.SlaveException e)
			{
				if (e.SlaveExceptionCode == (byte)ModbusExceptionCodes.GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND)
					throw new System.TimeoutException("A gateway reported that it timed out while waiting for the modbus device to respond.", e);
				else
					throw new ModbusException(new ExceptionResponse<WriteSingleRegisterRequest>(this, e.SlaveExceptionCode));
			}
		}

		public override void ReceiveVisitor(IModbusRequestVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
