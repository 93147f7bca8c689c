/*
 * Common view of read requests: start address, length and block definition.
 */
namespace ModbusCommander.Modbus
{
	public interface ReadRequest : GenericModbusRequest
	{
		ushort Address { get; }
		ushort Length { get; }
		RegisterBlockDefinition Definition { get; }
	}
}
