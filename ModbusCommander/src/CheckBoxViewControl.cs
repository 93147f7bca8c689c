/*
 * Shows a boolean register value as a checkbox and lets the user resize the control through a
 * "Width" box in its context menu. A user toggle marks the view as editing and encodes the new
 * state, while polled values arrive through UpdateData. A typed width of at least 140 resizes the
 * control and is saved in View.AdditionalData. UpdateView reads that width back, and the Updating
 * and changing flags keep values set by code from being taken as user edits.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ModbusCommander
{
    public class CheckBoxViewControl : RegisterViewControl
    {
        /// <summary>
        /// Key under which the unscaled width is kept as a string in View.AdditionalData.
        /// </summary>
        const string WIDTH_SETTING = "CheckBoxViewControl_Width";

        private CheckBox auxilliaryControl;
        private ContextMenuStrip menuItems;
        private ToolStripMenuItem widthToolStripMenuItem;
        private ToolStripTextBox editWidthTextBox;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set only while UpdateData writes a polled value into the checkbox, so the CheckedChanged
        /// handler does not encode it back.
        /// </summary>
        private bool changing = false;

        public CheckBoxViewControl()
        {
            InitializeComponent();

            AddMenuItems(menuItems);

            auxilliaryControl.CheckedChanged += (s, e) => {
                if (!changing)
                {
                    State = ViewState.EDITING;
                    EncodeRegisterChange(auxilliaryControl.Checked);
                }
            };
            auxilliaryControl.GotFocus += FocusForm;
            editWidthTextBox.KeyUp += HideOnEnter;
            editWidthTextBox.Click += (s, e) => { editWidthTextBox.SelectAll(); };
            editWidthTextBox.TextChanged += (s, e) => {
                // UpdateView sets Updating while it fills this box, so its own text is not saved
                // again or reported through FireDefinitionChanged.
                if (Updating)
                    return;

                int newWidth;
                if (int.TryParse(editWidthTextBox.Text, out newWidth))
                {
                    // Smaller values are ignored, so typing "1", "15", "150" only resizes on
                    // "150". The stored text stays unscaled, and ScaleX applies only to the
                    // on-screen size.
                    if (newWidth >= 140)
                    {
                        Size = new System.Drawing.Size(this.ScaleX(newWidth), Size.Height);

                        // The settings dictionary is created only when the first width is saved.
                        if (View.AdditionalData == null)
                            View.AdditionalData = new Dictionary<string, string>(1);

                        View.AdditionalData[WIDTH_SETTING] = newWidth.ToString();
                        FireDefinitionChanged();
                    }
                }
            };
        }

        public override void UpdateView() {
            base.UpdateView();

            Updating = true;
            try {
                if (View.AdditionalData != null && View.AdditionalData.ContainsKey(WIDTH_SETTING)) {
                    editWidthTextBox.Text = View.AdditionalData[WIDTH_SETTING];
                    int newWidth;
                    if (int.TryParse(editWidthTextBox.Text, out newWidth))
                    {
                        // Text that does not parse, or a width under the minimum, leaves the
                        // current size unchanged.
                        if (this.ScaleX(newWidth) >= this.ScaleX(140))
                            this.Size = new System.Drawing.Size(this.ScaleX(newWidth), this.Size.Height);
                    }
                }
                else
                {
                    // With no stored width, the box shows the current width, which is not saved
                    // because Updating is set.
                    editWidthTextBox.Text = this.Size.Width.ToString();
                }
            } finally {
                Updating = false;
            }
        }

        /// <summary>
        /// While a queued write exists and has not failed, polled values are dropped so the
        /// checkbox keeps the user's value. A failed write lets polling overwrite it again. In
        /// NORMAL state, data must be a boxed bool.
        /// </summary>
        public override void UpdateData(ViewState state, object data) {
            // Ignore data update if input register and we have a queued write
            if (QueuedWrite != null && QueuedWrite.State != RegisterWrite.WriteState.Failed) {
                // Do nothing
            // Otherwise, process the update
            } else {
                if (state == ViewState.NORMAL) {
                    changing = true;
                    auxilliaryControl.Checked = (bool)data;
                    changing = false;
                    auxilliaryControl.Enabled = true;
                } else if (state == ViewState.STALE_DATA) {
                    // Stale data greys the checkbox out until the next NORMAL update enables it
                    // again.
                    auxilliaryControl.Enabled = false;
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
            this.auxilliaryControl = new System.Windows.Forms.CheckBox();
            this.menuItems = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.widthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editWidthTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.menuItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // auxilliaryControl
            // 
            this.auxilliaryControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.auxilliaryControl.AutoSize = true;
            this.auxilliaryControl.Location = new System.Drawing.Point(198, 6);
            this.auxilliaryControl.Name = "auxilliaryControl";
            this.auxilliaryControl.Size = new System.Drawing.Size(15, 14);
            this.auxilliaryControl.TabIndex = 4;
            this.auxilliaryControl.UseVisualStyleBackColor = true;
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
            this.widthToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.widthToolStripMenuItem.Text = "Width";
            // 
            // editWidthTextBox
            // 
            this.editWidthTextBox.Name = "editWidthTextBox";
            this.editWidthTextBox.Size = new System.Drawing.Size(100, 23);
            // 
            // CheckBoxViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.auxilliaryControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "CheckBoxViewControl";
            this.Controls.SetChildIndex(this.auxilliaryControl, 0);
            this.menuItems.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
