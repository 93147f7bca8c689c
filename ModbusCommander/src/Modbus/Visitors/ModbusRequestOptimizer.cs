/*
 * Regroups a batch of requests. Visiting sorts each request into read block definitions, write
 * requests or a single Report Slave ID request. GetOptimizedRequestList then emits all writes in
 * visit order, then one new read request for each entry in the read collection, then the Report
 * Slave ID request last.
 */
using System.Collections.Generic;

namespace ModbusCommander.Modbus.Visitors
{
	internal class ModbusRequestOptimizer : IModbusRequestVisitor
	{
		/// <summary>
		/// These fields are never cleared, so a second Optimize call on the same instance also
		/// returns the requests gathered by the first.
		/// </summary>
		private RegisterBlockDefinitionCollection readRegisters = new RegisterBlockDefinitionCollection();
		private List<WriteRequest> writeRequests = new List<WriteRequest>();
		private ReportSlaveIDRequest reportSlaveIDRequest = null;

		public void Explore(IEnumerable<GenericModbusRequest> collection)
		{
			foreach (GenericModbusRequest request in collection)
				request.ReceiveVisitor(this);
		}

		public List<GenericModbusRequest> Optimize(IEnumerable<GenericModbusRequest> collection)
		{
			Explore(collection);
			return GetOptimizedRequestList();
		}

		public List<GenericModbusRequest> GetOptimizedRequestList()
		{
			// This only sets the initial capacity. For example, 3 read entries, 2 writes and a
			// Report Slave ID request give 6.
			int size = readRegisters.Count + writeRequests.Count + (reportSlaveIDRequest == null ? 0 : 1);
			List<GenericModbusRequest> list = new List<GenericModbusRequest>(size);
			foreach (WriteRequest writeRequest in writeRequests)
				list.Add(writeRequest);
			foreach (RegisterBlockDefinition block in readRegisters)
				list.Add(block.CreateReadRequest());
			if (reportSlaveIDRequest != null)
				list.Add(reportSlaveIDRequest);
			return list;
		}

		public void Visit(GenericModbusRequest request)
		{
		}

		public void Visit(ReadCoilsRequest request)
		{
			// Only the address, length and register type are copied into a fresh definition.
			readRegisters.Add(new RegisterBlockDefinition(request.Address, request.Length, RegisterType.Coil));
		}

		public void Visit(ReadDiscreteInputsRequest request)
		{
			readRegisters.Add(new RegisterBlockDefinition(request.Address, request.Length, RegisterType.DiscreteInput));
		}

		public void Visit(ReadHoldingRegistersRequest request)
		{
			readRegisters.Add(new RegisterBlockDefinition(request.Address, request.Length, RegisterType.HoldingRegister));
		}

		public void Visit(ReadInputRegistersRequest request)
		{
			readRegisters.Add(new RegisterBlockDefinition(request.Address, request.Length, RegisterType.InputRegister));
		}

		public void Visit(WriteSingleCoilRequest request)
		{
			writeRequests.Add(request);
		}

		public void Visit(WriteSingleRegisterRequest request)
		{
			writeRequests.Add(request);
		}

		public void Visit(WriteMultipleCoilsRequest request)
		{
			writeRequests.Add(request);
		}

		public void Visit(WriteMultipleRegistersRequest request)
		{
			writeRequests.Add(request);
		}

		public void Visit(ReportSlaveIDRequest request)
		{
			// Later Report Slave ID requests are dropped, so the list holds at most one.
			if (reportSlaveIDRequest == null)
				reportSlaveIDRequest = request;
		}
	}
}
