/*
 * Extends the check-box register view dialog with a numeric field for the value a button view
 * writes. The field is loaded from the view's ButtonViewEncoder and stored back into it when View
 * is read.
 */
using System.Drawing;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog for a button view: the register view dialog with the value the button writes.
    /// </summary>
    public class AddButtonRegisterViewBox : AddCheckBoxRegisterViewBox
    {
        private NumericUpDown valueUpDown = new NumericUpDown();

        public AddButtonRegisterViewBox(RegisterView view) : base(view)
        {
            Label valueLabel = new Label();
            valueLabel.AutoSize = true;
            valueLabel.Location = new Point(11, 117);
            valueLabel.Text = "Value";
            valueUpDown.Location = new Point(66, 114);
            valueUpDown.Size = new Size(120, 20);
            // The range covers every int, so the cast in View can not overflow.
            valueUpDown.Minimum = int.MinValue;
            valueUpDown.Maximum = int.MaxValue;
            valueUpDown.Value = ((ButtonViewEncoder)view.Encoder).Value;
            Controls.Add(valueLabel);
            Controls.Add(valueUpDown);
            // The Add and Cancel buttons move down one 27-pixel row, below the new Value row.
            Controls["addButton"].Top += 27;
            Controls["cancelButton"].Top += 27;
        }

        /// <summary>
        /// This hides the base View with new, so the value is stored only when View is read through
        /// this type.
        /// </summary>
        public new RegisterView View
        {
            get
            {
                RegisterView view = base.View;
                ((ButtonViewEncoder)view.Encoder).Value = (int)valueUpDown.Value;
                return view;
            }
        }
    }
}
