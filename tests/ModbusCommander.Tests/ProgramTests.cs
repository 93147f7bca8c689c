/*
 * Starts the program itself, in process and as a separate process. In process, it checks that the
 * device plugins appear in the menus. As a separate process, it checks how the program handles a
 * workspace file that does not load and a command it does not know.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ModbusCommander.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartsWithTheDevicePluginsInItsMenus()
        {
            MainForm form = Ui.Run(() =>
            {
                MainForm main = new MainForm();
                main.Show();
                return main;
            });
            try
            {
                string[] operations = Ui.Run(() =>
                {
                    // The second item of the main menu holds one submenu per vendor, each listing
                    // operations; they are flattened here as "vendor > operation".
                    ToolStripMenuItem devices = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
                    return devices.DropDownItems.OfType<ToolStripMenuItem>()
                        .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>().Select(o => m.Text + " > " + o.Text)).ToArray();
                });
                Assert.Equal(new[] { "Fenvatec > Advanced WattsOn-Mark II Registers", "Fenvatec > WattsOn-Mark II Calibration Set" }, operations);
                Assert.True(Ui.Run(() => form.ContainsPlugin("Type Casting Expressions")));
            }
            finally
            {
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void AWorkspaceThatDoesNotLoadGivesACrashReportAndARestartOffer()
        {
            string report = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ModbusCommander", "ModbusCommander", "1.0.0", "LastCrashReport.txt");
            string workspace = Path.GetTempFileName();
            File.WriteAllText(workspace, "not a workspace");
            // Deleting any earlier report first means that a report found afterwards comes from
            // this run.
            File.Delete(report);
            ProcessStartInfo start = new ProcessStartInfo("mono", "ModbusCommander.exe " + workspace);
            start.WorkingDirectory = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            start.UseShellExecute = false;
            // MONO_IOMAP=all has Mono match file paths regardless of case and path separator.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                try
                {
                    // The third argument raises the wait limit to 30 for the report to appear.
                    Ui.WaitFor(() => File.Exists(report), exists => exists, 30);
                    // The program waits for the answer to its restart offer.
                    Assert.False(process.WaitForExit(2000));
                    // The report begins with the error from deserializing the save file type, so
                    // the bad workspace is what failed.
                    Assert.StartsWith("There was an error deserializing the object of type ModbusCommander.SaveFile.", File.ReadAllText(report));
                }
                finally
                {
                    // Kill is needed because the program keeps waiting for an answer to its offer.
                    process.Kill();
                    File.Delete(workspace);
                }
            }
        }

        [Fact]
        public void AnUnknownCommandIsReportedWithoutAWindow()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "ModbusCommander.exe nosuchcommand");
            start.WorkingDirectory = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Reading all output before waiting avoids a stall if the output fills the pipe
                // buffer.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                Assert.Equal("Unable to locate command 'nosuchcommand' in any plugin", output.Trim());
                // An unknown command still exits with code 0.
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
