/*
 * Keeps a WinForms control in step with a View object. Assigning View calls UpdateView, which
 * copies the View's scaled location, label and description into the control. Edits made through
 * the context menu (coordinates, label, description, extra fields) and any move of the control are
 * written back into the View and announced through DefinitionChanged. Subclasses show register
 * values by overriding the UpdateData methods, report writes with FireRegisterChanged, and add
 * their own menu entries with AddMenuItems and Check. The Updating flag stops handlers from
 * re-entering while the control changes its own state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ModbusCommander.Properties;

namespace ModbusCommander {
    /// <summary>
    /// Represents a Control that can be used to interact with Modbus.
    /// </summary>
    public class ViewControl : UserControl, ILockable {
        /// <summary>
        /// Static, so every ViewControl shares one ToolTip; it shows the plain text of the View's
        /// description over the label.
        /// </summary>
        private static readonly ToolTip tooltip = new ToolTip();
        protected delegate void IntegerEventHandler(object sender, int integer);
        public delegate void RegisterChangedEventHandler(object sender, RegisterWrite write);

        public event EventHandler DefinitionChanged;
        public event RegisterChangedEventHandler RegisterChanged;
        protected event IntegerEventHandler SelectedIndexChanged;

        /// <summary>
        /// Stays null until the View setter runs; the menu handlers and UpdateView read it
        /// directly, so a View must be assigned before the menu is used.
        /// </summary>
        private View view = null;
        /// <summary>
        /// The constructor adds the label and the control itself, so these are dragged by default;
        /// DragPoints returns this same list.
        /// </summary>
        public List<Control> draggableControls = new List<Control>(3);
        private Control errorControl = null;
        private bool locked = false;

        #region Properties

        /// <summary>
        /// The View object responsible for serializing and deserializing this instance.
        /// </summary>
        public View View {
            get {
                return view;
            }
            set {
                view = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Controls that the user can click to drag this view around.
        /// </summary>
        public IList<Control> DragPoints {
            get {
                return draggableControls;
            }
        }

        /// <summary>
        /// Gets and sets whether this control is locked and a user is not able to edit it.
        /// </summary>
        public virtual bool Locked {
            get {
                return locked;
            }
            // A width of 0 collapses the button while leaving Visible, which ShowDropDownButton
            // controls, untouched; unlocking restores a DPI-scaled width of 13. Detaching
            // ContextMenuStrip means right-clicking a locked control opens no menu.
            set {
                locked = value;
                if(locked) editDropDownButton.Width = 0;
                else editDropDownButton.Width = DpiExtension.ScaleX(this, 13);
                editDropDownButton.Enabled = !locked;
                contextMenu.Enabled = !locked;
                if(locked) ContextMenuStrip = null;
                else ContextMenuStrip = contextMenu;
            }
        }

        /// <summary>
        /// Gets and sets whether the label for this view appears at the top left.
        /// </summary>
        public bool ShowLabel {
            get {
                return label.Visible;
            }
            set {
                label.Visible = value;
            }
        }

        /// <summary>
        /// Associates the error provider with a certain control.
        /// </summary>
        public Control ErrorControl {
            get {
                return errorControl;
            }
            set {
                errorControl = value;
            }
        }
        
        /// <summary>
        /// Gets and sets whether the drop down button appears.
        /// </summary>
        public bool ShowDropDownButton {
            get {
                return editDropDownButton.Visible;
            }
            set {
                editDropDownButton.Visible = value;
            }
        }

        /// <summary>
        /// Gets and sets the error displayed by the error provider.
        /// </summary>
        public string Error {
            get {
                return modbusErrorProvider.GetError(ErrorControl);
            }
            // A null or empty value calls Clear, which removes every error on the provider, not
            // only the one on ErrorControl.
            set {
                if(value == null || value == string.Empty) modbusErrorProvider.Clear();
                else modbusErrorProvider.SetError(ErrorControl, value);
            }
        }

        /// <summary>
        /// Gets the label for this View.
        /// </summary>
        protected Label Label {
            get {
                return label;
            }
        }

        /// <summary>
        /// Gets and sets whether this control is updating or not.
        /// </summary>
        protected bool Updating { get; set; }
        #endregion

        /// <summary>
        /// Adds an event handler to wire in removing this Control from its parent. 
        /// </summary>
        public event EventHandler RemoveClicked {
            add {
                removeToolStripMenuItem.Click += value;
            }
            remove {
                removeToolStripMenuItem.Click -= value;
            }
        }

        /// <summary>
        /// Create a new ViewControl and initializes the dynamic portions of the user interface.
        /// </summary>
        public ViewControl() {
            Updating = false;
            InitializeComponent();
            // By default the error icon sits beside the drop-down button; subclasses can move it
            // with ErrorControl.
            ErrorControl = editDropDownButton;
            DragPoints.Add(Label);
            DragPoints.Add(this);
            // Fires on every change of Location, including the one UpdateView makes, so the View
            // gets the position together with the control's DPI scale factors and listeners hear
            // of it.
            LocationChanged += (s, e) => {
                if(View != null) View.MoveTo(Left, Top, DpiExtension.ScaleX(this), DpiExtension.ScaleY(this));
                FireDefinitionChanged();
            };
            editDropDownButton.Click += (s, e) => contextMenu.Show(editDropDownButton, new Point(0, editDropDownButton.Height));
            // The boxes are refilled each time the menu opens, so the Closed handler compares
            // against the current position.
            contextMenu.VisibleChanged += (s, e) => {
                if(contextMenu.Visible) {
                    xCoordinateTextBox.Text = Location.X.ToString();
                    yCoordinateTextBox.Text = Location.Y.ToString();
                }
            };
            xCoordinateTextBox.KeyUp += HideOnEnter;
            yCoordinateTextBox.KeyUp += HideOnEnter;
            // When the menu closes the boxes are parsed and applied only if they differ; with
            // boxes "10" and "20" and the control at (10,20) nothing happens. Text that is not a
            // number shows a message and the control stays where it was.
            contextMenu.Closed += (s, e) => {
                try {
                    int x = int.Parse(xCoordinateTextBox.Text);
                    int y = int.Parse(yCoordinateTextBox.Text);
                    if(Location.X != x || Location.Y != y) {
                        Location = new Point(x, y);
                        View.MoveTo(Location.X, Location.Y, DpiExtension.ScaleX(this), DpiExtension.ScaleY(this));
                        FireDefinitionChanged();
                    }
                }
                catch(FormatException) {
                    MessageBox.Show("Co-ordinates were invalid: (" + xCoordinateTextBox.Text + "," + yCoordinateTextBox.Text + ")");
                }
            };
            editLabelTextBox.KeyUp += HideOnEnter;
            editLabelTextBox.Click += (s, e) => {
                editLabelTextBox.SelectAll();
            };
            // Each change of the text writes the label into the View and raises DefinitionChanged,
            // unless Updating is true.
            editLabelTextBox.TextChanged += (s, e) => {
                if(Updating) return;
                View.Label = editLabelTextBox.Text;
                label.Text = View.Label;
                FireDefinitionChanged();
            };
            // The description is edited in a modal dialog owned by this control; on OK it is
            // stored and UpdateView refreshes the tooltip. The dialog is disposed whether or not
            // OK was chosen.
            descriptionToolStripMenuItem.Click += (s, e) => {
                DescriptionEditor editor = new DescriptionEditor();
                editor.Label = View.Label;
                editor.Description = View.Description;
                DialogResult result = editor.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    View.Description = editor.Description;
                    UpdateView();
                }
                editor.Dispose();
            };
            // On OK the edited fields replace the View's AdditionalData; Cancel leaves them
            // unchanged.
            editExtraFieldsToolStripMenuItem.Click += (s, e) => {
                KeyValueEditor editor = new KeyValueEditor();
                editor.Label = View.Label;
                editor.Fields = View.AdditionalData;
                editor.StartPosition = FormStartPosition.CenterParent;
                if(DialogResult.OK == editor.ShowDialog()) {
                    View.AdditionalData = editor.Fields;
                    UpdateView();
                }
                editor.Dispose();
            };
            Click += FocusForm;
            Label.Click += FocusForm;
        }

        /// <summary>
        /// Brings the main project form to the front.
        /// </summary>
        protected void FocusForm(object sender, EventArgs e) {
            // ParentForm is null while the control is not placed on a form.
            Form f = ParentForm;
            if(f == null) return;
            f.BringToFront();
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
        }

        /// <summary>
        /// Inserts the items of another menu into this control's context menu.
        /// </summary>
        /// <param name="menuItems"></param>
        protected void AddMenuItems(ContextMenuStrip menuItems) {
            // The items are copied to a list first because inserting a ToolStripItem into another
            // strip removes it from menuItems, which would change the collection while it is being
            // enumerated.
            List<ToolStripItem> items = new List<ToolStripItem>(menuItems.Items.Count);
            foreach(ToolStripItem item in menuItems.Items) items.Add(item);
            // Index 4 places the new items after Location, Label, Edit Description and Edit Extra
            // Fields and before the separator and Remove; two items land at 4 and 5, pushing the
            // separator to 6.
            int index = 4;
            foreach(ToolStripItem item in items) contextMenu.Items.Insert(index++, item);
        }
        
        /// <summary>
        /// Handles data from a DataBlock setting this control up to display its value to the user.
        /// </summary>
        /// <param name="data">The DataBlock data.</param>
        public virtual void UpdateData(DataBlockCollection data) {

        }

        /// <summary>
        /// Handles data from a value that was just written to the Modbus device.
        /// </summary>
        /// <param name="write">Data that was just written to the Modbus device.</param>
        public virtual void UpdateData(RegisterWrite write) {
            
        }

        /// <summary>
        /// Updates this Control to reflect the state of its View.
        /// </summary>
        public virtual void UpdateView() {
            // The description is stored as RTF; a throwaway RichTextBox turns it into plain text
            // for the tooltip, and a null or empty description removes the tooltip.
            Location = View.GetScaledLocation(DpiExtension.ScaleX(this), DpiExtension.ScaleY(this));
            label.Text = editLabelTextBox.Text = View.Label;
            if (View.Description != null && View.Description != "")
            {
                using (RichTextBox textbox = new RichTextBox())
                {
                    textbox.Rtf = View.Description;
                    tooltip.SetToolTip(label, textbox.Text);
                }
            } else
            {
                tooltip.SetToolTip(label, null);
            }
        }

        /// <summary>
        /// Hides the ToolStripMenu if the user presses Enter.
        /// </summary>
        protected void HideOnEnter(object sender, KeyEventArgs e) {
            // Only ToolStripItem senders are handled, such as the menu's text boxes; pressing
            // Return hides the menu, which triggers the Closed handler that applies the
            // coordinates.
            ToolStripItem item = sender as ToolStripItem;
            if(item == null) return;
            if(e.KeyCode == Keys.Return) {
                contextMenu.Hide();
            }
        }

        protected void FireDefinitionChanged() {
            if(DefinitionChanged != null) DefinitionChanged(this, new EventArgs());
        }

        protected void FireRegisterChanged(RegisterWrite write) {
            if(RegisterChanged != null) RegisterChanged(this, write);
        }

        /// <summary>
        /// Gives a submenu radio-button behaviour: the chosen item is checked and all its siblings
        /// unchecked. Every drop-down entry must be a ToolStripMenuItem, since the cast throws
        /// otherwise. Updating blocks re-entry while the checks change, and SelectedIndexChanged is
        /// raised only after it is cleared, with the parent as sender and the item's position (0 if
        /// the item is not found).
        /// </summary>
        protected void Check(ToolStripMenuItem parent, ToolStripMenuItem item) {
            if(Updating) return;
            Updating = true;
            item.Checked = true;
            int index = 0;
            for(int i = 0; i < parent.DropDownItems.Count; ++i) {
                ToolStripMenuItem tsp = (ToolStripMenuItem) parent.DropDownItems[i];
                if(tsp == item) {
                    index = i;
                }
                else tsp.Checked = false;
            }
            Updating = false;
            if(SelectedIndexChanged != null) SelectedIndexChanged(parent, index);
        }

        #region Auto-generated code
        /// <summary>
        /// The menu's drop-downs are disposed before the components container so that none of them
        /// is left for the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                DisposeDropDowns(contextMenu.Items);
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Mono's menu items leave their drop-downs undisposed, and a text box in one that is
        /// finalized instead aborts the program.
        /// </summary>
        private static void DisposeDropDowns(ToolStripItemCollection items) {
            // Walks depth-first, so nested drop-downs are disposed before the drop-down that holds
            // them.
            foreach (ToolStripItem item in items) {
                ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
                if (dropDownItem != null && dropDownItem.HasDropDownItems) {
                    DisposeDropDowns(dropDownItem.DropDownItems);
                    dropDownItem.DropDown.Dispose();
                }
            }
        }
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.locationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.xCoordinateTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.yCoordinateTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.labelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editLabelTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.descriptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editExtraFieldsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modbusErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.label = new System.Windows.Forms.Label();
            this.editDropDownButton = new System.Windows.Forms.Button();
            this.contextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.modbusErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.locationToolStripMenuItem,
            this.labelToolStripMenuItem,
            this.descriptionToolStripMenuItem,
            this.editExtraFieldsToolStripMenuItem,
            this.toolStripSeparator1,
            this.removeToolStripMenuItem});
            this.contextMenu.Name = "contextMenuStrip1";
            this.contextMenu.Size = new System.Drawing.Size(167, 142);
            // 
            // locationToolStripMenuItem
            // 
            this.locationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.xCoordinateTextBox,
            this.yCoordinateTextBox});
            this.locationToolStripMenuItem.Name = "locationToolStripMenuItem";
            this.locationToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.locationToolStripMenuItem.Text = "Location";
            // 
            // xCoordinateTextBox
            // 
            this.xCoordinateTextBox.Name = "xCoordinateTextBox";
            this.xCoordinateTextBox.Size = new System.Drawing.Size(100, 23);
            // 
            // yCoordinateTextBox
            // 
            this.yCoordinateTextBox.Name = "yCoordinateTextBox";
            this.yCoordinateTextBox.Size = new System.Drawing.Size(100, 23);
            // 
            // labelToolStripMenuItem
            // 
            this.labelToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editLabelTextBox});
            this.labelToolStripMenuItem.Name = "labelToolStripMenuItem";
            this.labelToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.labelToolStripMenuItem.Text = "Label";
            // 
            // editLabelTextBox
            // 
            this.editLabelTextBox.Name = "editLabelTextBox";
            this.editLabelTextBox.Size = new System.Drawing.Size(100, 23);
            // 
            // descriptionToolStripMenuItem
            // 
            this.descriptionToolStripMenuItem.Name = "descriptionToolStripMenuItem";
            this.descriptionToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.descriptionToolStripMenuItem.Text = "Edit Description...";
            // 
            // editExtraFieldsToolStripMenuItem
            // 
            this.editExtraFieldsToolStripMenuItem.Name = "editExtraFieldsToolStripMenuItem";
            this.editExtraFieldsToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.editExtraFieldsToolStripMenuItem.Text = "Edit Extra Fields...";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(163, 6);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.removeToolStripMenuItem.Text = "Remove";
            // 
            // modbusErrorProvider
            // 
            this.modbusErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.modbusErrorProvider.ContainerControl = this;
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(6, 6);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(81, 13);
            this.label.TabIndex = 3;
            this.label.Text = "Unlabeled View";
            // 
            // editDropDownButton
            // 
            this.editDropDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.editDropDownButton.ContextMenuStrip = this.contextMenu;
            this.editDropDownButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.ButtonFace;
            this.editDropDownButton.FlatAppearance.BorderSize = 0;
            this.editDropDownButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.ButtonFace;
            this.editDropDownButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ButtonFace;
            this.editDropDownButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.editDropDownButton.Image = global::ModbusCommander.Properties.Resources.bullet_arrow_down;
            this.editDropDownButton.Location = new System.Drawing.Point(218, 1);
            this.editDropDownButton.Name = "editDropDownButton";
            this.editDropDownButton.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.editDropDownButton.Size = new System.Drawing.Size(12, 24);
            this.editDropDownButton.TabIndex = 2;
            this.editDropDownButton.TabStop = false;
            this.editDropDownButton.UseVisualStyleBackColor = true;
            // 
            // ViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenu;
            this.Controls.Add(this.label);
            this.Controls.Add(this.editDropDownButton);
            this.Name = "ViewControl";
            this.Size = new System.Drawing.Size(244, 26);
            this.contextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.modbusErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private Button editDropDownButton;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem locationToolStripMenuItem;
        private ToolStripMenuItem removeToolStripMenuItem;
        private ToolStripTextBox xCoordinateTextBox;
        private ToolStripTextBox yCoordinateTextBox;
        private ErrorProvider modbusErrorProvider;
        private Label label;
        private System.ComponentModel.IContainer components = null;
        private ToolStripMenuItem labelToolStripMenuItem;
        private ToolStripTextBox editLabelTextBox;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem descriptionToolStripMenuItem;
        private ToolStripMenuItem editExtraFieldsToolStripMenuItem;
        #endregion
    }
}
