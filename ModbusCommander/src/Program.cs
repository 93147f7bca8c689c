/*
 * Starts the application either as a Windows Forms GUI or, when the first argument is not an
 * existing file, as a command-line tool that dispatches to a plugin operation. Program is a lazily
 * built singleton that owns the MainForm; Terminate drops it and closes serial ports so that a
 * crashed session can be rebuilt. Main runs the GUI in a loop that writes a crash report and, if
 * the user agrees, starts a fresh instance after an unhandled exception. On Windows, the
 * command-line path attaches to or allocates a console around the plugin run and frees it
 * afterwards.
 */
using ModbusCommander.Plugins;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using System.Diagnostics;

namespace ModbusCommander
{
    class Program
    {
        /// <summary>
        /// These are the Win32 values -1, -10, -11 and -12, written as their unsigned 32-bit
        /// equivalents.
        /// </summary>
        const uint ATTACH_PARENT_PROCESS  = 0xFFFFFFFF;
        const uint STD_INPUT_HANDLE       = 0xFFFFFFFF - 10 + 1;
        const uint STD_OUTPUT_HANDLE      = 0xFFFFFFFF - 11 + 1;
        const uint STD_ERROR_HANDLE       = 0xFFFFFFFF - 12 + 1;
        const uint DUPLICATE_SAME_ACCESS  = 0x2;
        /// <summary>
        /// Standard handles as they were before a console is attached, kept so they can be put back
        /// afterwards.
        /// </summary>
        static SafeFileHandle hStdIn, hStdOut, hStdErr;
        static SafeFileHandle hStdOutDup, hStdErrDup, hStdInDup;
        /// <summary>
        /// Only used as the out argument of GetFileInformationByHandle; its contents are never
        /// read.
        /// </summary>
        static BY_HANDLE_FILE_INFORMATION bhfi;

        static Program instance = null;
        public const bool Debug = false;

        MainForm mainForm;

        /* Windows API Calls */

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();

        /// <summary>
        /// Sequential layout keeps the field order matching the native structure that
        /// GetFileInformationByHandle fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh;
            public uint FileIndexLow;
        };

        [DllImport("kernel32.dll")]
        static extern bool GetFileInformationByHandle(
          SafeFileHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        [DllImport("kernel32.dll")]
        static extern SafeFileHandle GetStdHandle(uint nStdHandle);

        [DllImport("kernel32.dll")]
        static extern bool SetStdHandle(uint nStdHandle, SafeFileHandle hHandle);

        [DllImport("kernel32.dll")]
        static extern bool DuplicateHandle(IntPtr hSourceProcessHandle, 
            SafeFileHandle hSourceHandle, IntPtr hTargetProcessHandle, 
            out SafeFileHandle lpTargetHandle, uint dwDesiredAccess, 
            bool bInheritHandle, uint dwOptions);

        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        /* Constructor */

        private Program()
        {
            mainForm = new MainForm();
        }

        /* Properties */

        public MainForm MainForm
        {
            get { return mainForm; }
        }

        /* Static Methods */
        
        public static Program Instance
        {
            // Created lazily on first access; after Terminate sets it to null, the next access
            // builds a new Program and MainForm.
            get
            {
                if (instance == null)
                    instance = new Program();
                return instance;
            }
        }

        /// <summary>
        /// Clearing the singleton before closing the ports means the restart loop in Main builds
        /// every object anew.
        /// </summary>
        public static void Terminate()
        {
            instance = null;
            SerialPortRegistrar.CloseAll();
        }

        [STAThread]
        static void Main(string[] args)
        {
            bool firstRun;

            try
            {
                Benchmarker.BenchmarkingEnabled = false;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // SetProcessDPIAware exists only from Windows Vista, major version 6, so older
                // systems skip it.
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    SetProcessDPIAware();
                }
            }
            catch (Exception e)
            {
                // The result is ignored, so after a setup failure and its message box, startup
                // still carries on into the main loop.
                Error(e, false);
            }

            while (true)
            {
                // Stays true until the singleton has been built, so a crash during initialization
                // is not offered a restart; this prevents an endless crash loop.
                firstRun = true;

                /* Create the main form and load its settings.  If Modbus Commander is being 
                 * executed in a non-graphical mode, then change to that mode and exit.
                 * 
                 * If a large unhandled exception occurs that crashes the program, then
                 * clean up the instance before creating a new one and attemp to start
                 * the program again.  This should prevent tedious message box clicks
                 * with objects like a connection that hung during poll.
                 * 
                 * If this exception occurs before program start and everything keeps crashing,
                 * then it would end up with an infinite loop of crashes, which would prevent
                 * people from even normally closing the program.  As such, a restart is
                 * only offered once the program has been initialized.
                 */
                try
                {
                    int s = Benchmarker.StartBenchmark();
                    Program program = Program.Instance;
                    Benchmarker.StopBenchmark(s, "Initialization");

                    firstRun = false;

                    // A first argument naming an existing file opens it as a workspace and then
                    // shows the GUI; any other first argument is treated as a command name.
                    if (args.Length >= 1)
                    {
                        if (File.Exists(args[0]))
                            program.MainForm.OpenWorkspace(args[0]);
                        else
                        {
                            // Windows gives a windowed program no console of its own; elsewhere
                            // it writes to the terminal it was started from.
                            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                                InitConsoleHandles();
                            RunCLI(program, args);
                            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                                ReleaseConsoleHandles();
                            return;
                        }
                    }

                    Application.Run(program.MainForm);
                }
                catch (Exception e)
                {
                    // The broken instance is discarded before the report, so a restart begins with
                    // a fresh MainForm and closed ports.
                    Terminate();

                    if (!Error(e, !firstRun))
                    {
                        Environment.ExitCode = 1;
                        return;
                    }
                    else
                        continue;
                }

                // Reached only when the GUI closes normally or a workspace session ends, which
                // ends the loop.
                break;
            }
        }

