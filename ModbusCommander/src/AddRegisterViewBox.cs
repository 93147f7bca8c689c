/*
 * Extends the check-box register view dialog with a list of the text formats, opened on the view's
 * current format. Reading View takes the base dialog's view. When another format is picked, it
 * swaps in a fresh encoder of that type with its defaults and the old encoder's ReadOnly flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Dialog for a register view shown as text: the register view dialog with a format.
    /// </summary>
    public class AddRegisterViewBox : AddCheckBoxRegisterViewBox
    {
        private ComboBox formatComboBox = new ComboBox();

        public AddRegisterViewBox(RegisterView view) : base(view)
        {
            Label formatLabel = new Label();
            formatLabel.AutoSize = true;
            formatLabel.Location = new Point(11, 117);
            formatLabel.Text = "Format";
            formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            formatComboBox.Location = new Point(66, 114);
            formatComboBox.Size = new Size(199, 21);
            // Items are Format wrappers, and the list shows each one's Name, the encoder type's
            // friendly name.
            formatComboBox.DisplayMember = "Name";
            // The text formats, as the view's Format menu offers them.
            foreach (Type type in GenericViewEncoder.AvailableTypes)
            {
                // IsSubclassOf leaves out ViewEncoder<string> itself and keeps only the types
                // derived from it.
                if (!type.IsSubclassOf(typeof(ViewEncoder<string>)))
                    continue;
                formatComboBox.Items.Add(new Format(type));
                // When the view's encoder is not among these types, nothing is selected and View
                // keeps that encoder.
                if (type == view.Encoder.GetType())
                    formatComboBox.SelectedIndex = formatComboBox.Items.Count - 1;
            }
            Controls.Add(formatLabel);
            Controls.Add(formatComboBox);
            // The buttons move down one 27-pixel row to make room for the format row.
            Controls["addButton"].Top += 27;
            Controls["cancelButton"].Top += 27;
        }

        /// <summary>
        /// A format other than the view's replaces its encoder with a new one of that format.
        /// </summary>
        public new RegisterView View
        {
            get
            {
                RegisterView view = base.View;
                Format format = (Format)formatComboBox.SelectedItem;
                if (format != null && format.Type != view.Encoder.GetType())
                {
                    GenericViewEncoder encoder = (GenericViewEncoder)Activator.CreateInstance(format.Type);
                    GenericViewEncoder.SetDefaults(encoder, format.Type);
                    // The read-only setting carries over, and the rest of the new encoder comes
                    // from SetDefaults.
                    encoder.ReadOnly = view.Encoder.ReadOnly;
                    view.Encoder = encoder;
                }
                return view;
            }
        }

        private class Format
        {
            public Type Type { get; private set; }
            public string Name { get { return GenericViewEncoder.FriendlyName(Type); } }

            public Format(Type type)
            {
                Type = type;
            }
        }
    }
}
