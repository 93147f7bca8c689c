/*
 * Double-dispatch target for responses. Each response's ReceiveVisitor calls Visit(this), so the
 * overload is chosen by the response's concrete type. Exception responses get separate overloads
 * for each request type they answer, and Explore takes a whole collection.
 */
using System.Collections.Generic;

namespace ModbusCommander.Modbus
{
	public interface IModbusResponseVisitor
	{
		void Explore(IEnumerable<GenericModbusResponse> requestCollection);

		/// <summary>
		/// Fallback overloads for any response or exception response that has no more specific
		/// overload below.
		/// </summary>
		void Visit(GenericModbusResponse response);
		void Visit(GenericExceptionResponse response);

		void Visit(ReadInputsResponse response);
		void Visit(ReadRegistersResponse response);
		void Visit(ReportSlaveIDResponse response);

		void Visit(ExceptionResponse<ReadRegistersRequest> response);
		void Visit(ExceptionResponse<ReportSlaveIDRequest> response);

		void Visit(ExceptionResponse<WriteSingleCoilRequest> response);
		void Visit(ExceptionResponse<WriteMultipleCoilsRequest> response);
		void Visit(ExceptionResponse<WriteSingleRegisterRequest> response);
		void Visit(ExceptionResponse<WriteMultipleRegistersRequest> response);
	}
}
