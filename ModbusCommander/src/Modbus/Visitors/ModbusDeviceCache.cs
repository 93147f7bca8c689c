/*
 * Collects the results of executed responses as a response visitor. Register and bit reads become
 * DataBlocks in registerData, and Report Slave ID yields either raw bytes or an exception. Write
 * exception responses and the generic fallbacks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ModbusCommander.Modbus.Visitors
{
	public class ModbusDeviceCache : IModbusResponseVisitor
	{
		internal DataBlockCollection registerData = new DataBlockCollection();
		internal byte[] reportSlaveIDResponse = null;
		internal Exception reportSlaveIDException = null;

		public void Explore(IEnumerable<GenericModbusResponse> requestCollection)
		{
			foreach (GenericModbusResponse response in requestCollection)
				response.ReceiveVisitor(this);
		}

		public void Visit(GenericModbusResponse response)
		{
		}

		public void Visit(GenericExceptionResponse response)
		{
		}

		public void Visit(ReadInputsResponse response)
		{
			// Bits are stored as words, so [true, false, true] becomes [1, 0, 1] under the same
			// block definition.
			ushort[] data = new ushort[response.Values.Length];
			for (int i = 0; i < data.Length; ++i)
				data[i] = (ushort)(response.Values[i] ? 1 : 0);
			registerData.Add(new DataBlock(response.Request.Definition, data));
		}

		public void Visit(ReadRegistersResponse response)
		{
			registerData.Add(new DataBlock(response.Request.Definition, response.Values));
		}

		public void Visit(ReportSlaveIDResponse response)
		{
			// Each visit overwrites the previous value, and reportSlaveIDException is left as it
			// was.
			reportSlaveIDResponse = response.Data;
		}

		public void Visit(ExceptionResponse<ReadRegistersRequest> response)
		{
			// A failed block read is recorded as a DataBlock that holds the exception in place of
			// values.
			registerData.Add(new DataBlock(response.Request.Definition, new ModbusException(response)));
		}

		public void Visit(ExceptionResponse<ReportSlaveIDRequest> response)
		{
			reportSlaveIDException = new ModbusException(response);
		}

		public void Visit(ExceptionResponse<WriteSingleCoilRequest> response)
		{
		}

		public void Visit(ExceptionResponse<WriteMultipleCoilsRequest> response)
		{
		}

		public void Visit(ExceptionResponse<WriteSingleRegisterRequest> response)
		{
		}

		public void Visit(ExceptionResponse<WriteMultipleRegistersRequest> response)
		{
		}
	}
}
