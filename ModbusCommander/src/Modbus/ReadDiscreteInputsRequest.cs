using System;

namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Request for a single-bit input state.
	/// </summary>
	public class ReadDiscreteInputsRequest : ReadInputsRequest
	{
		/// <summary>
		/// The <code>FunctionCode</code> of <code>ReadDiscreteInputsRequest</code>s.
		/// </summary>
		public const byte Code = 0x2;

		/// <summary>
		/// Returns 0x2, the same value as RegisterType.DiscreteInput, which the constructor checks
		/// against.
		/// </summary>
		public override byte FunctionCode { get { return Code; } }

		/// <summary>
		/// Constructs a new request for a set of discrete inputs.
		/// </summary>
		/// <param name="address">The address of the first discrete input to read.</param>
		/// <param name="length">The length of the set of discrete inputs, in bits.</param>
		public ReadDiscreteInputsRequest(ushort address, ushort length) : base(new RegisterBlockDefinition(address, length, RegisterType.DiscreteInput))
		{
		}

		/// <summary>
		/// Constructs a new request for a block of discrete inputs.
		/// </summary>
		/// <param name="definition">The definition of the set of discrete inputs.</param>
		public ReadDiscreteInputsRequest(RegisterBlockDefinition definition) : base(definition)
		{
			// Rejects definitions of any other register type so the bits returned are always
			// discrete inputs.
			if (definition.FunctionCode != RegisterType.DiscreteInput)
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
				bool[] response = master.MasterDevice.ReadInputs(modbusAddress, Address, Length);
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
