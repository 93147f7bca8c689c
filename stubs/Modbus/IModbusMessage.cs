// Stand-in for the Modbus master library the program was built against (no registry serves it):
// a message that ModbusMaster.ExecuteCustomMessage sends or builds from a reply.
namespace Modbus.Message
{
	public interface IModbusMessage
	{
		byte SlaveAddress { get; set; }
		byte[] ProtocolDataUnit { get; }

		/// <summary>
		/// Reads the message from a frame of the slave address and the protocol data unit.
		/// </summary>
		void Initialize(byte[] frame);
	}
}
