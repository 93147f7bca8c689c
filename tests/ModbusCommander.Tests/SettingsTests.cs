/*
 * Drives the settings dialog from the main window's menu against a session whose device answers on
 * a loopback port. It then checks the effect in three places: the open view's error, the
 * ModbusSettingsChanged event count and the settings file reloaded from disk. The dialog is
 * started with Ui.Begin because showing it would hold the window thread until it closed, so the
 * test finds and fills it from its own thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;
using Xunit;

namespace ModbusCommander.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TheSettingsDialogAppliesSavesAndReconnects()
        {
            using (Session session = new Session())
            {
                try
                {
                    session.Device.HoldingRegisters[0] = 1;
                    FixedViewForm form = session.Open(Session.Register(0, new SignedDecimalStringViewEncoder()));
                    ViewControl view = Session.ControlOf(form, 0);
                    // Seeing the first read show "1" proves the session reaches the device before
                    // the change, so the later timeout comes from the new slave address.
                    Ui.WaitFor(() => Session.TextOf(view), t => t == "1");
                    int changes = 0;
                    // The handler is added on the window thread; one press of OK must raise the
                    // event exactly once.
                    Ui.Run(() => session.Main.ModbusSettingsChanged += (s, e) => changes++);

                    // Communication > Settings...: slave address 2, decimal addresses starting from one.
                    Ui.Begin(() => ((ToolStripMenuItem)session.Main.MainMenuStrip.Items[3]).DropDownItems[1].PerformClick());
                    // Begin returns at once, and the dialog exists only after the posted click
                    // runs, so OpenForms is polled until it appears.
                    Settings dialog = Ui.WaitFor(() => Application.OpenForms.OfType<Settings>().FirstOrDefault(), d => d != null);
                    Ui.Run(() =>
                    {
                        // The last NumericUpDown, last ComboBox and first CheckBox in the table
                        // are taken for the three settings named above, so this depends on the
                        // dialog's control order.
                        Control table = dialog.Controls.OfType<TableLayoutPanel>().First();
                        table.Controls.OfType<NumericUpDown>().Last().Value = 2;
                        table.Controls.OfType<ComboBox>().Last().SelectedItem = ModbusAddressFormat.FormatType.Decimal;
                        table.Controls.OfType<CheckBox>().First().Checked = true;
                        ((Button)dialog.AcceptButton).PerformClick();
                    });
                    // The dialog leaving OpenForms shows that OK has finished before the wait for
                    // the timeout begins.
                    Ui.WaitFor(() => Application.OpenForms.OfType<Settings>().Any(), open => !open);

                    // The device answers unit 1 only, so the views now time out.
                    Ui.WaitFor(() => Session.ErrorOf(view), e => e == "The device did not answer in time.");
                    Assert.Equal(1, changes);
                    SettingsFile saved = SettingsFile.Load();
                    Assert.Equal(2, saved.ModbusAddress);
                    // Address 0 formats as "1" only when both the decimal type and the one-based
                    // flag were saved.
                    Assert.Equal("1", saved.ModbusAddressFormat.Format(0, 3));
                }
                finally
                {
                    // Deletes the settings file written by OK, even when an assertion fails.
                    File.Delete(SettingsFile.Path);
                }
            }
        }
    }
}
