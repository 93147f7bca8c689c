/*
 * Common view of write requests: start address, length and block definition.
 */
namespace ModbusCommander.Modbus
{
	public interface WriteRequest : GenericModbusRequest
	{
		ushort Address { get; }
		ushort Length { get; }
		RegisterBlockDefinition Definition { get; }
	}
}
