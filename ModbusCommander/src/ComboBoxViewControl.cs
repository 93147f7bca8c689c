using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ModbusCommander.ViewEncoders;

namespace ModbusCommander
{
    /// <summary>
    /// Register view shown as an owner-drawn drop-down list. Its items come from the view's
    /// enumeration encoder, and the chosen text is encoded back to the register.
    /// </summary>
    public class ComboBoxViewControl : RegisterViewControl
    {
        const string WIDTH_SETTING = "CheckBoxViewControl_Width";

        private ContextMenuStrip menuItems;
        private ToolStripMenuItem widthToolStripMenuItem;
        private ToolStripTextBox editWidthTextBox;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set while UpdateData writes a polled value into the list, so the SelectedIndexChanged
        /// handler does not encode it back as a user edit.
        /// </summary>
        private bool changing = false;
        private ComboBox auxilliaryControl;

        public ComboBoxViewControl()
        {
            InitializeComponent();
            AddMenuItems(menuItems);

            // A change of the chosen item made outside UpdateData marks the view as being edited
            // and is encoded; a polled one is not.
            auxilliaryControl.SelectedIndexChanged += (s, e) => {
                if (!changing)
                {
                    State = ViewState.EDITING;
                    EncodeRegisterChange(auxilliaryControl.Text);
                }
            };
            auxilliaryControl.DrawItem += auxilliaryControl_DrawItem;
            auxilliaryControl.GotFocus += FocusForm;
            editWidthTextBox.KeyUp += HideOnEnter;
            editWidthTextBox.Click += (s, e) => { editWidthTextBox.SelectAll(); };
            editWidthTextBox.TextChanged += (s, e) => {
                // UpdateView sets Updating while it writes the stored width into the box.
                // Returning here keeps that write from being stored again and raising a definition
                // change.
                if (Updating)
                    return;

                int newWidth;
                if (int.TryParse(editWidthTextBox.Text, out newWidth))
                {
                    // Widths below 140 and non-numeric text are ignored. This way, typing "1" on
                    // the way to "180" does not shrink the control.
                    if (newWidth >= 140)
                    {
                        Size = new Size(this.ScaleX(newWidth), Size.Height);

                        // Views that never stored extra settings have no dictionary yet. Capacity
                        // 1 holds the single width entry.
                        if (View.AdditionalData == null)
                            View.AdditionalData = new Dictionary<string, string>(1);
                        
                        View.AdditionalData[WIDTH_SETTING] = newWidth.ToString();
                        // Raised only after the new width is in AdditionalData.
                        FireDefinitionChanged();
                    }
                }
            };
        }

        /// <summary>
        /// Reapplies the stored width and reloads the list items from the encoder. Both writes
        /// happen under Updating so the handlers do not treat them as user edits.
        /// </summary>
        public override void UpdateView() {
            base.UpdateView();

            Updating = true;
            try {
                if (View.AdditionalData != null && View.AdditionalData.ContainsKey(WIDTH_SETTING))
                {
                    editWidthTextBox.Text = View.AdditionalData[WIDTH_SETTING];
                    int newWidth;
                    if (int.TryParse(editWidthTextBox.Text, out newWidth))
                    {
                        // The stored value passes through ScaleX before it is compared with the
                        // 140 minimum and applied.
                        if (this.ScaleX(newWidth) >= this.ScaleX(140))
                            this.Size = new Size(this.ScaleX(newWidth), this.Size.Height);
                    }
                }
                else
                {
                    // With no stored width, the box shows the current width.
                    editWidthTextBox.Text = this.Size.Width.ToString();
                }

                // Get the values of the ComboBoxViewEncoder
                ICollection<string> comboValues = (View.Encoder as EnumerationViewEncoder).TextCodes.Values;

                // Must detect that the current combobox values aren't the same as the new
                // ones. Otherwise the control will keep flashing:

                // If different size -> refresh needed
                int index = 0;
                bool refreshNeeded = (comboValues.Count != auxilliaryControl.Items.Count);
                if (!refreshNeeded)
                {
                    // If contents are different -> refresh needed
                    foreach (string item in comboValues)
                    {
                        if (item != auxilliaryControl.Items[index++].ToString())
                        {
                            refreshNeeded = true;
                            break;
                        }
                    }
                }

                if (refreshNeeded) // Must refresh -> clear items and re-add them
                {
                    auxilliaryControl.Items.Clear();
                    // Items are added in TextCodes.Values order, which the element-by-element
                    // comparison above relies on.
                    auxilliaryControl.Items.AddRange((View.Encoder as EnumerationViewEncoder).TextCodes.Values.ToArray());
                }
            } finally {
                // Cleared in finally so an exception above cannot leave the width handler switched
                // off.
                Updating = false;
            }
        }