        /// <summary>
        /// Saves the current standard handles, then attaches to the parent process's console or
        /// creates a new one.
        /// </summary>
        static void InitConsoleHandles()
        {
            hStdIn = GetStdHandle(STD_INPUT_HANDLE);
            hStdOut = GetStdHandle(STD_OUTPUT_HANDLE);
            hStdErr = GetStdHandle(STD_ERROR_HANDLE);

            // The duplicates are inheritable and keep the same access rights; they are taken
            // before attaching, so they refer to the handles the process started with.
            IntPtr ipc = Process.GetCurrentProcess().Handle;
            DuplicateHandle(ipc, hStdIn, ipc, out hStdInDup, 0, true, DUPLICATE_SAME_ACCESS);
            DuplicateHandle(ipc, hStdOut, ipc, out hStdOutDup, 0, true, DUPLICATE_SAME_ACCESS);
            DuplicateHandle(ipc, hStdErr, ipc, out hStdErrDup, 0, true, DUPLICATE_SAME_ACCESS);

            if (!AttachConsole(ATTACH_PARENT_PROCESS))
                AllocConsole();

            // For each stream, if the handle now reported supports file information, the duplicate
            // of the startup handle is installed; otherwise the original startup handle is put
            // back.
            if (GetFileInformationByHandle(GetStdHandle(STD_INPUT_HANDLE), out bhfi)) // Running from cmd.exe
                SetStdHandle(STD_INPUT_HANDLE, hStdInDup);
            else // Running from GUI
                SetStdHandle(STD_INPUT_HANDLE, hStdIn);

            if (GetFileInformationByHandle(GetStdHandle(STD_OUTPUT_HANDLE), out bhfi)) // Running from cmd.exe
                SetStdHandle(STD_OUTPUT_HANDLE, hStdOutDup);
            else // Running from GUI
                SetStdHandle(STD_OUTPUT_HANDLE, hStdOut);

            if (GetFileInformationByHandle(GetStdHandle(STD_ERROR_HANDLE), out bhfi)) // Running from cmd.exe
                SetStdHandle(STD_ERROR_HANDLE, hStdErrDup);
            else // Running from GUI
                SetStdHandle(STD_ERROR_HANDLE, hStdErr);
        }

        /// <summary>
        /// Only detaches the console; the standard handles set by InitConsoleHandles are left as
        /// they are.
        /// </summary>
        static void ReleaseConsoleHandles()
        {
            FreeConsole();
        }

        /// <summary>
        /// Loads plugins and runs the first command-line operation whose name matches args[0],
        /// ignoring case, passing it the full argument array including the command name. Plugins
        /// and their operations are searched in order, so the first match wins. An
        /// ArgumentException sets exit code 2 and prints only its message; any other exception
        /// prints the stack trace too and sets exit code 1.
        /// </summary>
        static void RunCLI(Program program, string[] args)
        {
            try
            {
                program.MainForm.LoadPlugins();

                foreach (Plugin p in program.MainForm.Plugins)
                {
                    foreach (IPluginOperation op in p.Operations)
                    {
                        if (!(op is PluginCliOperation))
                            continue;
                        if (op.Name.ToLowerInvariant() != args[0].ToLowerInvariant())
                            continue;

                        op.Execute(program.MainForm, args);
                        return;
                    }
                }

                // An unknown command only prints this line and does not change the exit code.
                Console.WriteLine("Unable to locate command '" + args[0] + "' in any plugin");
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                Environment.ExitCode = 2;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Writes the message, a blank line and the stack trace as UTF-8 with CRLF line breaks,
        /// then recurses into each inner exception after a "Caused by" separator, so the whole
        /// chain is written, outermost first.
        /// </summary>
        private static void LogException(Stream stream, Exception e)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(e.Message + "\r\n\r\n");

            stream.Write(data, 0, data.Length);
            data = System.Text.Encoding.UTF8.GetBytes(e.StackTrace);
            stream.Write(data, 0, data.Length);

            if (e.InnerException != null)
            {
                data = System.Text.Encoding.UTF8.GetBytes("\r\n\r\nCaused by:\r\n\r\n");
                stream.Write(data, 0, data.Length);
                LogException(stream, e.InnerException);
            }
        }

        /// <summary>
        /// Writes the crash report, then tells the user where it went or why it could not be saved.
        /// Returns true only when restartable is set and the user answers Yes.
        /// </summary>
        private static bool Error(Exception e, bool restartable)
        {
            string message = "";
            string fileName = Application.UserAppDataPath + "\\LastCrashReport.txt";

            try
            {
                // FileMode.Create overwrites the previous report, so only the latest crash is
                // kept.
                using (Stream crashFile = System.IO.File.Open(fileName, FileMode.Create, FileAccess.Write))
                    LogException(crashFile, e);

                message = "Technical details of the error have been saved to " + fileName + ".";
            }
            catch (Exception e2)
            {
                message = "Details of the error could not be written to " + fileName + ";\r\nLogging Error: " + e2.Message;
            }
            

            if (!restartable)
            {
                MessageBox.Show(null, "An unexpected error has occured and the program has shut down.\r\n" + message,
                    "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (MessageBox.Show(null, "An unexpected error has occured and the program has shut down.\r\n\r\n" + message + "\r\n\r\nDo you want to restart the program?",
                    "Unexpected Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
            {
                return true;
            }

            return false;
        }
    }
}
