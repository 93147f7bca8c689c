/*
 * Lets the user edit a register view's label, Modbus address, register count, function code and
 * editable flag. The View setter loads a RegisterView into the controls. Each read of View writes
 * the control values back into that same object and gives it a new RegisterBlockDefinition.
 * Address text is parsed and formatted through SettingsFile.Instance.ModbusAddressFormat. Every
 * edit of the address text re-runs ValidateFields, which enables or disables the Add button, and
 * Add and Cancel close the dialog with OK and Cancel results.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog for a register view's label, address, length, function and editable flag.
    /// </summary>
    public class AddCheckBoxRegisterViewBox : Form
    {
        /// <summary>
        /// Holds the instance given to the setter; the getter changes and returns this same object
        /// rather than building a new one.
        /// </summary>
        private RegisterView view;
        private Label labelLabel;
        private TextBox labelTextBox;
        private GroupBox modbusGroupBox;
        private ComboBox functionComboBox;
        private Label functionLabel;
        private CheckBox writableCheckBox;
        private ComboBox lengthComboBox;
        private Label lengthLabel;
        private Label addressLabel;
        private TextBox addressTextBox;
        private Button cancelButton;
        private Button addButton;
        private System.Diagnostics.EventLog eventLog1;
        public RegisterView View
        {
            // Each read copies the fields into the view. The setter must have run first. The read
            // throws if the address does not parse.
            get 
            {
                view.Label = labelTextBox.Text;
                // With no encoder the Editable check box has nowhere to be stored, so its state is
                // dropped on read.
                if (view.Encoder != null)
                    view.Encoder.ReadOnly = !writableCheckBox.Checked;
                // The combo boxes are zero-based: length index 0 means 1 register, and function
                // index 3 means code 4 (Input Register).
                view.Register = new RegisterBlockDefinition(SettingsFile.Instance.ModbusAddressFormat.Parse(addressTextBox.Text), (ushort)(lengthComboBox.SelectedIndex + 1), (byte)(functionComboBox.SelectedIndex + 1));
                return view; 
            }

            set
            {
                view = value;
                labelTextBox.Text = view.Label;
                // Formatting takes the function code as well as the address, so the shown text can
                // differ for the same address under another function.
                addressTextBox.Text = SettingsFile.Instance.ModbusAddressFormat.Format(view.Register.Address, view.Register.FunctionCode);
                // Length must be 1 to 10 and function code 1 to 4, or the item lookup throws.
                lengthComboBox.SelectedItem = lengthComboBox.Items[view.Register.Length - 1];
                // Example: FunctionCode 3 selects index 2, "Holding Register (3)", and a read maps
                // index 2 back to 3.
                functionComboBox.SelectedItem = functionComboBox.Items[view.Register.FunctionCode - 1];

                // A view without an encoder defaults to editable.
                if (view.Encoder != null)
                    writableCheckBox.Checked = !view.Encoder.ReadOnly;
                else
                    writableCheckBox.Checked = true;
            }
        }
        /// <summary>
        /// Shows an icon beside addressTextBox while its text fails to parse, with the message set
        /// in ValidateFields.
        /// </summary>
        private ErrorProvider error = new ErrorProvider();
        private System.ComponentModel.IContainer components = null;

        public AddCheckBoxRegisterViewBox()
        {
            // Creates the controls, so it must run before any handler is attached or any field is
            // used.
            InitializeComponent();
            // Setting View fills addressTextBox and so runs this check. Only the address is
            // validated.
            addressTextBox.TextChanged += (s, e) => addButton.Enabled = ValidateFields();
        }

        public AddCheckBoxRegisterViewBox(RegisterView view) : this()
        {
            // Runs after the constructor chained through this() has attached the TextChanged
            // handler. The Add button's first enabled state therefore reflects the loaded address.
            this.View = view;
        }

        /// <summary>
        /// Parse throws on invalid text. Passing null to SetError clears the error icon.
        /// </summary>
        private bool ValidateFields()
        {
            try
            {
                SettingsFile.Instance.ModbusAddressFormat.Parse(addressTextBox.Text);
                error.SetError(addressTextBox, null);
                return true;
            } 
            catch (Exception)
            {
                error.SetError(addressTextBox, "Not a valid modbus address. Examples: 16, 0x10");
                // Returning false disables Add, so pressing Enter through AcceptButton cannot
                // close the dialog with OK.
                return false;
            }
        }

        #region Component initialization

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
            this.labelLabel = new System.Windows.Forms.Label();
            this.labelTextBox = new System.Windows.Forms.TextBox();
            this.modbusGroupBox = new System.Windows.Forms.GroupBox();
            this.functionComboBox = new System.Windows.Forms.ComboBox();
            this.functionLabel = new System.Windows.Forms.Label();
            this.writableCheckBox = new System.Windows.Forms.CheckBox();
            this.lengthComboBox = new System.Windows.Forms.ComboBox();
            this.lengthLabel = new System.Windows.Forms.Label();
            this.addressLabel = new System.Windows.Forms.Label();
            this.addressTextBox = new System.Windows.Forms.TextBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.eventLog1 = new System.Diagnostics.EventLog();
            this.modbusGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelLabel
            // 
            this.labelLabel.AutoSize = true;
            this.labelLabel.Location = new System.Drawing.Point(11, 9);
            this.labelLabel.Name = "labelLabel";
            this.labelLabel.Size = new System.Drawing.Size(33, 13);
            this.labelLabel.TabIndex = 0;
            this.labelLabel.Text = "Label";
            // 
            // labelTextBox
            // 
            this.labelTextBox.Location = new System.Drawing.Point(66, 6);
            this.labelTextBox.Name = "labelTextBox";
            this.labelTextBox.Size = new System.Drawing.Size(199, 20);
            this.labelTextBox.TabIndex = 1;
            // 
            // modbusGroupBox
            // 
            this.modbusGroupBox.Controls.Add(this.functionComboBox);
            this.modbusGroupBox.Controls.Add(this.functionLabel);
            this.modbusGroupBox.Controls.Add(this.writableCheckBox);
            this.modbusGroupBox.Controls.Add(this.lengthComboBox);
            this.modbusGroupBox.Controls.Add(this.lengthLabel);
            this.modbusGroupBox.Controls.Add(this.addressLabel);
            this.modbusGroupBox.Controls.Add(this.addressTextBox);
            this.modbusGroupBox.Location = new System.Drawing.Point(11, 32);
            this.modbusGroupBox.Name = "modbusGroupBox";
            this.modbusGroupBox.Size = new System.Drawing.Size(254, 75);
            this.modbusGroupBox.TabIndex = 5;
            this.modbusGroupBox.TabStop = false;
            this.modbusGroupBox.Text = "Modbus";
            // 
            // functionComboBox
            // 
            this.functionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.functionComboBox.FormattingEnabled = true;
            this.functionComboBox.Items.AddRange(new object[] {
            "Coil (1)",
            "Discrete Input (2)",
            "Holding Register (3)",
            "Input Register (4)"});
            this.functionComboBox.Location = new System.Drawing.Point(53, 45);
            this.functionComboBox.Name = "functionComboBox";
            this.functionComboBox.Size = new System.Drawing.Size(128, 21);
            this.functionComboBox.TabIndex = 6;
            // 
            // functionLabel
            // 
            this.functionLabel.AutoSize = true;
            this.functionLabel.Location = new System.Drawing.Point(6, 48);
            this.functionLabel.Name = "functionLabel";
            this.functionLabel.Size = new System.Drawing.Size(48, 13);
            this.functionLabel.TabIndex = 5;
            this.functionLabel.Text = "Function";
            // 
            // writableCheckBox
            // 
            this.writableCheckBox.AutoSize = true;
            this.writableCheckBox.Location = new System.Drawing.Point(188, 47);
            this.writableCheckBox.Name = "writableCheckBox";
            this.writableCheckBox.Size = new System.Drawing.Size(64, 17);
            this.writableCheckBox.TabIndex = 4;
            this.writableCheckBox.Text = "Editable";
            this.writableCheckBox.UseVisualStyleBackColor = true;
            // 
            // lengthComboBox
            // 
            this.lengthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lengthComboBox.FormattingEnabled = true;
            this.lengthComboBox.Items.AddRange(new object[] {
            "1 register",
            "2 registers",
            "3 registers",
            "4 registers",
            "5 registers",
            "6 registers",
            "7 registers",
            "8 registers",
            "9 registers",
            "10 registers"});
            this.lengthComboBox.Location = new System.Drawing.Point(176, 20);
            this.lengthComboBox.Name = "lengthComboBox";
            this.lengthComboBox.Size = new System.Drawing.Size(72, 21);
            this.lengthComboBox.TabIndex = 3;
            // 
            // lengthLabel
            // 
            this.lengthLabel.AutoSize = true;
            this.lengthLabel.Location = new System.Drawing.Point(132, 23);
            this.lengthLabel.Name = "lengthLabel";
            this.lengthLabel.Size = new System.Drawing.Size(40, 13);
            this.lengthLabel.TabIndex = 2;
            this.lengthLabel.Text = "Length";
            // 
            // addressLabel
            // 
            this.addressLabel.AutoSize = true;
            this.addressLabel.Location = new System.Drawing.Point(6, 23);
            this.addressLabel.Name = "addressLabel";
            this.addressLabel.Size = new System.Drawing.Size(45, 13);
            this.addressLabel.TabIndex = 1;
            this.addressLabel.Text = "Address";
            // 
            // addressTextBox
            // 
            this.addressTextBox.Location = new System.Drawing.Point(53, 20);
            this.addressTextBox.Name = "addressTextBox";
            this.addressTextBox.Size = new System.Drawing.Size(60, 20);
            this.addressTextBox.TabIndex = 0;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(194, 114);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(70, 24);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // addButton
            // 
            this.addButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.addButton.Location = new System.Drawing.Point(118, 114);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(70, 24);
            this.addButton.TabIndex = 7;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = true;
            // 
            // eventLog1
            // 
            this.eventLog1.SynchronizingObject = this;
            // 
            // AddCheckBoxRegisterViewBox
            // 
            this.AcceptButton = this.addButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(276, 148);
            this.ControlBox = false;
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.modbusGroupBox);
            this.Controls.Add(this.labelTextBox);
            this.Controls.Add(this.labelLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AddCheckBoxRegisterViewBox";
            this.Text = "Add Register View";
            this.modbusGroupBox.ResumeLayout(false);
            this.modbusGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion
    }
}
