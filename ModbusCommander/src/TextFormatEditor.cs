using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog that edits the options of a view's format in a property grid.
    /// </summary>
    public class TextFormatEditor : IconForm
    {
        private PropertyGrid grid = new PropertyGrid();

        public GenericViewEncoder Encoder
        {
            get { return (GenericViewEncoder)grid.SelectedObject; }
            set
            {
                grid.SelectedObject = value;
                Text = value.FriendlyName() + " Format Options";
            }
        }

        public TextFormatEditor()
        {
            grid.ToolbarVisible = false;
            LayOutDialog(grid, new Size(376, 280));
        }
    }
}
