using System.Linq;
using System.Net.Sockets;
using System.Text;
using Modbus.Device;
using ModbusCommander.Modbus;
using Xunit;

namespace ModbusCommander.Tests
{
    public class ModbusProtocolTests
    {
        private static readonly byte[] Identification = new byte[] { 1, 0xFF }.Concat(Encoding.ASCII.GetBytes("Modbus device stand-in")).ToArray();

        [Fact]
        public void ReportSlaveIdReturnsTheDeviceIdentificationOverTcp()
        {
            ModbusDevice.ModbusDevice device = new ModbusDevice.ModbusDevice(1, 10);
            int port = device.StartTcp(0);
            try
            {
                using (ModbusMaster master = ModbusMaster.CreateTcp(new TcpClient("127.0.0.1", port)))
                    Assert.Equal(Identification, new ModbusProtocol(master).Execute(new ReportSlaveIDRequest(), 1).Data);
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
