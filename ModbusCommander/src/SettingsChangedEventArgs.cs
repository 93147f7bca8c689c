/*
 * Event arguments that carry the Modbus connection settings: the constructor takes a
 * SettingsFile's Modbus address, communication mode, serial settings, IP address and port into
 * settable properties.
 */
using System;

namespace ModbusCommander
{
    /// <summary>
    /// The Modbus settings: how to reach the device and its address.
    /// </summary>
    public class SettingsChangedEventArgs : EventArgs
    {
        public byte ModbusAddress { get; set; }
        public SettingsFile.CommunicationMode Mode { get; set; }
        public SettingsFile.SerialSettings Serial { get; set; }
        public byte[] IPAddress { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// A null settings throws NullReferenceException on the first property read, since nothing
        /// checks it.
        /// </summary>
        public SettingsChangedEventArgs(SettingsFile settings)
        {
            ModbusAddress = settings.ModbusAddress;
            Mode = settings.Mode;
            Serial = settings.Serial;
            IPAddress = settings.IPAddress;
            Port = settings.Port;
        }
    }
}