        /// <summary>
        /// While a write is queued and has not failed, polled values are dropped so they do not
        /// overwrite the pending edit. A failed write lets polling show the device value again.
        /// </summary>
        public override void UpdateData(ViewState state, object data) {
            // Ignore data update if input register and we have a queued write
            if (QueuedWrite != null && QueuedWrite.State != RegisterWrite.WriteState.Failed) {
                // Do nothing
            // Otherwise, process the update
            } else {
                if (state == ViewState.NORMAL) {
                    changing = true;
                    auxilliaryControl.Text = data.ToString();
                    changing = false;
                    auxilliaryControl.Enabled = true;
                } else if (state == ViewState.STALE_DATA) {
                    // Stale data only disables the list. The last shown text stays.
                    auxilliaryControl.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Items are drawn at the bottom-right of their bounds (Far on both axes). Index -1 draws
        /// only the background.
        /// </summary>
        private void auxilliaryControl_DrawItem(object sender, DrawItemEventArgs e) {
            ComboBox cbx = sender as ComboBox;
            if (cbx != null) {
                // Always draw the background
                e.DrawBackground();

                // Drawing one of the items?
                if (e.Index >= 0) {
                    // Set the string alignment.  Choices are Center, Near and Far
                    StringFormat sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Far;
                    sf.Alignment = StringAlignment.Far;

                    // Set the Brush to ComboBox ForeColor to maintain any ComboBox color settings
                    // Assumes Brush is solid
                    SolidBrush foreBrush = new SolidBrush(cbx.ForeColor);
                    Brush brush = foreBrush;

                    // If drawing highlighted selection, change brush
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                        brush = SystemBrushes.HighlightText;

                    // Draw the string
                    e.Graphics.DrawString(cbx.Items[e.Index].ToString(), cbx.Font, brush, e.Bounds, sf);
                    foreBrush.Dispose();
                    sf.Dispose();
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuItems = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.widthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editWidthTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.auxilliaryControl = new System.Windows.Forms.ComboBox();
            this.menuItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuItems
            // 
            this.menuItems.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.widthToolStripMenuItem});
            this.menuItems.Name = "menuItems";
            this.menuItems.Size = new System.Drawing.Size(107, 26);
            // 
            // widthToolStripMenuItem
            // 
            this.widthToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editWidthTextBox});
            this.widthToolStripMenuItem.Name = "widthToolStripMenuItem";
            this.widthToolStripMenuItem.Size = new System.Drawing.Size(106, 22);
            this.widthToolStripMenuItem.Text = "Width";
            // 
            // editWidthTextBox
            // 
            this.editWidthTextBox.Name = "editWidthTextBox";
            this.editWidthTextBox.Size = new System.Drawing.Size(100, 23);
            // 
            // auxilliaryControl
            // 
            this.auxilliaryControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.auxilliaryControl.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.auxilliaryControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.auxilliaryControl.FormattingEnabled = true;
            this.auxilliaryControl.Location = new System.Drawing.Point(123, 3);
            this.auxilliaryControl.Name = "auxilliaryControl";
            this.auxilliaryControl.Size = new System.Drawing.Size(90, 21);
            this.auxilliaryControl.TabIndex = 5;
            // 
            // ComboBoxViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.auxilliaryControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ComboBoxViewControl";
            this.Controls.SetChildIndex(this.auxilliaryControl, 0);
            this.menuItems.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
