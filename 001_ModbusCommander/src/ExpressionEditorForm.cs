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
            AcceptButton = okButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Text = "Edit Expression";
        }
    }
}
