using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;

namespace ModbusCommander.Tests
{
    /// <summary>
    /// The device stand-in on a loopback port and the program's main window, shown and set to
    /// reach it, as a user would have them.
    /// </summary>
    class Session : IDisposable
    {
        public readonly ModbusDevice.ModbusDevice Device = new ModbusDevice.ModbusDevice(1, 1000);
        public readonly MainForm Main;

        public Session()
        {
            int port = Device.StartTcp(0);
            Main = Ui.Run(() =>
            {
                MainForm main = new MainForm();
                SettingsFile settings = SettingsFile.Instance;
                settings.Mode = SettingsFile.CommunicationMode.Ethernet;
                settings.IPAddress = new byte[] { 127, 0, 0, 1 };
                settings.Port = port;
                settings.ModbusAddress = 1;
                settings.DigitGrouping = true;
                settings.EngineeringUnits = false;
                settings.ReverseWordOrder = false;
                settings.ModbusAddressFormat = new ModbusAddressFormat(ModbusAddressFormat.FormatType.Hexadecimal, false);
                main.Show();
                return main;
            });
        }

        /// <summary>
        /// Opens a view form with one tab of the given views in the main window.
        /// </summary>
        public FixedViewForm Open(params View[] views)
        {
            return Ui.Run(() =>
            {
                FixedViewForm form = new FixedViewForm();
                ViewGroup group = new ViewGroup("Group 1");
                group.Views.AddRange(views);
                form.ViewGroups.Add(group);
                Main.AddWindow(form);
                return form;
            });
        }

        public static RegisterView Register(ushort address, GenericViewEncoder encoder, ushort length = 1, byte function = RegisterType.HoldingRegister)
        {
            return new RegisterView(new RegisterBlockDefinition(address, length, function), new Point(0, 0), encoder, "View " + address);
        }

        /// <summary>
        /// The control that shows the view with the given index on the form's first tab.
        /// </summary>
        public static ViewControl ControlOf(FixedViewForm form, int index)
        {
            return Ui.Run(() => form.Controls.OfType<TabControl>().First().TabPages[0].Controls.OfType<ViewControl>().ElementAt(index));
        }

        public static string TextOf(ViewControl control)
        {
            return Ui.Run(() => control.Controls.OfType<TextBox>().First().Text);
        }

        public static string ErrorOf(ViewControl control)
        {
            return Ui.Run(() => control.Error);
        }

        /// <summary>
        /// Opens Window > Modbus Block List and returns its rows: each block with its state.
        /// </summary>
        public Func<string> BlockList()
        {
            Ui.Run(() => ((ToolStripMenuItem)Main.MainMenuStrip.Items[4]).DropDownItems[0].PerformClick());
            RegisterBlocksForm list = Ui.Run(() => Application.OpenForms.OfType<RegisterBlocksForm>().First(f => f.Owner == Main));
            return () => string.Join("; ", list.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<RegisterBlockView>()
                .Select(r => r.RegisterBlock + (r.State.PreviousReadException != null ? " failed: " + r.State.PreviousReadException.Message : r.State.PreviousReadSuccessful ? " ok" : "")));
        }

        public void Dispose()
        {
            Ui.Run(() =>
            {
                // Closing asks to save a changed view form; a test's forms close unasked.
                foreach (FixedViewForm form in Application.OpenForms.OfType<FixedViewForm>().ToList())
                    form.Changed = false;
                Main.Close();
            });
            Device.Stop();
        }
    }

    /// <summary>
    /// A pseudo-terminal pair from socat: the device stand-in at one end, the program at the other.
    /// </summary>
    class PtyPair : IDisposable
    {
        private static int count;
        private readonly Process socat;
        public readonly string DeviceEnd;
        public readonly string ProgramEnd;

        public PtyPair()
        {
            string name = Path.Combine(Path.GetTempPath(), "modbus-" + Process.GetCurrentProcess().Id + "-" + Interlocked.Increment(ref count));
            DeviceEnd = name + "-device";
            ProgramEnd = name + "-program";
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + DeviceEnd + " pty,raw,echo=0,link=" + ProgramEnd) { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(DeviceEnd) && File.Exists(ProgramEnd)); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }
}
