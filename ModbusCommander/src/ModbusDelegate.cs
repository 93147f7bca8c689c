using System;

namespace ModbusCommander
{
	/// <summary>
	/// Provides delegated methods of talking to modbus devices
	/// </summary>
	/// <remarks>Unlike master, this can be constructed from any source, which provides easy fault insertion to test the program</remarks>
	public class ModbusDelegate
	{
		/// <summary>
		/// Provides the method to pass to the interface
		/// </summary>
		/// <param name="offset">the address to start reading at</param>
		/// <param name="length">the number of registers to read</param>
		/// <returns>the requested data</returns>
		public delegate UInt16[] RegisterReader(UInt16 offset, UInt16 length);

		/// <summary>
		/// Provides the method to pass to the interface
		/// </summary>
		/// <param name="offset">the address to start reading at</param>
		/// <param name="length">the number of states to read</param>
		/// <returns></returns>
		public delegate bool[] CoilReader(UInt16 offset, UInt16 length);

		/// <summary>
		/// Provides the method to pass to the invoker
		/// </summary>
		/// <param name="offset">the address to start writing at</param>
		/// <param name="value">The value to use</param>
		public delegate void MultipleRegisterWriter(UInt16 offset, UInt16[] values);

		/// <summary>
		/// Provides the method to pass to the invoker
		/// </summary>
		/// <param name="offset">the address to start writing at</param>
		/// <param name="value">The value to use</param>
		public delegate void SingleRegisterWriter(UInt16 offset, UInt16 value);

		/// <summary>
		/// Provides the method to pass to the invoker
		/// </summary>
		/// <param name="offset">the address to start writing at</param>
		/// <param name="value">The value to use</param>
		public delegate void MultipleCoilWriter(UInt16 offset, bool[] values);

		/// <summary>
		/// Provides the method to pass to the invoker
		/// </summary>
		/// <param name="offset">the address to start writing at</param>
		/// <param name="value">The value to use</param>
		public delegate void SingleCoilWriter(UInt16 offset, bool value);

		/// <summary>
		/// Read multiple holding registers from the device (0x03)
		/// </summary>
		/// <param name="offset">The starting address to read from</param>
		/// <param name="length">The number of registers to read</param>
		public RegisterReader ReadHoldingRegisters = (offset, length) => { throw new NotSupportedException("This device does not implement the Read Holding Registers function"); };

		/// <summary>
		/// Read multiple input registers from the device (0x04)
		/// </summary>
		/// <param name="offset">The starting address to read from</param>
		/// <param name="length">The number of registers to read</param>
		public RegisterReader ReadInputRegisters = (offset, length) => { throw new NotSupportedException("This device does not implement the Read Input Registers function"); };

		/// <summary>
		/// Read multiple coils from the device (0x01)
		/// </summary>
		/// <param name="offset">The starting address to read from</param>
		/// <param name="length">The number of coils to read</param>
		public CoilReader ReadCoils = (offset, length) => { throw new NotSupportedException("This device does not implement the Read Coils function"); };

		/// <summary>
		/// Read multiple inputs from the device (0x02)
		/// </summary>
		/// <param name="offset">The starting address to read from</param>
		/// <param name="length">The number of inputs to read</param>
		public CoilReader ReadInputs = (offset, length) => { throw new NotSupportedException("This device does not implement the Read Inputs function"); };

		/// <summary>
		/// Write data to the write multiple register function (0x10)
		/// </summary>
		/// <param name="offset">The starting address to write the data to</param>
		/// <param name="value">The data values to write</param>
		public MultipleRegisterWriter WriteMultipleRegisters = (offset, values) => { throw new NotSupportedException("This device does not implement the Write Multiple Registers function."); };

		/// <summary>
		/// Write data to the write single registers function (0x06)
		/// </summary>
		/// <param name="offset">The starting address to write the data to</param>
		/// <param name="value">The data values to write</param>
		public SingleRegisterWriter WriteSingleRegister = (offset, values) => { throw new NotSupportedException("This device does not implement the Write Register function."); };

		/// <summary>
		/// Write data to the wrie multiple coils function (0x0F)
		/// </summary>
		/// <param name="offset">The starting address to write the data to</param>
		/// <param name="value">The data values to write</param>
		public MultipleCoilWriter WriteMultipleCoils = (offset, values) => { throw new NotSupportedException("This device does not implement the Write Multiple Coils function."); };

		/// <summary>
		/// Write data to the write single coil function (0x05)
		/// </summary>
		/// <param name="offset">The starting address to write the data to</param>
		/// <param name="value">The data values to write</param>
		public SingleCoilWriter WriteSingleCoil = (offset, value) => { throw new NotSupportedException("This device does not implement the Write Coil function."); };
	}
}
