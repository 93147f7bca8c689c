using System.Collections.Generic;
using System.IO.Ports;

namespace ModbusCommander
{
    /// <summary>
    /// Holds the serial ports the program opens, so that all of them can be closed at once.
    /// </summary>
    static class SerialPortRegistrar
    {
        private static readonly List<SerialPort> ports = new List<SerialPort>();

        public static void Register(SerialPort port)
        {
            lock (ports)
                ports.Add(port);
        }

        public static void Unregister(SerialPort port)
        {
            lock (ports)
                ports.Remove(port);
        }

        public static void CloseAll()
        {
            lock (ports)
            {
                foreach (SerialPort port in ports)
                    port.Close();
                ports.Clear();
            }
        }
    }
}
