using System.Drawing;
using System.Windows.Forms;
using ModbusCommander.ViewEncoders;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog for a new expression view: its label and expression. The view shows the result as
    /// it comes, in the dynamic format.
    /// </summary>
    public class AddExpressionViewBox : ExpressionEditorForm
    {
        private ExpressionView view;
        private TextBox labelTextBox = new TextBox();

        public AddExpressionViewBox(ExpressionView view)
        {
            // The label's row goes above the expression's.
            foreach (Control control in Controls)
                if (!(control is Button))
                    control.Top += 28;
            expressionTextBox.Height -= 28;
            labelTextBox.Location = new Point(8, 8);
            labelTextBox.Size = new Size(376, 20);
            labelTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(labelTextBox);
            AddCaption(labelTextBox, "Label");
            okButton.Text = "Add";
            Text = "Add Expression View";

            this.view = view;
            labelTextBox.Text = view.Label;
            Expression = view.Expression;
        }

        public ExpressionView View
        {
            get
            {
                view.Label = labelTextBox.Text;
                view.Expression = Expression;
                view.Encoder = new DynamicViewEncoder();
                view.Encoder.ReadOnly = true;
                return view;
            }
        }
    }
}
