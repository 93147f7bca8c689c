
namespace ModbusCommander.Modbus
{
	/// <summary>
	/// This interface (rather than <code>ExceptionResponse</code>) allows visitors to visit any exception response.
	/// </summary>
	public interface GenericExceptionResponse : GenericModbusResponse
	{
		/// <summary>
		/// The exception code the device returned.
		/// </summary>
		byte ExceptionCode { get; }
	}
}
