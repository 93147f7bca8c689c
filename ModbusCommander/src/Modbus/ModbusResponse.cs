/*
 * Base types for responses. Every response keeps the request it answers, exposes it typed as
 * Request and untyped as GenericRequest (both the same object), and accepts a response visitor.
 */
namespace ModbusCommander.Modbus
{
	public interface GenericModbusResponse
	{
		GenericModbusRequest GenericRequest { get; }
		void ReceiveVisitor(IModbusResponseVisitor visitor);
	}

	public abstract class ModbusResponse<T> : GenericModbusResponse where T : GenericModbusRequest
	{
		private T request;
		public T Request { get { return request; } }
		public GenericModbusRequest GenericRequest { get { return request; } }
		public ModbusResponse(T request)
		{
			this.request = request;
		}
		public abstract void ReceiveVisitor(IModbusResponseVisitor visitor);
	}
}
