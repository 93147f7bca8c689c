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
            auxilliaryControl = new wyDay.Controls.SplitButton();
            auxilliaryControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            auxilliaryControl.Location = new Point(123, 1);
            auxilliaryControl.Size = new Size(90, 24);
            auxilliaryControl.UseVisualStyleBackColor = true;
            Controls.Add(auxilliaryControl);
            Controls.SetChildIndex(auxilliaryControl, 0);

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
    }
}
