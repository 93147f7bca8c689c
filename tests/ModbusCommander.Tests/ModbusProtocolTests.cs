/*
 * Checks the protocol layer. A report slave ID request sent over TCP returns the device's
 * identification bytes. Register block collections merge adjacent blocks and split a block when a
 * middle part is removed, keeping the type and the fourth value. Write requests report the block
 * they cover.
 */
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
            // The device is started on port 0, and the port it returns is the one connected to.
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

        [Fact]
        public void BlocksKeepTheirRegisterTypeAndDeviceWhenMergedSplitOrWritten()
        {
            RegisterBlockDefinitionCollection plain = new RegisterBlockDefinitionCollection { new RegisterBlockDefinition(0, 10, RegisterType.HoldingRegister) };
            Assert.True(plain.Remove(new RegisterBlockDefinition(4, 2, RegisterType.HoldingRegister)));
            // Removing registers 4 and 5 from 0 to 9 leaves 0 to 3 and 6 to 9. The type is given
            // as the number 3, which must compare equal to a holding register.
            Assert.Equal(new[] { new RegisterBlockDefinition(0, 4, 3), new RegisterBlockDefinition(6, 4, 3) }, plain);

            RegisterBlockDefinitionCollection device = new RegisterBlockDefinitionCollection { new RegisterBlockDefinition(0, 5, 3, 7), new RegisterBlockDefinition(5, 5, 3, 7) };
            // Two adjacent blocks with the same fourth value merge on add into one block of ten
            // registers.
            Assert.Equal(new[] { new RegisterBlockDefinition(0, 10, 3, 7) }, device);
            Assert.True(device.Remove(new RegisterBlockDefinition(0, 2, 3, 7)));
            Assert.Equal(new[] { new RegisterBlockDefinition(2, 8, 3, 7) }, device);

            Assert.Equal(new RegisterBlockDefinition(5, 3, RegisterType.Coil), new WriteMultipleCoilsRequest(5, new bool[3]).Definition);
            Assert.Equal(new RegisterBlockDefinition(5, 1, RegisterType.HoldingRegister), new WriteSingleRegisterRequest(5, 1).Definition);
        }
    }
}
