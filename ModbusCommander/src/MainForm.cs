/*
 * Main window that ties the plugin menus, the program's windows and a once-a-second poll of the
 * Modbus device together. StartPoll runs on the window's thread, whether a timer tick, an edit or
 * a settings change calls it. It turns the queued writes and the views' register blocks into one
 * optimized request list and hands it to a BackgroundWorker. Execute runs that list on the worker
 * thread and opens the connection when none is open, and Completed hands the results back to the
 * polled forms on the window's thread. The connection fields are shared by both threads under
 * connectionLock, and Disconnect clears them so that the next poll reconnects with the current
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Modbus.Device;
using ModbusCommander.Modbus;
using ModbusCommander.Modbus.Visitors;
using ModbusCommander.Plugins;

namespace ModbusCommander
{
    /// <summary>
    /// The main window. It loads the plugins and puts their operations in its menus, holds the
    /// program's windows, and polls the device every second for the views of each view form:
    /// queued writes first, then the blocks the views need, merged by ModbusRequestOptimizer.
    /// </summary>
    public class MainForm : IconForm, ModbusCommanderApi
    {
        /// <summary>
        /// Kept in load order: the built-in expression plugin first, then the DLL plugins sorted by
        /// file path.
        /// </summary>
        private readonly List<Plugin> plugins = new List<Plugin>();
        private readonly List<Form> windows = new List<Form>();
        /// <summary>
        /// Filled by the views' RegisterChanged handlers and emptied only by StartPoll, both on the
        /// window's thread, so a write queued while a poll runs waits for the next StartPoll.
        /// </summary>
        private readonly List<RegisterWrite> pendingWrites = new List<RegisterWrite>();
        /// <summary>
        /// IsBusy is what keeps polls from overlapping: StartPoll returns at once while a poll is
        /// running.
        /// </summary>
        private readonly BackgroundWorker poller = new BackgroundWorker();
        /// <summary>
        /// A Windows Forms timer, so Tick and thus StartPoll run on the window's thread.
        /// </summary>
        private readonly Timer pollTimer = new Timer();
        private readonly RegisterBlocksForm blocksForm = new RegisterBlocksForm();
        /// <summary>
        /// Guards master, protocol and serialPort, which Connect uses on the worker thread and
        /// Disconnect clears from either thread.
        /// </summary>
        private readonly object connectionLock = new object();
        /// <summary>
        /// The polled view form that was added or activated last. It is null until one is added,
        /// and File &gt; Save Workspace uses it.
        /// </summary>
        private FixedViewForm activeViewForm;
        private ModbusMaster master;
        private ModbusProtocol protocol;
        private SerialPort serialPort;
        /// <summary>
        /// Stops reads and data updates only; queued writes are still sent while paused.
        /// </summary>
        private bool paused;

        private MenuStrip menuStrip;
        private ToolStripMenuItem devicesMenu;
        private ToolStripMenuItem pluginsMenu;
        private ToolStripMenuItem pauseMenuItem;
        private ToolStripStatusLabel statusLabel;

        /// <summary>
        /// Raised after the new settings are saved and the views and block list are updated, just
        /// before the immediate poll.
        /// </summary>
        public event EventHandler ModbusSettingsChanged;

        /// <summary>
        /// The requests of one poll, the writes among them, and what the poll read.
        /// </summary>
        private class Poll
        {
            public List<GenericModbusRequest> Requests;
            /// <summary>
            /// Keyed by request instance: Execute looks up each request that is not a ReadRequest
            /// here to set its write state.
            /// </summary>
            public Dictionary<GenericModbusRequest, RegisterWrite> Writes;
            public DataBlockCollection Data;
            /// <summary>
            /// Set when Connect fails, or when a request throws something other than a
            /// ModbusException or TimeoutException. Once it is set, every later request in the poll
            /// fails with it without being sent.
            /// </summary>
            public Exception ConnectionError;
        }

        /// <summary>
        /// The settings are loaded before InitializeComponent and before any poll, because
        /// ConnectionName and Connect read SettingsFile.Instance.
        /// </summary>
        public MainForm()
        {
            // Settings saved by an earlier version of the program are carried over.
            VersionedFile.Exists(SettingsFile.Name);
            SettingsFile.Load();
            InitializeComponent();
            pollTimer.Interval = 1000;
            pollTimer.Tick += (s, e) => StartPoll();
            poller.WorkerReportsProgress = true;
            // DoWork runs on the worker thread, and its Result reaches RunWorkerCompleted.
            // RunWorkerCompleted and ProgressChanged are raised on the window's thread because
            // RunWorkerAsync is called from it.
            poller.DoWork += (s, e) => e.Result = Execute((Poll)e.Argument);
            poller.ProgressChanged += (s, e) => blocksForm.UpdateState((RegisterBlockReadState)e.UserState);
            poller.RunWorkerCompleted += (s, e) => Completed((Poll)e.Result);
            // A user close only hides the single block list, so it can be shown again from the
            // Window menu. Other close reasons, such as the program exiting, go ahead.
            blocksForm.FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    blocksForm.Hide();
                }
            };
        }

        #region ModbusCommanderApi

        /// <summary>
        /// Steps run in this order: save, drop the connection so that Execute's next Connect uses
        /// the new mode and address, refresh the views and block list, notify subscribers, then
        /// poll at once.
        /// </summary>
        public void ReloadModbusSettings(SettingsChangedEventArgs args)
        {
            SettingsFile settings = SettingsFile.Instance;
            settings.ModbusAddress = args.ModbusAddress;
            settings.Mode = args.Mode;
            settings.Serial = args.Serial;
            settings.IPAddress = args.IPAddress;
            settings.Port = args.Port;
            SettingsFile.Save(settings);
            Disconnect();
            foreach (FixedViewForm form in windows.OfType<FixedViewForm>())
                form.UpdateViews();
            blocksForm.UpdateSettings();
            if (ModbusSettingsChanged != null)
                ModbusSettingsChanged(this, EventArgs.Empty);
            StartPoll();
        }

        /// <summary>
        /// Polls now instead of at the next tick.
        /// </summary>
        public void UpdateRegisters()
        {
            StartPoll();
        }

        Form ModbusCommanderApi.ParentForm
        {
            get { return this; }
        }

        /// <summary>
        /// The master of the current connection, or null while there is none.
        /// </summary>
        public IModbusMaster Modbus
        {
            get { return master; }
        }

        public byte ModbusAddress
        {
            get { return SettingsFile.Instance.ModbusAddress; }
        }

        /// <summary>
        /// Only the flag and the UI change here; StartPoll and Completed read the flag on the next
        /// poll.
        /// </summary>
        public void SetPaused(bool paused)
        {
            this.paused = paused;
            pauseMenuItem.Checked = paused;
            statusLabel.Text = paused ? "Paused" : "Resumed";
        }

        public bool ContainsPlugin(string name)
        {
            return plugins.Any(p => p.Name == name);
        }

        public IList<Plugin> Plugins
        {
            get { return plugins; }
        }

        /// <summary>
        /// Shows the window as one of the program's. View forms other than stand-alone viewers,
        /// which read for themselves, are polled and their edits written.
        /// </summary>
        public void AddWindow(Form form)
        {
            // Every form is tracked, but only view forms that are not stand-alone viewers get
            // their edits queued as writes and become the active view form.
            windows.Add(form);
            FixedViewForm viewForm = form as FixedViewForm;
            if (viewForm != null && !(form is StandAloneViewerForm))
            {
                viewForm.RegisterChanged += (s, write) =>
                {
                    // The write goes out with the next poll. If a poll is already running,
                    // StartPoll returns and the write waits for the next timer tick.
                    pendingWrites.Add(write);
                    StartPoll();
                };
                viewForm.Activated += (s, e) => activeViewForm = viewForm;
                activeViewForm = viewForm;
            }
            // When the active view form closes, the last remaining FixedViewForm in the list takes
            // its place, or null if none is left.
            form.FormClosed += (s, e) =>
            {
                windows.Remove(form);
                if (activeViewForm == form)
                    activeViewForm = windows.OfType<FixedViewForm>().LastOrDefault();
            };
            // Windows added before the main window is visible are shown by OnShown.
            if (Visible)
                form.Show(this);
        }

        #endregion

        /// <summary>
        /// Loads the built-in expression plugin and every Plugin type in the DLLs of the Plugins
        /// folder next to the program, and puts their operations in the menus.
        /// </summary>
        public void LoadPlugins()
        {
            // Cleared first, so calling this again rebuilds the plugin list and both menus from
            // scratch.
            plugins.Clear();
            plugins.Add(new TypeCastExpressionPlugin());
            string folder = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Plugins");
            if (Directory.Exists(folder))
            {
                // Activator.CreateInstance needs a public parameterless constructor on each
                // concrete Plugin type found.
                foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
                    foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                        if (typeof(Plugin).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                            plugins.Add((Plugin)Activator.CreateInstance(type));
            }
            // The static list that ExpressionView reads is refilled with every loaded plugin that
            // is an ExpressionPlugin.
            ExpressionView.Plugins.Clear();
            ExpressionView.Plugins.AddRange(plugins.OfType<ExpressionPlugin>());

            // Device plugins sit under their manufacturer, the others under their own name.
            devicesMenu.DropDownItems.Clear();
            pluginsMenu.DropDownItems.Clear();
            foreach (Plugin plugin in plugins)
            {
                // CLI operations are left out of the menus, and a plugin with no other operations
                // gets no submenu.
                List<IPluginOperation> operations = plugin.Operations.Where(o => !(o is PluginCliOperation)).ToList();
                if (operations.Count == 0)
                    continue;
                DevicePlugin device = plugin as DevicePlugin;
                // SubMenu reuses an entry with the same text, so two device plugins with one
                // manufacturer share a submenu.
                ToolStripMenuItem parent = device != null ? SubMenu(devicesMenu, device.Manufacturer) : SubMenu(pluginsMenu, plugin.Name);
                // Sorted by the operations' default comparison before the menu items are made, so
                // separators land where that order puts them.
                operations.Sort();
                foreach (IPluginOperation operation in operations)
                {
                    if (operation is PluginOperationSeparator)
                    {
                        parent.DropDownItems.Add(new ToolStripSeparator());
                        continue;
                    }
                    ToolStripMenuItem item = new ToolStripMenuItem(operation.Name, operation.Icon, (s, e) => operation.Execute(this));
                    item.ShortcutKeys = operation.ShortcutKeys;
                    parent.DropDownItems.Add(item);
                }
            }
            // A top-level menu with no entries is hidden.
            devicesMenu.Visible = devicesMenu.DropDownItems.Count > 0;
            pluginsMenu.Visible = pluginsMenu.DropDownItems.Count > 0;
        }

        /// <summary>
        /// Returns the first child whose text equals name, or adds a new one at the end.
        /// </summary>
        private static ToolStripMenuItem SubMenu(ToolStripMenuItem menu, string name)
        {
            foreach (ToolStripItem item in menu.DropDownItems)
                if (item.Text == name)
                    return (ToolStripMenuItem)item;
            ToolStripMenuItem subMenu = new ToolStripMenuItem(name);
            menu.DropDownItems.Add(subMenu);
            return subMenu;
        }

        /// <summary>
        /// Opens a saved workspace in a view form, one tab for each group.
        /// </summary>
        public void OpenWorkspace(string path)
        {
            SaveFile file = SaveFile.Load(path);
            FixedViewForm form = new FixedViewForm();
            foreach (ViewGroup group in file.Data)
                form.ViewGroups.Add(group);
            form.Text = Path.GetFileName(path);
            // Reset after the groups are added, so a freshly opened workspace does not count as
            // changed.
            form.Changed = false;
            AddWindow(form);
        }

        /// <summary>
        /// Saves the groups of the last active view form as a workspace.
        /// </summary>
        public void SaveWorkspace(string path)
        {
            activeViewForm.SaveWorkspace(path);
        }

        #region Polling

        private IEnumerable<FixedViewForm> PolledForms()
        {
            // A snapshot list, so forms opened or closed while it is being walked do not break the
            // loop.
            return windows.OfType<FixedViewForm>().Where(f => !(f is StandAloneViewerForm)).ToList();
        }

        /// <summary>
        /// Starts a poll on the worker unless one is running: the queued writes, and unless
        /// paused the blocks of each view form's active group, or its optimization blocks.
        /// </summary>
        private void StartPoll()
        {
            if (poller.IsBusy)
                return;

            Poll poll = new Poll();
            List<GenericModbusRequest> requests = new List<GenericModbusRequest>();
            poll.Writes = new Dictionary<GenericModbusRequest, RegisterWrite>();
            // Writes go into the request list before any read.
            foreach (RegisterWrite write in pendingWrites)
            {
                GenericModbusRequest request = CreateWriteRequest(write);
                // A write to a register type that cannot be written fails here and is reported to
                // the forms without being sent.
                if (request == null)
                {
                    write.State = RegisterWrite.WriteState.Failed;
                    write.Exception = new InvalidOperationException("Can not write to " + RegisterBlockDefinition.FunctionCodeTypeName(write.Definition.FunctionCode) + "s");
                    foreach (FixedViewForm form in PolledForms())
                        form.UpdateData(write);
                    continue;
                }
                requests.Add(request);
                poll.Writes[request] = write;
            }
            // Every queued write has now either joined this poll or failed, so none is carried
            // over or retried.
            pendingWrites.Clear();

            if (!paused)
            {
                foreach (FixedViewForm form in PolledForms())
                {
                    LockedViewForm locked = form as LockedViewForm;
                    // A locked form with optimization blocks reads exactly those blocks. Any other
                    // form reads the blocks its active group's views need, and none when it has no
                    // active group.
                    IEnumerable<RegisterBlockDefinition> blocks = locked != null && locked.OptimizationBlocks.Count > 0
                        ? locked.OptimizationBlocks
                        : (form.ActiveViewGroup ?? new ViewGroup("")).SelectMany(v => v.RequiredRegisters());
                    foreach (RegisterBlockDefinition block in blocks)
                    {
                        GenericModbusRequest request = block.CreateReadRequest();
                        if (request != null)
                            requests.Add(request);
                    }
                }
            }

            // The optimizer merges the requests, and the block list then shows only the reads that
            // will actually be made.
            poll.Requests = new ModbusRequestOptimizer().Optimize(requests);
            blocksForm.UpdateBlocks(new RegisterBlockDefinitionCollection(poll.Requests.OfType<ReadRequest>().Select(r => r.Definition)));
            // With nothing to send, no worker run starts and the connection is left untouched.
            if (poll.Requests.Count > 0)
                poller.RunWorkerAsync(poll);
            else if (!paused)
            {
                // Views that read nothing, such as constant expressions, still get their values.
                foreach (FixedViewForm form in PolledForms())
                    form.UpdateData(new DataBlockCollection());
            }
        }

        /// <summary>
        /// Holding registers are written with one request, coils with a single or a multiple
        /// coil request. Other registers can not be written: null.
        /// </summary>
        private static GenericModbusRequest CreateWriteRequest(RegisterWrite write)
        {
            // For example, coil values {1} become one single-coil write of true, and {0,5,0}
            // become a multiple-coil write of false, true, false. Holding registers use the
            // multiple-register request even for one value.
            RegisterBlockDefinition definition = write.Definition;
            if (definition.FunctionCode == RegisterType.HoldingRegister)
                return new WriteMultipleRegistersRequest(definition.Address, write.Values);
            if (definition.FunctionCode == RegisterType.Coil && write.Values.Length == 1)
                return new WriteSingleCoilRequest(definition.Address, write.Values[0] != 0);
            if (definition.FunctionCode == RegisterType.Coil)
                return new WriteMultipleCoilsRequest(definition.Address, write.Values.Select(v => v != 0).ToArray());
            return null;
        }

        /// <summary>
        /// Runs on the worker: executes each request in turn. A failed read becomes a block with
        /// its exception. A failed connection fails every request, and is opened again by the
        /// next poll.
        /// </summary>
        private Poll Execute(Poll poll)
        {
            // Failed reads go straight into cache.registerData as blocks that carry their
            // exception. Explore then adds the successful responses to it, so poll.Data holds both
            // kinds.
            ModbusDeviceCache cache = new ModbusDeviceCache();
            List<GenericModbusResponse> responses = new List<GenericModbusResponse>();
            ModbusProtocol protocol = null;
            try
            {
                // Connects once per poll. A failure is stored instead of thrown, so each request
                // below is still reported as failed.
                protocol = Connect();
            }
            catch (Exception e)
            {
                poll.ConnectionError = e;
            }

            foreach (GenericModbusRequest request in poll.Requests)
            {
                ReadRequest read = request as ReadRequest;
                // The progress values mark the state: 0 while reading, 100 on success, 50 on
                // failure.
                if (read != null)
                    poller.ReportProgress(0, RegisterBlockReadState.ReadingState(read.Definition));
                try
                {
                    if (poll.ConnectionError != null)
                        throw poll.ConnectionError;
                    // The slave address is read from the settings for each request, so a settings
                    // change takes effect on the next request.
                    responses.Add(protocol.ExecuteGenericRequest(request, SettingsFile.Instance.ModbusAddress));
                    if (read != null)
                        poller.ReportProgress(100, RegisterBlockReadState.ReadSuccessfulState(read.Definition));
                    else
                        poll.Writes[request].State = RegisterWrite.WriteState.Successful;
                }
                catch (Exception e)
                {
                    // A Modbus exception or a timeout leaves the connection open. Any other error
                    // drops it: if request 2 of 5 throws an IOException, requests 3 to 5 fail with
                    // that same exception and the next poll reconnects.
                    if (poll.ConnectionError == null && !(e is ModbusException || e is TimeoutException))
                    {
                        Disconnect();
                        poll.ConnectionError = e;
                    }
                    if (read != null)
                    {
                        cache.registerData.Add(new DataBlock(read.Definition, e));
                        poller.ReportProgress(50, RegisterBlockReadState.ReadFailedState(read.Definition, e));
                    }
                    else
                    {
                        poll.Writes[request].State = RegisterWrite.WriteState.Failed;
                        poll.Writes[request].Exception = e;
                    }
                }
            }
            cache.Explore(responses);
            poll.Data = cache.registerData;
            return poll;
        }

        /// <summary>
        /// Back on the window's thread: hands the writes and, unless paused, the data to every
        /// polled form. While paused the views keep what they last showed.
        /// </summary>
        private void Completed(Poll poll)
        {
            // Write results go to the forms before the data. While paused the read data is
            // dropped, though writes are still reported.
            foreach (FixedViewForm form in PolledForms())
            {
                foreach (RegisterWrite write in poll.Writes.Values)
                    form.UpdateData(write);
                if (!paused)
                    form.UpdateData(poll.Data);
            }
            if (poll.ConnectionError != null)
                statusLabel.Text = "Not connected: " + poll.ConnectionError.Message;
            else if (!paused)
                statusLabel.Text = "Connected: " + ConnectionName();
        }

        private static string ConnectionName()
        {
            SettingsFile settings = SettingsFile.Instance;
            // Gives "TCP address:port" or "protocol port baud rate", followed by the slave
            // address.
            string name = settings.Mode == SettingsFile.CommunicationMode.Ethernet
                ? "TCP " + new IPAddress(settings.IPAddress) + ":" + settings.Port
                : settings.Serial.Protocol + " " + settings.Serial.Port + " " + settings.Serial.BaudRate;
            return name + ", slave address " + settings.ModbusAddress;
        }

        /// <summary>
        /// Opens the connection the settings give, unless it is open.
        /// </summary>
        private ModbusProtocol Connect()
        {
            // The lock keeps a Disconnect from another thread from interleaving with a half-built
            // connection.
            lock (connectionLock)
            {
                if (protocol != null)
                    return protocol;
                SettingsFile settings = SettingsFile.Instance;
                if (settings.Mode == SettingsFile.CommunicationMode.Ethernet)
                {
                    TcpClient client = new TcpClient();
                    // BeginConnect with a wait handle puts a 2000 ms limit on the TCP connect. The
                    // client is closed on timeout and on a refused connect, then the exception
                    // goes to Execute.
                    IAsyncResult connecting = client.BeginConnect(new IPAddress(settings.IPAddress), settings.Port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(2000))
                    {
                        client.Close();
                        throw new TimeoutException("No answer from " + ConnectionName() + ".");
                    }
                    try
                    {
                        client.EndConnect(connecting);
                    }
                    catch
                    {
                        client.Close();
                        throw;
                    }
                    master = ModbusMaster.CreateTcp(client);
                }
                else
                {
                    SettingsFile.SerialSettings serial = settings.Serial;
                    // Eight data bits always; the rest comes from the settings.
                    SerialPort port = new SerialPort(serial.Port, serial.BaudRate, serial.Parity, 8, serial.StopBits);
                    port.Open();
                    // Registered so that SerialPortRegistrar.CloseAll can close it; Disconnect
                    // unregisters it.
                    SerialPortRegistrar.Register(port);
                    serialPort = port;
                    master = serial.Protocol == SettingsFile.ModbusSerialProtocol.ASCII ? ModbusMaster.CreateAscii(port) : ModbusMaster.CreateRtu(port);
                }
                protocol = new ModbusProtocol(master);
                return protocol;
            }
        }

        private void Disconnect()
        {
            // Clearing the fields under the lock makes the next Connect open a new connection with
            // the current settings.
            lock (connectionLock)
            {
                if (master != null)
                    master.Dispose();
                if (serialPort != null)
                    SerialPortRegistrar.Unregister(serialPort);
                master = null;
                protocol = null;
                serialPort = null;
            }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The plugins and the ExpressionView plugin list are in place before the first timer
            // tick polls.
            LoadPlugins();
            pollTimer.Start();
        }

        /// <summary>
        /// Windows added before the main window was shown appear with it.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            foreach (Form form in windows.ToList())
                if (!form.Visible)
                    form.Show(this);
            // Polls at once instead of waiting up to a second for the first tick.
            StartPoll();
        }

        /// <summary>
        /// The program's windows close first, so that a view form with changes offers to save
        /// them; one that stays open keeps the program open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Each window's FormClosed handler removes it from windows, so any window left in the
            // list refused to close.
            foreach (Form form in windows.ToList())
                form.Close();
            e.Cancel = windows.Count > 0;
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is stopped before the connection is dropped, so no new poll starts.
            pollTimer.Stop();
            Disconnect();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// New View Form starts a view form with one empty group, marked unchanged. The Settings
        /// dialog's SettingsChanged is routed to ReloadModbusSettings, which saves the settings and
        /// reconnects.
        /// </summary>
        private void InitializeComponent()
        {
            menuStrip = new MenuStrip();
            StatusStrip statusStrip = new StatusStrip();
            statusLabel = new ToolStripStatusLabel("Not connected");
            SuspendLayout();

            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&New View Form", null, (s, e) =>
            {
                FixedViewForm form = new FixedViewForm();
                form.ViewGroups.Add(new ViewGroup("Group 1"));
                form.Changed = false;
                AddWindow(form);
            });
            fileMenu.DropDownItems.Add("&Open Workspace...", null, (s, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "Workspaces (*.xml)|*.xml|All files|*.*";
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        OpenWorkspace(dialog.FileName);
                }
            });
            fileMenu.DropDownItems.Add("&Save Workspace...", null, (s, e) =>
            {
                if (activeViewForm == null)
                {
                    MessageBox.Show(this, "Open a view form to save its views as a workspace.", "Save Workspace");
                    return;
                }
                activeViewForm.SaveWorkspace();
            });
            fileMenu.DropDownItems.Add(new ToolStripSeparator());
            fileMenu.DropDownItems.Add("E&xit", null, (s, e) => Close());

            devicesMenu = new ToolStripMenuItem("&Devices");
            pluginsMenu = new ToolStripMenuItem("&Plugins");

            ToolStripMenuItem communicationMenu = new ToolStripMenuItem("&Communication");
            pauseMenuItem = new ToolStripMenuItem("&Pause", null, (s, e) => SetPaused(!paused));
            communicationMenu.DropDownItems.Add(pauseMenuItem);
            communicationMenu.DropDownItems.Add("&Settings...", null, (s, e) =>
            {
                using (Settings dialog = new Settings())
                {
                    dialog.SettingsChanged += (sender, args) => ReloadModbusSettings(args);
                    dialog.ShowDialog(this);
                }
            });

            ToolStripMenuItem windowMenu = new ToolStripMenuItem("&Window");
            windowMenu.DropDownItems.Add("Modbus &Block List", null, (s, e) => blocksForm.Show(this));

            menuStrip.Items.AddRange(new ToolStripItem[] { fileMenu, devicesMenu, pluginsMenu, communicationMenu, windowMenu });
            statusStrip.Items.Add(statusLabel);
            ClientSize = new System.Drawing.Size(520, 90);
            Controls.Add(menuStrip);
            Controls.Add(statusStrip);
            MainMenuStrip = menuStrip;
            Text = Application.ProductName;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
