using System.Drawing;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;

namespace ModbusCommander
{
    /// <summary>
    /// Register view shown as a button that writes its encoder's value on each click.
    /// </summary>
    public class ButtonViewControl : RegisterViewControl
    {
        private wyDay.Controls.SplitButton auxilliaryControl;

        public ButtonViewControl()
        {
            InitializeComponent();

            // The button can be dragged too; ControlMover drops the click that ends a drag.
            DragPoints.Add(auxilliaryControl);
            auxilliaryControl.Click += (s, e) => EncodeRegisterChange(((ButtonViewEncoder)View.Encoder).Value);
        }

        public override void UpdateView()
        {
            base.UpdateView();
            auxilliaryControl.Text = "Write " + ((ButtonViewEncoder)View.Encoder).Value;
        }

        /// <summary>
        /// The button is disabled while the register can not be read.
        /// </summary>
        public override void UpdateData(ViewState state, object data)
        {
            auxilliaryControl.Enabled = state != ViewState.STALE_DATA;
        }

        private void InitializeComponent()
        {
            this.auxilliaryControl = new wyDay.Controls.SplitButton();
            this.SuspendLayout();
            // 
            // auxilliaryControl
            // 
            this.auxilliaryControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.auxilliaryControl.Location = new System.Drawing.Point(123, 1);
            this.auxilliaryControl.Name = "auxilliaryControl";
            this.auxilliaryControl.Size = new System.Drawing.Size(90, 24);
            this.auxilliaryControl.TabIndex = 4;
            this.auxilliaryControl.UseVisualStyleBackColor = true;
            // 
            // ButtonViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.auxilliaryControl);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ButtonViewControl";
            this.Controls.SetChildIndex(this.auxilliaryControl, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
