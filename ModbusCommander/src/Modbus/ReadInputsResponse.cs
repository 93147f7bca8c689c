/*
 * Holds the bits read for a coil or discrete-input request, one bool per bit, and dispatches
 * itself to a response visitor.
 */
namespace ModbusCommander.Modbus
{
	public class ReadInputsResponse : ModbusResponse<ReadInputsRequest>
	{
		public bool[] Values { get; protected set; }

		public ReadInputsResponse(ReadInputsRequest request, bool[] values) : base(request)
		{
			Values = values;
		}

		public override void ReceiveVisitor(IModbusResponseVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
