using System;

namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Request for a single-bit input state.
	/// </summary>
	public class ReadCoilsRequest : ReadInputsRequest
	{
		/// <summary>
		/// The <code>FunctionCode</code> of <code>ReadCoilsRequest</code>s.
		/// </summary>
		public const byte Code = 0x1;

		/// <summary>
		/// Returns 0x1, which also equals RegisterType.Coil, so the definition check and the
		/// function code agree.
		/// </summary>
		public override byte FunctionCode { get { return Code; } }

		/// <summary>
		/// Constructs a new request for a set of coils.
		/// </summary>
		/// <param name="address">The address of the first coil to read.</param>
		/// <param name="length">The length of the set of coils, in bits.</param>
		public ReadCoilsRequest(ushort address, ushort length) : base(new RegisterBlockDefinition(address, length, RegisterType.Coil))
		{
		}

		/// <summary>
		/// Constructs a new request for a set of coils.
		/// </summary>
		/// <param name="definition">The definition of the set of coils.</param>
		public ReadCoilsRequest(RegisterBlockDefinition definition
			) : base(definition)
		{
			// A definition of another register type would be read with the wrong function and
			// mislabel the returned bits.
			if (definition.FunctionCode != RegisterType.Coil)
				throw new ArgumentException("Function code of register, " + definition.FunctionCode + ", did not match function code of operation, " + Code);
		}

		/// <summary>
		/// A gateway timeout becomes a TimeoutException; any other device exception code is wrapped
		/// in a ModbusException carrying this request.
		/// </summary>
		public override ReadInputsResponse Execute(ModbusProtocol master, byte modbusAddress)
		{
			try
			{
				bool[] response = master.MasterDevice.ReadCoils(modbusAddress, Address, Length);
				return new ReadInputsResponse(this, response);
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
