using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog that edits a view's extra fields, one name and value a row.
    /// </summary>
    public class KeyValueEditor : IconForm
    {
        private DataGridView grid = new DataGridView();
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
                Text = "Extra Fields of " + value;
            }
        }

        /// <summary>
        /// The fields; rows with no name are left out.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    string key = row.Cells[0].Value as string;
                    if (!string.IsNullOrEmpty(key))
                        fields[key] = (row.Cells[1].Value as string) ?? "";
                }
                return fields;
            }
            set
            {
                grid.Rows.Clear();
                if (value != null)
                    foreach (KeyValuePair<string, string> field in value)
                        grid.Rows.Add(field.Key, field.Value);
            }
        }

        public KeyValueEditor()
        {
            grid.Columns.Add("key", "Name");
            grid.Columns.Add("value", "Value");
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            LayOutDialog(grid, new Size(376, 200));
        }
    }
}
