/*
 * Base types for requests. Callers that don't know the response type use GenericModbusRequest,
 * while ModbusRequest<T> makes each subclass return a typed response and forwards the untyped call
 * to it.
 */
using Modbus.Device;

namespace ModbusCommander.Modbus
{
	public interface GenericModbusRequest
	{
		byte FunctionCode { get; }
		GenericModbusResponse ExecuteGenericRequest(ModbusProtocol master, byte modbusAddress);
		void ReceiveVisitor(IModbusRequestVisitor visitor);
	}

	public abstract class ModbusRequest<T> : GenericModbusRequest where T : GenericModbusResponse
	{
		public abstract byte FunctionCode { get; }
		public abstract T Execute(ModbusProtocol master, byte modbusAddress);
		/// <summary>
		/// Bridges the untyped interface to the typed Execute. The typed response is returned as a
		/// GenericModbusResponse.
		/// </summary>
		public GenericModbusResponse ExecuteGenericRequest(ModbusProtocol master, byte modbusAddress)
		{
			return Execute(master, modbusAddress);
		}
		public abstract void ReceiveVisitor(IModbusRequestVisitor visitor);
	}
}
