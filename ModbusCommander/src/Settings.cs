/*
 * Dialog that lays out labelled controls in a two-column table, fills them from
 * SettingsFile.Instance, and on OK checks the IP address and baud rate before changing anything.
 * The display options are written directly into the shared settings instance. The communication
 * options travel in a SettingsChangedEventArgs to the SettingsChanged handlers. The OK button's
 * own DialogResult is cleared, so the dialog closes only when Apply sets OK after the handlers
 * have run.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog for the communication and display settings. OK applies the display settings to
    /// SettingsFile.Instance and raises SettingsChanged with the communication settings.
    /// </summary>
    public class Settings : IconForm
    {
        /// <summary>
        /// Raised only from Apply, after validation passes and before the dialog closes.
        /// </summary>
        public event SettingsChangedEventHandler SettingsChanged;

        /// <summary>
        /// List makes drop-down-list boxes, which accept only listed items; the constructor later
        /// lets the port and baud rate boxes take typed text.
        /// </summary>
        private ComboBox modeComboBox = List(Enum.GetValues(typeof(SettingsFile.CommunicationMode)));
        /// <summary>
        /// The port names are read once, when the dialog is created.
        /// </summary>
        private ComboBox portComboBox = List(SerialPort.GetPortNames());
        private ComboBox protocolComboBox = List(Enum.GetValues(typeof(SettingsFile.ModbusSerialProtocol)));
        /// <summary>
        /// Only common rates are listed; Apply parses any other positive rate that is typed in.
        /// </summary>
        private ComboBox baudRateComboBox = List(new object[] { 9600, 19200, 38400, 57600, 115200 });
        private ComboBox parityComboBox = List(Enum.GetValues(typeof(Parity)));
        /// <summary>
        /// StopBits.None is not offered.
        /// </summary>
        private ComboBox stopBitsComboBox = List(new object[] { StopBits.One, StopBits.OnePointFive, StopBits.Two });
        private TextBox ipAddressTextBox = new TextBox();
        private NumericUpDown tcpPortUpDown = new NumericUpDown();
        private NumericUpDown slaveAddressUpDown = new NumericUpDown();
        private ComboBox addressFormatComboBox = List(Enum.GetValues(typeof(ModbusAddressFormat.FormatType)));
        private CheckBox startFromOneCheckBox = new CheckBox();
        private CheckBox digitGroupingCheckBox = new CheckBox();
        private CheckBox engineeringUnitsCheckBox = new CheckBox();
        private CheckBox reverseWordOrderCheckBox = new CheckBox();
        private ErrorProvider error = new ErrorProvider();

        public Settings()
        {
            // RowCount starts at zero, and each Row call adds one row.
            TableLayoutPanel table = new TableLayoutPanel();
            table.ColumnCount = 2;
            table.AutoScroll = true;
            Row(table, "Communication", modeComboBox);
            Row(table, "Serial port", portComboBox);
            Row(table, "Serial protocol", protocolComboBox);
            Row(table, "Baud rate", baudRateComboBox);
            Row(table, "Parity", parityComboBox);
            Row(table, "Stop bits", stopBitsComboBox);
            Row(table, "IP address", ipAddressTextBox);
            Row(table, "TCP port", tcpPortUpDown);
            Row(table, "Slave address", slaveAddressUpDown);
            Row(table, "Address format", addressFormatComboBox);
            // Row returns the control, so the check box's caption can be set here while its label
            // cell stays empty.
            Row(table, "", startFromOneCheckBox).Text = "Addresses start from one";
            Row(table, "", digitGroupingCheckBox).Text = "Digit grouping";
            Row(table, "", engineeringUnitsCheckBox).Text = "Engineering units";
            Row(table, "", reverseWordOrderCheckBox).Text = "Reverse word order";
            // Editable text, so Apply reads these values from Text instead of SelectedItem.
            portComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            baudRateComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            // The maximums are set before the values below are assigned, because NumericUpDown's
            // default maximum of 100 would make a port such as 502 throw. The 255 limit also keeps
            // Apply's cast to byte in range.
            tcpPortUpDown.Maximum = 65535;
            slaveAddressUpDown.Maximum = 255;
            // The OK button does not close the dialog by itself; it runs Apply, which closes the
            // dialog only on valid input.
            Button okButton = LayOutDialog(table, new Size(344, 420));
            okButton.DialogResult = DialogResult.None;
            okButton.Click += (s, e) => Apply();
            AcceptButton = okButton;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Settings";

            SettingsFile settings = SettingsFile.Instance;
            modeComboBox.SelectedItem = settings.Mode;
            portComboBox.Text = settings.Serial.Port;
            protocolComboBox.SelectedItem = settings.Serial.Protocol;
            baudRateComboBox.Text = settings.Serial.BaudRate.ToString();
            parityComboBox.SelectedItem = settings.Serial.Parity;
            stopBitsComboBox.SelectedItem = settings.Serial.StopBits;
            // The stored address bytes are shown as text, and Apply turns them back with
            // GetAddressBytes.
            ipAddressTextBox.Text = new System.Net.IPAddress(settings.IPAddress).ToString();
            tcpPortUpDown.Value = settings.Port;
            slaveAddressUpDown.Value = settings.ModbusAddress;
            addressFormatComboBox.SelectedItem = settings.ModbusAddressFormat.Type;
            startFromOneCheckBox.Checked = settings.ModbusAddressFormat.StartFromOne;
            digitGroupingCheckBox.Checked = settings.DigitGrouping;
            engineeringUnitsCheckBox.Checked = settings.EngineeringUnits;
            reverseWordOrderCheckBox.Checked = settings.ReverseWordOrder;
        }

        /// <summary>
        /// A value that does not parse keeps the dialog open with the error shown beside it.
        /// </summary>
        private void Apply()
        {
            System.Net.IPAddress ipAddress;
            int baudRate;
            // Old error marks are cleared first, and both fields are checked before returning, so
            // the user sees both errors at once.
            error.Clear();
            if (!System.Net.IPAddress.TryParse(ipAddressTextBox.Text, out ipAddress))
                error.SetError(ipAddressTextBox, "Not an IP address, such as 127.0.0.1");
            if (!int.TryParse(baudRateComboBox.Text, out baudRate) || baudRate <= 0)
                error.SetError(baudRateComboBox, "Not a baud rate, such as 9600");
            // A failed TryParse leaves ipAddress null and baudRate 0. So "9600x" and "-5" both
            // stop here, and nothing is applied.
            if (ipAddress == null || baudRate <= 0)
                return;

            SettingsFile settings = SettingsFile.Instance;
            // The display settings change on the shared instance before the event, so a handler
            // that saves that instance includes them.
            settings.ModbusAddressFormat = new ModbusAddressFormat((ModbusAddressFormat.FormatType)addressFormatComboBox.SelectedItem, startFromOneCheckBox.Checked);
            settings.DigitGrouping = digitGroupingCheckBox.Checked;
            settings.EngineeringUnits = engineeringUnitsCheckBox.Checked;
            settings.ReverseWordOrder = reverseWordOrderCheckBox.Checked;

            // The args start from the current settings, and their communication fields are then
            // replaced with the dialog's values.
            SettingsChangedEventArgs args = new SettingsChangedEventArgs(settings);
            args.Mode = (SettingsFile.CommunicationMode)modeComboBox.SelectedItem;
            args.Serial = new SettingsFile.SerialSettings()
            {
                Port = portComboBox.Text,
                Protocol = (SettingsFile.ModbusSerialProtocol)protocolComboBox.SelectedItem,
                BaudRate = baudRate,
                Parity = (Parity)parityComboBox.SelectedItem,
                StopBits = (StopBits)stopBitsComboBox.SelectedItem
            };
            // Four bytes for an IPv4 address, sixteen for IPv6.
            args.IPAddress = ipAddress.GetAddressBytes();
            args.Port = (int)tcpPortUpDown.Value;
            // The slave address maximum of 255 keeps this cast lossless.
            args.ModbusAddress = (byte)slaveAddressUpDown.Value;
            if (SettingsChanged != null)
                SettingsChanged(this, args);
            // The dialog closes only after every SettingsChanged handler has returned.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Items are added as objects, so SelectedItem casts back to the enum or value type that
        /// was listed.
        /// </summary>
        private static ComboBox List(System.Collections.IEnumerable items)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (object item in items)
                comboBox.Items.Add(item);
            return comboBox;
        }

        /// <summary>
        /// The current RowCount is the index of the new row, with the label in column 0 and the
        /// control in column 1; the count then grows by one.
        /// </summary>
        private static Control Row(TableLayoutPanel table, string label, Control control)
        {
            Label text = new Label();
            text.Text = label;
            text.AutoSize = true;
            text.Anchor = AnchorStyles.Left;
            control.Width = 180;
            table.Controls.Add(text, 0, table.RowCount);
            table.Controls.Add(control, 1, table.RowCount);
            table.RowCount++;
            return control;
        }
    }
}
