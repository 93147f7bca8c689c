using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    /// <summary>
    /// Scales pixel sizes laid out at 96 DPI to the screen's DPI.
    /// </summary>
    public static class DpiExtension
    {
        private static float? scaleX, scaleY;

        public static float ScaleX(Control control)
        {
            if (scaleX == null)
                Measure(control);
            return scaleX.Value;
        }

        public static float ScaleY(Control control)
        {
            if (scaleY == null)
                Measure(control);
            return scaleY.Value;
        }

        public static int ScaleX(this Control control, int pixels)
        {
            return (int)Math.Round(pixels * ScaleX(control));
        }

        public static int ScaleY(this Control control, int pixels)
        {
            return (int)Math.Round(pixels * ScaleY(control));
        }

        /// <summary>
        /// Measures the screen, which creates no window handle for the control.
        /// </summary>
        private static void Measure(Control control)
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                scaleX = graphics.DpiX / 96f;
                scaleY = graphics.DpiY / 96f;
            }
        }
    }
}
