using Modbus.Device;

namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Executes modbus requests using a modbus master device.
	/// </summary>
	public class ModbusProtocol
	{
		/// <summary>
		/// Shared by the request classes, which call the master directly from their Execute
		/// methods.
		/// </summary>
		internal ModbusMaster masterDevice;
		internal ModbusMaster MasterDevice { get { return masterDevice; } }

		/// <summary>
		/// Constructs a new protocol given an already existing master.
		/// </summary>
		/// <param name="masterDevice">The modbus master.</param>
		public ModbusProtocol(ModbusMaster masterDevice)
		{
			this.masterDevice = masterDevice;
		}

		/// <summary>
		/// Executes the given modbus request.
		/// </summary>
		/// <param name="request">Request object to execute.</param>
		/// <param name="modbusAddress">Network address of slave device to execute the request on.</param>
		/// <returns>Response object for the executed request.</returns>
		public GenericModbusResponse ExecuteGenericRequest(GenericModbusRequest request, byte modbusAddress)
		{
			return request.ExecuteGenericRequest(this, modbusAddress);
		}

		/// <summary>
		/// Typed form: the response type follows from the request's generic argument, so no cast is
		/// needed.
		/// </summary>
		public T Execute<T>(ModbusRequest<T> request, byte modbusAddress) where T : GenericModbusResponse
		{
			return request.Execute(this, modbusAddress);
		}
	}
}
