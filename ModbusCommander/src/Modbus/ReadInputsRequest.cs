/*
 * Base for bit reads. Coil and discrete-input requests share a block definition whose Address and
 * Length are read through. Each subclass supplies its function code, its execution and its visitor
 * dispatch.
 */
namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Request for a block of bool register inputs.
	/// </summary>
	public abstract class ReadInputsRequest : ModbusRequest<ReadInputsResponse>, ReadRequest
	{
		/// <summary>
		/// Re-declared abstract so that every concrete read class must supply it.
		/// </summary>
		public abstract override byte FunctionCode { get; }

		public abstract override ReadInputsResponse Execute(ModbusProtocol master, byte modbusAddress);

		public abstract override void ReceiveVisitor(IModbusRequestVisitor visitor);

		public ushort Address { get { return Definition.Address; } }
		public ushort Length { get { return Definition.Length; } }
		public RegisterBlockDefinition Definition { get; protected set; }

		public ReadInputsRequest(RegisterBlockDefinition definition)
		{
			Definition = definition;
		}
	}
}
