using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog that edits a view's description as rich text.
    /// </summary>
    public class DescriptionEditor : IconForm
    {
        private RichTextBox descriptionTextBox = new RichTextBox();
        private string label;

        /// <summary>
        /// The label of the view, shown in the title.
        /// </summary>
        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                Text = "Description of " + value;
            }
        }

        /// <summary>
        /// The description in RTF.
        /// </summary>
        public string Description
        {
            get { return descriptionTextBox.Rtf; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    descriptionTextBox.Clear();
                else
                    descriptionTextBox.Rtf = value;
            }
        }

        public DescriptionEditor()
        {
            LayOutDialog(descriptionTextBox, new Size(376, 200));
        }
    }
}
