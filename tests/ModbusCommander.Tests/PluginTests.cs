/*
 * Runs each device plugin's single operation with the main window and checks the locked window it
 * opens: its title, plugin, unchanged and locked state, view groups and the register blocks it
 * polls.
 */
using System.Linq;
using System.Windows.Forms;
using ModbusCommander.Plugins;
using Xunit;

namespace ModbusCommander.Tests
{
    /// <summary>
    /// Each device plugin's operation, run with the main window as its api, opens its register map
    /// in a locked window that polls the device stand-in.
    /// </summary>
    public class PluginTests
    {
        private static LockedViewForm Execute(Session session, string pluginName, out Plugin plugin)
        {
            // Single throws if the plugin has no operation or more than one. The last locked
            // window open is taken to be the one the operation just opened.
            Plugin found = Ui.Run(() => session.Main.Plugins.First(p => p.Name == pluginName));
            Ui.Run(() => found.Operations.Single().Execute(session.Main));
            plugin = found;
            return Ui.Run(() => Application.OpenForms.OfType<LockedViewForm>().Last());
        }

        [Fact]
        public void TheAdvancedRegistersOpenLockedAndReadTheirOptimizationBlocks()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[0] = 3;
                Plugin plugin;
                LockedViewForm form = Execute(session, "WattsOn-Mark II Advanced", out plugin);
                // The title joins the plugin name and the operation name.
                Assert.Equal(new object[] { "WattsOn-Mark II Advanced WattsOn Advanced Configuration Registers", "WattsOn Advanced Configuration Registers", plugin, false, true, "Configuration", "Counters" },
                    Ui.Run(() => new object[] { form.Text, form.Operation, form.Plugin, form.Changed, form.Locked, form.ViewGroups[0].Name, form.ViewGroups[1].Name }));
                // The window stays narrow, and a locked view offers no context menu.
                Assert.True(Ui.Run(() => form.ClientSize.Width < 400 && Session.ControlOf(form, 0).ContextMenuStrip == null));
                Ui.WaitFor(() => Session.TextOf(Session.ControlOf(form, 0)), t => t == "3");
                // All three blocks, two of holding registers and one of coils, must read without
                // error.
                Ui.WaitFor(session.BlockList(), r => r == "Holding Registers [0x0000 to 0x0004] ok; Holding Registers [0x000A to 0x000D] ok; Coil [0x0000] ok");
            }
        }

        [Fact]
        public void TheCalibrationSetOpensLockedAndReadsItsViews()
        {
            using (Session session = new Session())
            {
                session.Device.HoldingRegisters[100] = 1250;
                Plugin plugin;
                LockedViewForm form = Execute(session, "WattsOn-Mark II Calibration Set", out plugin);
                Assert.Equal(new object[] { "WattsOn-Mark II Calibration Set WattsOn-Mark II Calibration Set", "WattsOn-Mark II Calibration Set", plugin, false, true, "Calibration" },
                    Ui.Run(() => new object[] { form.Text, form.Operation, form.Plugin, form.Changed, form.Locked, form.ViewGroups[0].Name }));
                // Register 100, holding 1250, is shown with three decimals as 1.250.
                Ui.WaitFor(() => Session.TextOf(Session.ControlOf(form, 0)), t => t == "1.250");
                Ui.WaitFor(session.BlockList(), r => r == "Holding Registers [0x0064 to 0x0066] ok; Holding Registers [0x0068 to 0x0069] ok; Holding Register [0x006E] ok");
            }
        }
    }
}
