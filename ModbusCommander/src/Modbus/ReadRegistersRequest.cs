/*
 * Base for word reads. Holding- and input-register requests keep a block definition and read
 * Address and Length straight from it, so replacing Definition through the protected setter
 * changes both. Subclasses supply the function code, execution and visitor dispatch.
 */
namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Request for a block of unsigned short register values.
	/// </summary>
	public abstract class ReadRegistersRequest : ModbusRequest<ReadRegistersResponse>, ReadRequest
	{
		public abstract override byte FunctionCode { get; }

		public abstract override ReadRegistersResponse Execute(ModbusProtocol master, byte modbusAddress);

		public abstract override void ReceiveVisitor(IModbusRequestVisitor visitor);

		public ushort Address { get { return Definition.Address; } }
		public ushort Length { get { return Definition.Length; } }
		public RegisterBlockDefinition Definition { get; protected set; }

		public ReadRegistersRequest(RegisterBlockDefinition definition)
		{
			Definition = definition;
		}
	}
}
