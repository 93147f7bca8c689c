namespace ModbusCommander.Plugins
{
	/// <summary>
	/// A plugin that supports devices of a particular manufacturer.
	/// </summary>
	public interface DevicePlugin : Plugin
	{
		string Manufacturer { get; }
	}
}
