/*
 * Base control for a view that shows either a register block or an expression, with a context menu
 * to change its address, length (1 to 10 sixteen-bit registers), function code or expression. Each
 * menu change rebuilds the RegisterView's RegisterBlockDefinition, refreshes the menu through
 * UpdateView and announces the change with FireDefinitionChanged. Incoming data and write results
 * arrive through the two UpdateData overrides, which track a single queued write and a ViewState.
 * These then pass the state and parsed value to the virtual UpdateData(ViewState, object), which
 * subclasses override to draw. EncodeRegisterChange turns an edited value into a RegisterWrite and
 * fires it.
 */
using System;
using System.Windows.Forms;

namespace ModbusCommander
{
    public partial class RegisterViewControl : ViewControl
    {
        /// <summary>
        /// NORMAL follows a parsed update, WRITE_QUEUED follows encoding a write, and STALE_DATA
        /// follows missing data, a read error or a successful write; EDITING is not set in this
        /// class.
        /// </summary>
        public enum ViewState { NORMAL, EDITING, WRITE_QUEUED, STALE_DATA };
        /// <summary>
        /// Setting State also redraws by calling the virtual UpdateData with no data.
        /// </summary>
        public ViewState State { get { return state; } set { state = value; UpdateData(state); } }
        protected RegisterWrite QueuedWrite { get { return queuedWrite; } set { queuedWrite = value; } }

        /// <summary>
        /// Only one write is tracked. While it is set and has not failed, incoming data updates are
        /// ignored.
        /// </summary>
        RegisterWrite queuedWrite = null;
        ViewState state = ViewState.NORMAL;

        public RegisterViewControl()
        {
            InitializeComponent();
            AddMenuItems(menuItems);
            // Item p-1 stands for p registers, so the length handler adds one to the index: the
            // third item, labelled 3 (48-bit), sets length 3.
            for (int p = 1; p <= 10; p++)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(p + " (" + (p * 16) + "-bit)");
                item.CheckOnClick = true;
                item.CheckedChanged += (s, e) => Check(registerLengthToolStripMenuItem, item);
                registerLengthToolStripMenuItem.DropDownItems.Add(item);
            }
            editRegisterAddressTextBox.KeyUp += HideOnEnter;
            editRegisterAddressTextBox.TextChanged += (s, e) => 
            {
                // Skipped while Updating is set or when the view is not a RegisterView.
                if (Updating || !(View is RegisterView))
                    return;

                ushort parsed = 0;
                try 
                { 
                    // Unparsable text returns early, so partial or invalid input leaves the
                    // register unchanged.
                    parsed = SettingsFile.Instance.ModbusAddressFormat.Parse(editRegisterAddressTextBox.Text);
                } 
                catch (Exception) { return; }
                RegisterView target = (RegisterView)View;
                // Keeps length and function code; the three-argument constructor drops any
                // override address.
                target.Register = new RegisterBlockDefinition(parsed, target.Register.Length, target.Register.FunctionCode);
                FireDefinitionChanged();
            };
            // Menu order matches function codes 1 to 4 (coil, discrete input, holding register,
            // input register), the same values as the designer Tags.
            coilToolStripMenuItem.Click += (s, e) => Check(registerFunctionToolStripMenuItem, coilToolStripMenuItem);
            discreteInputToolStripMenuItem.Click += (s, e) => Check(registerFunctionToolStripMenuItem, discreteInputToolStripMenuItem);
            holdingRegisterToolStripMenuItem.Click += (s, e) => Check(registerFunctionToolStripMenuItem, holdingRegisterToolStripMenuItem);
            inputRegisterToolStripMenuItem.Click += (s, e) => Check(registerFunctionToolStripMenuItem, inputRegisterToolStripMenuItem);
            SelectedIndexChanged += (object sender, int index) =>
            {
                if (sender == registerLengthToolStripMenuItem)
                {
                    OnRegisterLengthChange((ushort)(index + 1));
                    UpdateView();
                    FireDefinitionChanged();
                }
                else if (sender == registerFunctionToolStripMenuItem)
                {
                    // Index 0..3 maps to function code 1..4.
                    byte functionCode = (byte)(index + 1);
                    OnRegisterFunctionChanged(functionCode);
                    // Coils and discrete inputs are forced to length 1 before the menu refresh.
                    if (functionCode < RegisterType.HoldingRegister)
                        OnRegisterLengthChange(1);
                    UpdateView();
                    FireDefinitionChanged();
                }
            };
            expressionToolStripMenuItem.Click += (s, e) =>
            {
                if (!(View is ExpressionView))
                    return;

                ExpressionView view = View as ExpressionView;
                ExpressionEditorForm form = new ExpressionEditorForm();
                form.Expression = view.Expression;
                // The edited expression is copied back only when the dialog returns OK.
                if (DialogResult.OK == form.ShowDialog())
                {
                    view.Expression = form.Expression;
                    FireDefinitionChanged();
                }
            };
        }

