using System;

namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Request for a multiple-word data register input.
	/// </summary>
	public class ReadHoldingRegistersRequest : ReadRegistersRequest
	{
		/// <summary>
		/// The <code>FunctionCode</code> of <code>ReadHoldingRegistersRequest</code>s.
		/// </summary>
		public const byte Code = 0x3;

		public override byte FunctionCode { get { return Code; } }

		/// <summary>
		/// Constructs a new request for a block of holding registers.
		/// </summary>
		/// <param name="address">The address of the first holding register to read.</param>
		/// <param name="length">The length of the block of registers, in words.</param>
		public ReadHoldingRegistersRequest(ushort address, ushort length) : base(new RegisterBlockDefinition(address, length, RegisterType.HoldingRegister))
		{
		}

		/// <summary>
		/// Constructs a new request for a block of holding registers.
		/// </summary>
		/// <param name="definition">The definition of the set of holding registers.</param>
		public ReadHoldingRegistersRequest(RegisterBlockDefinition definition) : base(definition)
		{
			// Rejects definitions of any other register type so the words returned are always
			// holding registers.
			if (definition.FunctionCode != RegisterType.HoldingRegister)
				throw new ArgumentException("Function code of register, " + definition.FunctionCode + ", did not match function code of operation, " + Code);
		}

		/// <inheritdoc />
		public override ReadRegistersResponse Execute(ModbusProtocol master, byte modbusAddress)
		{
			try
			{
				ushort[] response = master.MasterDevice.ReadHoldingRegisters(modbusAddress, Address, Length);
				return new ReadRegistersResponse(this, response);
			}
			catch (global::Modbus.SlaveException e)
			{
				if (e.SlaveExceptionCode == (byte)ModbusExceptionCodes.GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND)
					throw new System.TimeoutException("A gateway reported that it timed out while waiting for the modbus device to respond.", e);
				else
					throw new ModbusException(new ExceptionResponse<ReadRequest>(this, e.SlaveExceptionCode));
			}
		}

		public override void ReceiveVisitor(IModbusRequestVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
