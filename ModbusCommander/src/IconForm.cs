using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// A window of the program, shown with the program's icon.
    /// </summary>
    public class IconForm : Form
    {
        public IconForm()
        {
            Icon = Icon.FromHandle(Properties.Resources.logo.GetHicon());
        }

        /// <summary>
        /// Lays out a dialog: the content fills it above OK and Cancel buttons at the bottom
        /// right. Returns the OK button.
        /// </summary>
        protected Button LayOutDialog(Control content, Size contentSize)
        {
            Button okButton = new Button();
            Button cancelButton = new Button();
            content.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            content.Location = new Point(8, 8);
            content.Size = contentSize;
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new Point(contentSize.Width - 142, contentSize.Height + 16);
            okButton.Size = new Size(70, 24);
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.Location = new Point(contentSize.Width - 62, contentSize.Height + 16);
            cancelButton.Size = new Size(70, 24);
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;

            CancelButton = cancelButton;
            ClientSize = new Size(contentSize.Width + 16, contentSize.Height + 48);
            Controls.Add(content);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            StartPosition = FormStartPosition.CenterParent;
            return okButton;
        }
    }
}