        /// <summary>
        /// Rebuilds the definition because its setters are private; the override address is not
        /// carried over.
        /// </summary>
        private void OnRegisterLengthChange(ushort length)
        {
            if (!(View is RegisterView))
                return;

            RegisterView view = (RegisterView)View;
            view.Register = new RegisterBlockDefinition(view.Register.Address, length, view.Register.FunctionCode);
        }

        /// <summary>
        /// Same rebuild as the length change, keeping address and length.
        /// </summary>
        private void OnRegisterFunctionChanged(byte functionCode)
        {
            if (!(View is RegisterView))
                return;

            RegisterView view = (RegisterView)View;
            view.Register = new RegisterBlockDefinition(view.Register.Address, view.Register.Length, functionCode);
        }

        public override void UpdateData(DataBlockCollection data)
        {
            // A pending write that has not failed blocks data updates, so the display keeps the
            // queued value until the write result arrives.
            if (QueuedWrite != null && !(QueuedWrite.State == RegisterWrite.WriteState.Failed))
                return;

            // An exception from the view's GetException comes first and skips parsing: missing
            // data takes the stale path, anything else the error path.
            if (data.HasErrors)
            {
                Exception exc = View.GetException(data);
                if (exc != null)
                {
                    if (exc is DataBlockCollection.NoDataException)
                        HandleUpdateNoDataException((DataBlockCollection.NoDataException)exc);
                    else
                        HandleUpdateException(exc);
                    return;
                }
            }

            try
            {
                object parsedData = View.UpdateData(data);
                // A successful parse clears the error, unless the queued write failed, in which
                // case its message stays shown.
                if (QueuedWrite == null || !(QueuedWrite.State == RegisterWrite.WriteState.Failed))
                    Error = null;
                else if (QueuedWrite.State == RegisterWrite.WriteState.Failed)
                    Error = QueuedWrite.Exception.Message;
                // Sets the field, not the State property, so the hook runs once with the parsed
                // value.
                UpdateData(state = ViewState.NORMAL, parsedData);
            }
            catch (DataBlockCollection.NoDataException e)
            {
                HandleUpdateNoDataException(e);
            }
            catch (Exception e)
            {
                HandleUpdateException(e);
            }
        }

        /// <summary>
        /// Marks the view stale with no value, keeping only a failed write's message as the error.
        /// </summary>
        private void HandleUpdateNoDataException(DataBlockCollection.NoDataException e)
        {
            if (QueuedWrite == null || !(QueuedWrite.State == RegisterWrite.WriteState.Failed))
                Error = null;
            else if (QueuedWrite.State == RegisterWrite.WriteState.Failed)
                Error = QueuedWrite.Exception.Message;
            UpdateData(state = ViewState.STALE_DATA, null);
        }

