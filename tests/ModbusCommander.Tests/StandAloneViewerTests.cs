using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Modbus;
using Modbus.Device;
using ModbusCommander.ViewEncoders;
using Xunit;

namespace ModbusCommander.Tests
{
    /// <summary>
    /// A plugin's stand-alone viewer for one device, given a ModbusDelegate over a master that
    /// reaches the device stand-in.
    /// </summary>
    public class StandAloneViewerTests
    {
        [Fact]
        public void ItShowsWritesAndReportsTheDeviceThroughItsDelegate()
        {
            // The expected error below shows register 2000 as 0x07D0, which relies on this
            // hexadecimal format on the shared settings instance.
            SettingsFile.Instance.ModbusAddressFormat = new ModbusAddressFormat(ModbusAddressFormat.FormatType.Hexadecimal, false);
            ModbusDevice.ModbusDevice device = new ModbusDevice.ModbusDevice(1, 1000);
            int port = device.StartTcp(0);
            ModbusMaster master = ModbusMaster.CreateTcp(new TcpClient("127.0.0.1", port));
            List<string> writes = new List<string>();
            ModbusDelegate modbus = new ModbusDelegate();
            modbus.ReadHoldingRegisters = (offset, length) => master.ReadHoldingRegisters(1, offset, length);
            // A device without function 16: the form falls back to single writes.
            modbus.WriteMultipleRegisters = (offset, values) => { writes.Add("multiple"); throw new SlaveException(0x90, 1); };
            // Records the call before forwarding it to unit 1, so the list shows the fallback even
            // when the write succeeds.
            modbus.WriteSingleRegister = (offset, value) => { writes.Add("single"); master.WriteSingleRegister(1, offset, value); };
            device.HoldingRegisters[1] = 12;
            ButtonViewEncoder button = new ButtonViewEncoder();
            button.Value = 9;
            ViewGroup group = new ViewGroup("Device");
            // The three views are indexed 0, 1 and 2 by ControlOf below: a readable register, a
            // register the device rejects, and a button on register 5.
            group.Views.AddRange(new View[] { Session.Register(1, new SignedDecimalStringViewEncoder()), Session.Register(2000, new SignedDecimalStringViewEncoder()), Session.Register(5, button) });
            try
            {
                StandAloneViewerForm form = Ui.Run(() =>
                {
                    StandAloneViewerForm viewer = new StandAloneViewerForm("Device", new List<ViewGroup> { group });
                    viewer.Interface = modbus;
                    viewer.Show();
                    return viewer;
                });
                Ui.WaitFor(() => Session.TextOf(Session.ControlOf(form, 0)), t => t == "12");
                // Register 2000 is 0x07D0; the device answers it with an Illegal data address
                // exception, which the view shows as its error.
                Ui.WaitFor(() => Session.ErrorOf(Session.ControlOf(form, 1)), e => e.StartsWith("Read of register block Holding Register [0x07D0] reported an exception: Illegal data address."));

                Ui.Run(() => Session.ControlOf(form, 2).Controls.OfType<Button>().First().PerformClick());
                // The button writes its Value, 9, to register 5; polling the device's array shows
                // that the write arrived.
                Ui.WaitFor(() => device.HoldingRegisters[5], v => v == 9);
                // The order matters: the multiple write is tried and fails before the single write
                // runs.
                Assert.Equal(new[] { "multiple", "single" }, writes);
                Ui.Run(() => form.Close());
            }
            finally
            {
                // The master is disposed before the device stops, in the finally block so that
                // both happen even when an assertion fails.
                master.Dispose();
                device.Stop();
            }
        }
    }
}
