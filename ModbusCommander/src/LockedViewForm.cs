using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ModbusCommander.Plugins;

namespace ModbusCommander
{
    /// <summary>
    /// A view form that a plugin fills. Once locked, its views can neither be edited nor dragged.
    /// </summary>
    public class LockedViewForm : FixedViewForm, ILockable
    {
        /// <summary>
        /// When present, these blocks are read instead of the ones the views need.
        /// </summary>
        public IList<RegisterBlockDefinition> OptimizationBlocks { get; private set; }

        /// <summary>
        /// The plugin operation that opened this window.
        /// </summary>
        public string Operation { get; set; }

        public Plugin Plugin { get; set; }

        public bool Locked { get; private set; }

        private Size packedSize;

        public LockedViewForm()
        {
            OptimizationBlocks = new List<RegisterBlockDefinition>();
        }

        public void Lock()
        {
            Locked = true;
            toolStrip.Visible = false;
            foreach (ViewTabPage tab in tabs)
                foreach (Control control in tab.Controls)
                    if (control is ViewControl)
                        ((ViewControl)control).Locked = true;
        }

        /// <summary>
        /// Sizes the window to its largest tab, and at least to the given size.
        /// </summary>
        public void Pack(int minWidth, int minHeight)
        {
            int width = minWidth;
            int height = minHeight;
            foreach (ViewTabPage tab in tabs)
            {
                tab.Pack();
                width = Math.Max(width, tab.Width);
                height = Math.Max(height, tab.Height);
            }
            packedSize = new Size(width, height);
            FitToPackedSize();
        }

        /// <summary>
        /// The tab strip has its height once the window is loaded, so the size is set again then.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!packedSize.IsEmpty)
                FitToPackedSize();
        }

        private void FitToPackedSize()
        {
            Rectangle inside = tabControl.DisplayRectangle;
            ClientSize = new Size(packedSize.Width + tabControl.Width - inside.Width,
                packedSize.Height + tabControl.Height - inside.Height + (Locked ? 0 : toolStrip.Height));
        }
    }
}
