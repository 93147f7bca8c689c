namespace ModbusCommander.Modbus
{
	/// <summary>
	/// Modbus function codes that read a block of coils, inputs or registers.
	/// </summary>
	public enum Function : byte
	{
		ReadCoils = 1,
		ReadDiscreteInputs = 2,
		ReadHoldingRegisters = 3,
		ReadInputRegisters = 4,
		ReadWriteMultipleRegisters = 23
	}
}
