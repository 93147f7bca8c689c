using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog that edits an expression, such as "int(0) * 2 + uint(2)".
    /// </summary>
    public class ExpressionEditorForm : IconForm
    {
        protected TextBox expressionTextBox = new TextBox();
        protected Button okButton;

        public string Expression
        {
            get { return expressionTextBox.Text; }
            set { expressionTextBox.Text = value; }
        }

        public ExpressionEditorForm()
        {
            expressionTextBox.Multiline = true;
            okButton = LayOutDialog(expressionTextBox, new Size(376, 80));
            AddCaption(expressionTextBox, "Expression");
            AcceptButton = okButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Text = "Edit Expression";
        }

        /// <summary>
        /// Narrows the field to make room for its caption on the left.
        /// </summary>
        protected void AddCaption(Control field, string caption)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(8, field.Top + 3);
            label.Text = caption;
            field.Left += 72;
            field.Width -= 72;
            Controls.Add(label);
        }
    }
}
