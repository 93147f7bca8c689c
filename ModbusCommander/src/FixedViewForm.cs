using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;

namespace ModbusCommander
{
    /// <summary>
    /// A window of views: one tab for each view group. The tool bar adds tabs and views.
    /// </summary>
    public class FixedViewForm : IconForm
    {
        /// <summary>
        /// Raised when the user changes the value of a register on any tab.
        /// </summary>
        public event ViewControl.RegisterChangedEventHandler RegisterChanged;

        /// <summary>
        /// Whether the views changed since this was last cleared.
        /// </summary>
        public bool Changed { get; set; }

        private readonly BindingList<ViewGroup> viewGroups = new BindingList<ViewGroup>();

        /// <summary>
        /// The tab of each view group, at the same index.
        /// </summary>
        protected readonly List<ViewTabPage> tabs = new List<ViewTabPage>();
        protected TabControl tabControl;
        protected ToolStrip toolStrip;

        /// <summary>
        /// Adding a group adds its tab.
        /// </summary>
        public IList<ViewGroup> ViewGroups
        {
            get { return viewGroups; }
        }

        /// <summary>
        /// The group of the selected tab, or null when there is none.
        /// </summary>
        public ViewGroup ActiveViewGroup
        {
            get { return tabControl.SelectedIndex < 0 ? null : viewGroups[tabControl.SelectedIndex]; }
        }

        public FixedViewForm()
        {
            InitializeComponent();
            viewGroups.ListChanged += (s, e) =>
            {
                if (e.ListChangedType == ListChangedType.ItemAdded)
                    AddTab(e.NewIndex, viewGroups[e.NewIndex]);
                else if (e.ListChangedType == ListChangedType.ItemDeleted)
                {
                    tabControl.TabPages.Remove(tabs[e.NewIndex]);
                    tabs.RemoveAt(e.NewIndex);
                }
                Changed = true;
            };
        }

        private void AddTab(int index, ViewGroup group)
        {
            ViewTabPage tab = new ViewTabPage();
            tab.Text = group.Name;
            tab.AutoScroll = true;
            foreach (View view in group)
                tab.Add(view);
            // The group follows the tab's views, so that saving the groups saves the tab.
            tab.DefinitionChanged += (s, e) =>
            {
                group.Views = new List<View>(tab.Views);
                Changed = true;
            };
            tab.RegisterChanged += (s, write) =>
            {
                if (RegisterChanged != null)
                    RegisterChanged(this, write);
            };
            tabs.Insert(index, tab);
            tabControl.TabPages.Insert(index, tab);
        }

        public void UpdateData(DataBlockCollection data)
        {
            foreach (ViewTabPage tab in tabs)
                tab.UpdateData(data);
        }

        public void UpdateData(RegisterWrite write)
        {
            foreach (ViewTabPage tab in tabs)
                tab.UpdateData(write);
        }

        /// <summary>
        /// Saves the groups as a workspace.
        /// </summary>
        public void SaveWorkspace(string path)
        {
            SaveFile file = new SaveFile();
            file.Version = 1;
            file.Data = new List<ViewGroup>(ViewGroups);
            SaveFile.Save(path, file);
            Text = Path.GetFileName(path);
            Changed = false;
        }

        /// <summary>
        /// Asks where to save the groups as a workspace, and saves them there unless cancelled.
        /// </summary>
        public bool SaveWorkspace()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Workspaces (*.xml)|*.xml";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return false;
                SaveWorkspace(dialog.FileName);
                return true;
            }
        }

        /// <summary>
        /// Closing a changed form offers to save it first; Cancel keeps it open.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel || !Changed)
                return;
            DialogResult answer = MessageBox.Show(this, "Save the views of " + Text + " as a workspace?", Text, MessageBoxButtons.YesNoCancel);
            e.Cancel = answer == DialogResult.Cancel || (answer == DialogResult.Yes && !SaveWorkspace());
        }

        /// <summary>
        /// Shows the views again, after the display settings changed.
        /// </summary>
        public void UpdateViews()
        {
            foreach (ViewTabPage tab in tabs)
                tab.UpdateViews();
        }

        /// <summary>
        /// The selected tab, after adding a first group when there is none.
        /// </summary>
        private ViewTabPage ActiveTab()
        {
            if (tabs.Count == 0)
                ViewGroups.Add(new ViewGroup("Group 1"));
            return tabs[Math.Max(tabControl.SelectedIndex, 0)];
        }

        private void InitializeComponent()
        {
            tabControl = new TabControl();
            toolStrip = new ToolStrip();
            SuspendLayout();

            toolStrip.Items.Add("New Tab", null, (s, e) => ViewGroups.Add(new ViewGroup("Group " + (tabs.Count + 1))));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("Add Register", null, (s, e) =>
            {
                // A register view takes the format of the last view when that shows text.
                ViewTabPage tab = ActiveTab();
                View last = tab.Views.Count == 0 ? null : tab.Views[tab.Views.Count - 1];
                tab.AddNew(last == null || last.Encoder is ViewEncoder<string> ? null : new SignedDecimalStringViewEncoder());
            });
            toolStrip.Items.Add("Add Check Box", null, (s, e) => ActiveTab().AddNew(new BooleanViewEncoder()));
            toolStrip.Items.Add("Add Button", null, (s, e) => ActiveTab().AddNew(new ButtonViewEncoder()));
            toolStrip.Items.Add("Add Expression", null, (s, e) => ActiveTab().AddNew(null, true));

            tabControl.Dock = DockStyle.Fill;
            ClientSize = new System.Drawing.Size(640, 480);
            Controls.Add(tabControl);
            Controls.Add(toolStrip);
            Text = "Untitled";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
