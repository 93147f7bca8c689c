/*
 * Double-dispatch target for requests. Each concrete request's ReceiveVisitor calls Visit(this),
 * so the overload is picked by the request's own type, and Explore takes a whole collection of
 * requests.
 */
using System.Collections.Generic;

namespace ModbusCommander.Modbus
{
	public interface IModbusRequestVisitor
	{
		void Explore(IEnumerable<GenericModbusRequest> requestCollection);

		/// <summary>
		/// Fallback overload for request types that have no dedicated overload below.
		/// </summary>
		void Visit(GenericModbusRequest request);
		void Visit(ReadCoilsRequest request);
		void Visit(ReadDiscreteInputsRequest request);
		void Visit(ReadHoldingRegistersRequest request);
		void Visit(ReadInputRegistersRequest request);
		void Visit(WriteSingleCoilRequest request);
		void Visit(WriteSingleRegisterRequest request);
		void Visit(WriteMultipleCoilsRequest request);
		void Visit(WriteMultipleRegistersRequest request);
		void Visit(ReportSlaveIDRequest request);
	}
}