        private void HandleUpdateException(Exception e)
        {
            // A failed write's message and the read error are both shown, separated by a blank
            // line.
            if (QueuedWrite != null && QueuedWrite.State == RegisterWrite.WriteState.Failed)
                Error = QueuedWrite.Exception.Message + "\r\n\r\n" + e.Message;
            else
                Error = e.Message;
            UpdateData(state = ViewState.STALE_DATA, null);
        }

        public override void UpdateData(RegisterWrite write)
        {
            // Results for any write other than the one queued here are ignored.
            if (QueuedWrite != write)
                return;

            if (write.State == RegisterWrite.WriteState.Successful)
            {
                // Success clears the queued write and the error, and marks the data stale until
                // the next data update sets NORMAL.
                QueuedWrite = null;
                Error = null;
                UpdateData(state = ViewState.STALE_DATA, null);
            }
            else
            {
                // On failure QueuedWrite is kept, so later data updates pass through and keep
                // showing this message.
                Error = write.Exception.Message;
            }
        }

        /// <summary>
        /// Empty hook; subclasses draw the given state and value here.
        /// </summary>
        public virtual void UpdateData(ViewState state, object data = null)
        {

        }

        public override void UpdateView()
        {
            base.UpdateView();
            if (View is RegisterView)
            {
                RegisterView view = (RegisterView)View;
                editRegisterAddressTextBox.Text = SettingsFile.Instance.ModbusAddressFormat.Format(view.Register.Address, view.Register.FunctionCode);

                // Only register function codes allow a length choice; coils and discrete inputs
                // show length 1 with the menu disabled. A length above 10 has no item, so none is
                // checked here.
                if (view.Register.IsRegister)
                {
                    registerLengthToolStripMenuItem.Enabled = true;
                    if (view.Register.Length <= registerLengthToolStripMenuItem.DropDownItems.Count)
                    {
                        ((ToolStripMenuItem)registerLengthToolStripMenuItem.DropDownItems[view.Register.Length - 1]).Checked = true;
                    }
                }
                else
                {
                    ((ToolStripMenuItem)registerLengthToolStripMenuItem.DropDownItems[0]).Checked = true;
                    registerLengthToolStripMenuItem.Enabled = false;
                }

                ((ToolStripMenuItem)registerFunctionToolStripMenuItem.DropDownItems[view.Register.FunctionCode - 1]).Checked = true;

                // Register items show only for a RegisterView, and the expression item only for an
                // ExpressionView.
                registerAddressToolStripMenuItem.Visible = true;
                registerLengthToolStripMenuItem.Visible = true;
                registerFunctionToolStripMenuItem.Visible = true;
                expressionToolStripMenuItem.Visible = false;
            }
            else if (View is ExpressionView)
            {
                registerAddressToolStripMenuItem.Visible = false;
                registerLengthToolStripMenuItem.Visible = false;
                registerFunctionToolStripMenuItem.Visible = false;
                expressionToolStripMenuItem.Visible = true;
            }
        }

        /// <summary>
        /// Encodes value into Length registers through the view's encoder, then queues and fires a
        /// RegisterWrite and enters WRITE_QUEUED.
        /// </summary>
        protected void EncodeRegisterChange(object value)
        {
            if (!(View is RegisterView))
                return;

            RegisterView view = (RegisterView)View;

            ushort[] values = new ushort[view.Register.Length];
            try
            {
                view.Encoder.EncodeObject(values, 0, view.Register.Length, value);
                QueuedWrite = new RegisterWrite(view.Register, values);
                FireRegisterChanged(QueuedWrite);

                UpdateData(state = ViewState.WRITE_QUEUED);
            }
            catch (Exception e)
            {
                // An encoding failure makes a failed write with no data, which is never fired.
                // Passing it to UpdateData(RegisterWrite) shows the exception message and leaves
                // it queued.
                QueuedWrite = new RegisterWrite(view.Register, null);
                QueuedWrite.State = RegisterWrite.WriteState.Failed;
                QueuedWrite.Exception = e;
                UpdateData(QueuedWrite);
            }
        }
    }
}
