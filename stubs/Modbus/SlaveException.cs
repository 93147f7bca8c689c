// Stand-in for the Modbus master library the program was built against (no registry serves it):
// the exception a device returns in place of a normal reply.
using System;

namespace Modbus
{
	public class SlaveException : Exception
	{
		/// <summary>
		/// The function code of the reply, with its high bit set.
		/// </summary>
		public byte FunctionCode { get; private set; }

		public byte SlaveExceptionCode { get; private set; }

		public SlaveException(string message) : base(message)
		{
		}

		public SlaveException(byte functionCode, byte slaveExceptionCode)
			: base("The device answered function code " + (functionCode & 0x7F) + " with exception code " + slaveExceptionCode + ".")
		{
			FunctionCode = functionCode;
			SlaveExceptionCode = slaveExceptionCode;
		}
	}
}
