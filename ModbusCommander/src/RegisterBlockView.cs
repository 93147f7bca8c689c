/*
 * Shows one register block as a row of status text, a status icon and the block's own text,
 * redrawn from the current RegisterBlockReadState. Setting either RegisterBlock or State calls
 * UpdateView. The status bitmaps are loaded once per process into static fields that all views
 * share. Error messages from failed reads or writes appear as the icon's tooltip.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ModbusCommander
{
    public class RegisterBlockView : UserControl
    {
        private RegisterBlockDefinition block;
        private RegisterBlockReadState state;

        /// <summary>
        /// Shared by every view and filled by the static constructor; any bitmap that failed to
        /// load stays null and shows as no image.
        /// </summary>
        private static Bitmap activity, success, failure;

        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label iconLabel;
        private System.Windows.Forms.Label textLabel;

        public RegisterBlockDefinition RegisterBlock
        {
            get
            {
                return block;
            }
            set
            {
                block = value;
                UpdateView();
            }
        }

        public RegisterBlockReadState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Not added to components, so Dispose frees it separately.
        /// </summary>
        ToolTip toolTip = new ToolTip();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public RegisterBlockView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The block is set first, so its UpdateView call finds no state and only fills in the
        /// text; the fresh state then runs UpdateView again.
        /// </summary>
        public RegisterBlockView(RegisterBlockDefinition definition) : this()
        {
            RegisterBlock = definition;
            State = RegisterBlockReadState.FreshState(definition);
        }

        static RegisterBlockView()
        {
            // Images come from the entry assembly's embedded resources; an exception is only
            // printed, and bitmaps not yet loaded stay null.
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            try
            {
                activity = new Bitmap(entryAssembly.GetManifestResourceStream("ModbusCommander.Resources.arrow_rotate_clockwise.png"));
                success = new Bitmap(entryAssembly.GetManifestResourceStream("ModbusCommander.Resources.accept.png"));
                failure = new Bitmap(entryAssembly.GetManifestResourceStream("ModbusCommander.Resources.exclamation.png"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /* Methods */

        public void UpdateView()
        {
            // The default constructor leaves the block null, and then the labels keep whatever
            // they show.
            if (block == null)
                return;

            /* Set status first to quickly clear previous errors */

            statusLabel.Text = "";
            iconLabel.Image = null;

            /* Check for any status message in regards to our reading process */

            textLabel.Text = block.ToString();
            if (state == null)
                return;

            // A first try shows the operation's name; any later try shows its ordinal whether
            // reading or writing, for example a CurrentTry of 3 gives "[3rd try...]".
            if (state.CurrentlyReading && state.CurrentTry <= 1)
                statusLabel.Text = "[Reading...]";
            else if (state.CurrentlyWriting && state.CurrentTry <= 1)
                statusLabel.Text = "[Writing...]";
            else if (state.CurrentTry > 1)
                statusLabel.Text = "[" + AddOrdinal(state.CurrentTry) + " try...]";
            else
                statusLabel.Text = "";

            /* Set the correct status image */

            if ((state.CurrentlyReading || state.CurrentlyWriting))
            {
                iconLabel.Image = null;
            }
            else if (state.PreviousWriteException != null)
            {
                iconLabel.Image = failure;
                toolTip.SetToolTip(iconLabel, state.PreviousWriteException.Message);
            }
            else if (state.PreviousReadException != null)
            {
                iconLabel.Image = failure;
                toolTip.SetToolTip(iconLabel, state.PreviousReadException.Message);
            }
            else if (state.Fresh)
            {
                iconLabel.Image = null;
                toolTip.SetToolTip(iconLabel, "");
            }
            else
            {
                iconLabel.Image = success;
                toolTip.SetToolTip(iconLabel, "");
            }
        }

        /// <summary>
        /// Endings follow English rules: 11 to 13 in the last two digits always take "th", so 111
        /// gives "111th" while 22 gives "22nd". Zero and negative numbers are returned without an
        /// ending.
        /// </summary>
        private string AddOrdinal(int num)
        {
            if( num <= 0 ) return num.ToString();

            switch(num % 100)
            {
                case 11:
                case 12:
                case 13:
                    return num + "th";
            }

            switch(num % 10)
            {
                case 1:
                    return num + "st";
                case 2:
                    return num + "nd";
                case 3:
                    return num + "rd";
                default:
                    return num + "th";
            }
        }

        #region ComponentDesigner Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // The tooltip is outside the components container, so it is disposed here by hand.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
                toolTip.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.statusLabel = new System.Windows.Forms.Label();
            this.textLabel = new System.Windows.Forms.Label();
            this.iconLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(5, 5);
            this.statusLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(88, 16);
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "[Reading]";
            // 
            // textLabel
            // 
            this.textLabel.AutoSize = true;
            this.textLabel.Location = new System.Drawing.Point(124, 5);
            this.textLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.textLabel.Name = "textLabel";
            this.textLabel.Size = new System.Drawing.Size(112, 17);
            this.textLabel.TabIndex = 2;
            this.textLabel.Text = "[0x100 to 0x200]";
            // 
            // iconLabel
            // 
            this.iconLabel.Image = global::ModbusCommander.Properties.Resources.arrow_rotate_clockwise;
            this.iconLabel.Location = new System.Drawing.Point(96, 5);
            this.iconLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.iconLabel.Name = "iconLabel";
            this.iconLabel.Size = new System.Drawing.Size(20, 20);
            this.iconLabel.TabIndex = 1;
            // 
            // RegisterBlockView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textLabel);
            this.Controls.Add(this.iconLabel);
            this.Controls.Add(this.statusLabel);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "RegisterBlockView";
            this.Size = new System.Drawing.Size(421, 29);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion
    }
}
