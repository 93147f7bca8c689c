/*
 * Shows a register view's encoded value in a right-aligned TextBox and lets the user edit it. A
 * context menu chooses the encoder, opens the format options dialog, toggles editing, and sets the
 * control width and the box width; both widths are kept as strings in View.AdditionalData. When
 * the box gains focus while editable, the control enters the editing state. Enter then moves focus
 * away and hands the text to EncodeRegisterChange, while Escape moves focus away and marks the
 * data stale instead. UpdateData recolours the box for each view state and shrinks the font until
 * the value fits. UpdateView rebuilds the menu from the current view with Updating set, so the
 * menu handlers ignore those programmatic changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// A view control that displays a register's contents in a text field
    /// </summary>
    public class TextBoxViewControl : RegisterViewControl
    {
        /// <summary>
        /// Convenience field for getting font metrics
        /// </summary>
        Graphics graphics;

        /// <summary>
        /// A reference to the default font
        /// </summary>
        Font originalFont;

        /// <summary>
        /// Set by the Escape key just before focus moves away and read once by the LostFocus
        /// handler. It tells a cancel apart from a commit, and the handler clears it after use.
        /// </summary>
        private Boolean escape = false;

        /// <summary>
        /// Create a TextBox-based view control
        /// </summary>
        public TextBoxViewControl()
        {
            InitializeComponent();

            // Kept for the life of the control and used only by MeasureString when fitting text in
            // UpdateData.
            graphics = this.CreateGraphics();
            // Captured before any fitting runs. It is the starting size for every fit, and
            // UpdateData never disposes it.
            originalFont = auxilliaryControl.Font;

            AddMenuItems(menuItems);

            // handle menu changes for non-inherited items
            SelectedIndexChanged += new IntegerEventHandler((object sender, Int32 index) => {
                // UpdateView sets Updating while it checks menu items in code, so those changes do
                // not swap the encoder here.
                if (Updating)
                    return;

                // view type
                if (sender == viewTypeToolStripMenuItem)
                {
                    // Each Format item's Tag holds the encoder Type that UpdateView stored in it.
                    // The encoder is built with its parameterless constructor, given its defaults,
                    // and only then assigned to the view.
                    Type encoderType = (Type)viewTypeToolStripMenuItem.DropDownItems[index].Tag;
                    GenericViewEncoder encoder = (GenericViewEncoder)Activator.CreateInstance(encoderType);
                    GenericViewEncoder.SetDefaults(encoder, encoderType);
                    View.Encoder = encoder;
                    FireDefinitionChanged();
                }
            });

            // handle events local to this control instance
            auxilliaryControl.GotFocus += new EventHandler((object s, EventArgs e) => {
                if (editableToolStripMenuItem.Checked)
                    State = ViewState.EDITING;
                FocusForm(s, e);
            });
            // Every loss of focus on an editable box either commits the typed text or, after
            // Escape, discards it.
            auxilliaryControl.LostFocus += new EventHandler((object s, EventArgs e) => {
                if (editableToolStripMenuItem.Checked)
                {
                    if (escape)
                    {
                        State = ViewState.STALE_DATA; // reupdated to normal when new data is brought in
                        escape = false;
                        // remove recent, failed writes
                        if (QueuedWrite != null && QueuedWrite.State == RegisterWrite.WriteState.Failed)
                            QueuedWrite = null;
                    }
                    else
                        EncodeRegisterChange(auxilliaryControl.Text);
                }
            });
            // Both keys move focus to the label so that the LostFocus handler runs. Escape sets
            // the flag first, so that handler sees a cancel rather than a commit.
            auxilliaryControl.KeyUp += new KeyEventHandler((object s, KeyEventArgs e) => {
                if (e.KeyCode == Keys.Return)
                {
                    this.Label.Focus();
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    escape = true;
                    this.Label.Focus();
                }
            });
            optionsToolStripMenuItem.Click += new EventHandler((object s, EventArgs e) => {
                TextFormatEditor popup = new TextFormatEditor();
                // The dialog edits a clone, so pressing Cancel leaves the view's encoder
                // untouched. The dialog is disposed whichever button closed it.
                popup.Encoder = (GenericViewEncoder)View.Encoder.Clone();
                DialogResult result = popup.ShowDialog();
                if (result == DialogResult.OK)
                {
                    View.Encoder = popup.Encoder;
                    FireDefinitionChanged();
                }
                popup.Dispose();
            });
            // Sets both the box's ReadOnly and the encoder's ReadOnly. The encoder's flag is the
            // one UpdateView reads back to restore this checkbox.
            editableToolStripMenuItem.CheckedChanged += new EventHandler((object s, EventArgs e) => {
                this.auxilliaryControl.ReadOnly = !editableToolStripMenuItem.Checked;
                this.View.Encoder.ReadOnly = !editableToolStripMenuItem.Checked;
                FireDefinitionChanged();
            });
            editWidthTextBox.KeyUp += new KeyEventHandler(HideOnEnter);
            // Selecting everything on click makes the next typed value replace the old one instead
            // of adding to it.
            editWidthTextBox.Click += new EventHandler((object s, EventArgs e) => {
                editWidthTextBox.SelectAll();
            });
            editWidthTextBox.TextChanged += new EventHandler((object s, EventArgs e) => {
                if (Updating)
                    return;
                int width;
                // TextChanged fires on every keystroke. Values below 140 are ignored, so while
                // "180" is being typed the partial "1" and "18" leave the size unchanged and "180"
                // applies.
                if(int.TryParse(editWidthTextBox.Text, out width))
                {
                    // validate minimums for text box / view control widths
                    if(width >= 140)
                    {
                        // The unscaled number is stored; only the control's actual size goes
                        // through ScaleX.
                        Size = new Size(this.ScaleX(width), Size.Height);
                        if (View.AdditionalData == null)
                            View.AdditionalData = new Dictionary<String, String>(1);
                        View.AdditionalData[WIDTH_SETTING] = width.ToString();
                        FireDefinitionChanged();
                    }
                }

            });
            editTextBoxWidthTextBox.KeyUp += new KeyEventHandler(HideOnEnter);
            editTextBoxWidthTextBox.Click += new EventHandler((object s, EventArgs e) => {
                editTextBoxWidthTextBox.SelectAll();
            });
            // The same per-keystroke handling as the control width, with a minimum of 20.
            editTextBoxWidthTextBox.TextChanged += new EventHandler((object s, EventArgs e) => {
                if (Updating)
                    return;
                int boxWidth;
                if (int.TryParse(editTextBoxWidthTextBox.Text, out boxWidth))
                {
                    // validate minimums for text box / view control widths
                    if (boxWidth >= 20)
                    {
                        // The box is anchored to the right, so it moves left by as much as it
                        // grows. Example: width 90 at X 123 and a new width where ScaleX gives 120
                        // make sizeDiff -30, so X becomes 93 and the right edge stays at 213.
                        int sizeDiff = auxilliaryControl.Width - this.ScaleX(boxWidth);
                        auxilliaryControl.Location = new Point(auxilliaryControl.Location.X + sizeDiff, auxilliaryControl.Location.Y);
                        auxilliaryControl.Size = new Size(this.ScaleX(boxWidth), this.ScaleY(20));
                        if (View.AdditionalData == null)
                            View.AdditionalData = new Dictionary<String, String>(1);
                        View.AdditionalData[BOX_WIDTH_SETTING] = boxWidth.ToString();
                        FireDefinitionChanged();
                    }
                }

            });
        }

        /// <summary>
        /// Keys under which the two widths are kept in View.AdditionalData, as decimal strings.
        /// </summary>
        private const String WIDTH_SETTING = "TextBoxViewControl_Width";
        private const String BOX_WIDTH_SETTING = "TextBoxViewControl_BoxWidth";

        /// <summary>
        /// Update the data in the underlying editor/label control based
        /// on the provided state and new data
        /// </summary>
        /// <param name="state">The state of the data</param>
        /// <param name="data">New data for use in updating</param>
        public override void UpdateData(ViewState state, object data)
        {
            // editing
            if (state == ViewState.EDITING)
            {
                // Yellow marks editing; the colour is assigned only when it actually differs.
                if(this.auxilliaryControl.BackColor != Color.Yellow)
                {
                    this.auxilliaryControl.BackColor = Color.Yellow;
                    this.auxilliaryControl.Enabled = true;
                }
            }
            else // normal updates
            {
                // do nothing if focused (we may be in the middle of editing)
                if (auxilliaryControl.Focused)
                    return;

                // if our state is normal
                if (state == ViewState.NORMAL)
                {
                    if (this.auxilliaryControl.BackColor != Color.White)
                        this.auxilliaryControl.BackColor = Color.White;
                    // UI updates
                    this.auxilliaryControl.ForeColor = SystemColors.ControlText; // stand color
                    // In the normal state data must not be null, since its ToString result becomes
                    // the box text.
                    this.auxilliaryControl.Text = data.ToString();
                    // fit text
                    Single width;
                    // Starts 0.25 points above the original size and shrinks in 0.25-point steps,
                    // measuring after each step. The first measurement is therefore at the
                    // original size, and the font never ends up larger. Example: from 8.25 it
                    // tries 8.25, then 8.0, then 7.75 until the text width is at most the box
                    // width minus 4.
                    Font tempFont = new Font(originalFont.Name, originalFont.Size + 0.25f); // make bigger than original first, so we iterate shrinking
                    do
                    {
                        Font larger = tempFont;
                        tempFont = new Font(tempFont.Name, tempFont.Size - 0.25f);
                        // Disposes the font just replaced by the smaller one. On the first pass
                        // that is the temporary font from the line above, never originalFont.
                        larger.Dispose();
                        width = graphics.MeasureString(this.auxilliaryControl.Text, tempFont).Width;
                    }
                    while (width > this.auxilliaryControl.Width - 4); // width - 4 for trailing margin
                    // The font fitted by the last update is this control's own and goes once replaced;
                    // the original or inherited font stays.
                    Font fitted = this.auxilliaryControl.Font;
                    this.auxilliaryControl.Font = tempFont;
                    if (fitted != originalFont && fitted != Font)
                        fitted.Dispose();
                    this.auxilliaryControl.Enabled = true;
                }
                else if(state == ViewState.STALE_DATA)
                {
                    if (this.auxilliaryControl.BackColor != Color.White)
                        this.auxilliaryControl.BackColor = Color.White;
                    // Stale data keeps its last text but is greyed and disabled until a later
                    // normal update restores it.
                    this.auxilliaryControl.ForeColor = SystemColors.GrayText;
                    this.auxilliaryControl.Enabled = false;
                }
                else if(state == ViewState.WRITE_QUEUED)
                {
                    // A queued write shows yellow with grey text and stays enabled.
                    if (this.auxilliaryControl.BackColor != Color.Yellow)
                        this.auxilliaryControl.BackColor = Color.Yellow;
                    this.auxilliaryControl.ForeColor = SystemColors.GrayText;
                    this.auxilliaryControl.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Update the editor control based on the current view
        /// </summary>
        public override void UpdateView()
        {
            base.UpdateView();
            // Guards the SelectedIndexChanged and width TextChanged handlers against the changes
            // made below. The Editable item's CheckedChanged handler has no such guard, so it
            // still runs if the changes below alter Checked.
            Updating = true;

            // view-update specific stuff
            viewTypeToolStripMenuItem.DropDownItems.Clear();
            // Offers only encoders that produce strings, plus the dynamic encoder. The dynamic
            // encoder is skipped unless the view is an ExpressionView.
            foreach (Type v in GenericViewEncoder.AvailableTypes)
            {
                // show these encodings in a textbox
                if (v.IsSubclassOf(typeof(ModbusCommander.ViewEncoder<String>)) || v == typeof(ViewEncoders.DynamicViewEncoder))
                {
                    // hide the dynamic view unless this is an expression view
                    if (View is ExpressionView == false && v == typeof(ViewEncoders.DynamicViewEncoder))
                        continue;
                    ToolStripMenuItem item = new ToolStripMenuItem(GenericViewEncoder.FriendlyName(v));
                    item.CheckOnClick = true;
                    // Pre-checks the item whose type matches the view's current encoder.
                    item.Checked = View.Encoder.GetType() == v;
                    item.CheckedChanged += new EventHandler((object s, EventArgs e) => Check(viewTypeToolStripMenuItem, item));
                    // The constructor's SelectedIndexChanged handler reads this Type back to
                    // create the chosen encoder.
                    item.Tag = v;
                    viewTypeToolStripMenuItem.DropDownItems.Add(item);
                }
            }

            // hide/show expression views which are the only readonly items
            if (View is ExpressionView)
            {
                // Expression views cannot be edited, so the checkbox is forced off and disabled.
                editableToolStripMenuItem.Checked = false;
                editableToolStripMenuItem.Enabled = false;
            }
            else
            {
                editableToolStripMenuItem.Enabled = true;
                // For every other view the checkbox follows the encoder's own ReadOnly flag.
                editableToolStripMenuItem.Checked = !View.Encoder.ReadOnly;
            }

            if (View.AdditionalData != null && View.AdditionalData.ContainsKey(WIDTH_SETTING))
            {
                editWidthTextBox.Text = View.AdditionalData[WIDTH_SETTING];
                int width;
                // Both sides of the minimum check are scaled here, and the saved value is applied
                // only when it parses as an integer.
                if (int.TryParse(editWidthTextBox.Text, out width))
                {
                    // validate minimums for text box / view control widths
                    if (DpiExtension.ScaleX(this, width) >= DpiExtension.ScaleX(this, 140))
                        this.Size = new Size(DpiExtension.ScaleX(this, width), Size.Height);
                }
            }
            else
            {
                // With nothing saved, the box shows the control's current width so there is a
                // value to start editing from.
                editWidthTextBox.Text = this.Size.Width.ToString();
            }

            if (View.AdditionalData != null && View.AdditionalData.ContainsKey(BOX_WIDTH_SETTING))
            {
                editTextBoxWidthTextBox.Text = View.AdditionalData[BOX_WIDTH_SETTING];
                int boxWidth;
                if(int.TryParse(editTextBoxWidthTextBox.Text, out boxWidth))
                {
                    // validate minimums for text box / view control widths
                    if(DpiExtension.ScaleX(this, boxWidth) >= DpiExtension.ScaleX(this, 20))
                    {
                        // Applies the same shift that keeps the right edge in place as the
                        // box-width handler in the constructor.
                        int sizeDiff = auxilliaryControl.Width - DpiExtension.ScaleX(this, boxWidth);
                        auxilliaryControl.Location = new Point(auxilliaryControl.Location.X + sizeDiff, auxilliaryControl.Location.Y);
                        auxilliaryControl.Size = new Size(DpiExtension.ScaleX(this, boxWidth), DpiExtension.ScaleY(this, 20));
                    }
                }
            }
            else
            {
                // With nothing saved, the box shows the TextBox's current width.
                editTextBoxWidthTextBox.Text = auxilliaryControl.Width.ToString();
            }

            // Cleared only after the whole rebuild, so no handler reacts to a half-built menu.
            Updating = false;
        }

        private System.Windows.Forms.TextBox auxilliaryControl;
        private System.Windows.Forms.ToolStripMenuItem test3ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem test3ToolStripMenuItem1;
        private System.Windows.Forms.ContextMenuStrip menuItems;
        private System.Windows.Forms.ToolStripMenuItem viewTypeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem editableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem widthToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox editWidthTextBox;
        private System.Windows.Forms.ToolStripMenuItem textBoxWidthToolStripMenuItem;
        private System.Windows.Forms.ToolStripTextBox editTextBoxWidthTextBox;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the context menu, which was created with it in
            // InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.auxilliaryControl = new System.Windows.Forms.TextBox();
            this.test3ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.test3ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItems = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.viewTypeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.widthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editWidthTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.textBoxWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editTextBoxWidthTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.menuItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // auxilliaryControl
            // 
            this.auxilliaryControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.auxilliaryControl.Location = new System.Drawing.Point(123, 3);
            this.auxilliaryControl.Name = "auxilliaryControl";
            this.auxilliaryControl.Size = new System.Drawing.Size(90, 20);
            this.auxilliaryControl.TabIndex = 3;
            this.auxilliaryControl.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // test3ToolStripMenuItem
            // 
            this.test3ToolStripMenuItem.Name = "test3ToolStripMenuItem";
            this.test3ToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.test3ToolStripMenuItem.Text = "Test3";
            // 
            // test3ToolStripMenuItem1
            // 
            this.test3ToolStripMenuItem1.Name = "test3ToolStripMenuItem1";
            this.test3ToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.test3ToolStripMenuItem1.Text = "Test3";
            // 
            // menuItems
            // 
            this.menuItems.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.viewTypeToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.editableToolStripMenuItem,
            this.widthToolStripMenuItem,
            this.textBoxWidthToolStripMenuItem});
            this.menuItems.Name = "menuItems";
            this.menuItems.Size = new System.Drawing.Size(158, 142);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(154, 6);
            // 
            // viewTypeToolStripMenuItem
            // 
            this.viewTypeToolStripMenuItem.Name = "viewTypeToolStripMenuItem";
            this.viewTypeToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.viewTypeToolStripMenuItem.Text = "Format";
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.optionsToolStripMenuItem.Text = "Format Options";
            // 
            // editableToolStripMenuItem
            // 
            this.editableToolStripMenuItem.Checked = true;
            this.editableToolStripMenuItem.CheckOnClick = true;
            this.editableToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.editableToolStripMenuItem.Name = "editableToolStripMenuItem";
            this.editableToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.editableToolStripMenuItem.Text = "Editable";
            // 
            // widthToolStripMenuItem
            // 
            this.widthToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editWidthTextBox});
            this.widthToolStripMenuItem.Name = "widthToolStripMenuItem";
            this.widthToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.widthToolStripMenuItem.Text = "Width";
            // 
            // editWidthTextBox
            // 
            this.editWidthTextBox.Name = "editWidthTextBox";
            this.editWidthTextBox.Size = new System.Drawing.Size(100, 23);
            // 
            // textBoxWidthToolStripMenuItem
            // 
            this.textBoxWidthToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editTextBoxWidthTextBox});
            this.textBoxWidthToolStripMenuItem.Name = "textBoxWidthToolStripMenuItem";
            this.textBoxWidthToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.textBoxWidthToolStripMenuItem.Text = "Box Width";
            // 
            // editTextBoxWidthTextBox
            // 
            this.editTextBoxWidthTextBox.Name = "editTextBoxWidthTextBox";
            this.editTextBoxWidthTextBox.Size = new System.Drawing.Size(100, 23);
            // 
            // TextBoxViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.auxilliaryControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TextBoxViewControl";
            this.Controls.SetChildIndex(this.auxilliaryControl, 0);
            this.menuItems.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
