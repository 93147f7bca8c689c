using System;

namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Request for a block of read-only 16-bit input registers, with Length counted in words.
	/// </summary>
	public class ReadInputRegistersRequest : ReadRegistersRequest
	{
		/// <summary>
		/// The <code>FunctionCode</code> of <code>ReadInputRegistersRequest</code>s.
		/// </summary>
		public const byte Code = 0x4;

		public override byte FunctionCode { get { return Code; } }

		/// <summary>
		/// Constructs a new request for a block of input registers.
		/// </summary>
		/// <param name="address">The address of the first input register to read.</param>
		/// <param name="length">The length of the block of registers, in words.</param>
		public ReadInputRegistersRequest(ushort address, ushort length) : base(new RegisterBlockDefinition(address, length, RegisterType.InputRegister))
		{
		}

		/// <summary>
		/// Constructs a new request for a block of input registers.
		/// </summary>
		/// <param name="definition">The definition of the set of input registers.</param>
		public ReadInputRegistersRequest(RegisterBlockDefinition definition) : base(definition)
		{
			// Rejects definitions of any other register type so the words returned are always
			// input registers.
			if (definition.FunctionCode != RegisterType.InputRegister)
				throw new ArgumentException("Function code of register, " + definition.FunctionCode + ", did not match function code of operation, " + Code);
		}

		/// <summary>
		/// A gateway timeout becomes a TimeoutException; any other device exception code is wrapped
		/// in a ModbusException carrying this request.
		/// </summary>
		public override ReadRegistersResponse Execute(ModbusProtocol master, byte modbusAddress)
		{
			try
			{
				ushort[] response = master.MasterDevice.ReadInputRegisters(modbusAddress, Address, Length);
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
