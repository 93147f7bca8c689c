namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Response containing an array of register values.
	/// </summary>
	public class ReadRegistersResponse : ModbusResponse<ReadRegistersRequest>
	{
		/// <summary>
		/// Holds one 16-bit value per requested register, in address order.
		/// </summary>
		public ushort[] Values { get; protected set; }

		public ReadRegistersResponse(ReadRegistersRequest request, ushort[] values) : base(request)
		{
			Values = values;
		}

		public override void ReceiveVisitor(IModbusResponseVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
