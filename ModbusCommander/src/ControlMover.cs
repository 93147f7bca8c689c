/*
 * Lets the user drag a control, or a container holding it, with the left mouse button, snapping
 * the new position to multiples of the given pixel steps. Each Init call hooks mouse down, move
 * and up handlers that share one drag flag and start point, so separate calls never share drag
 * state. A drag is refused when the control or any of its ancestors is an ILockable with Locked
 * set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusCommander
{
    class ControlMover
    {
        public enum Direction
        {
            Any,
            Horizontal,
            Vertical
        }

        // Returns true if the control or its parent are locked
        public static bool Locked(Control control)
        {
            // Walks from the control up the Parent chain and stops at the first locked ILockable
            // it finds.
            do
            {
                ILockable lockable = control as ILockable;
                if (lockable != null && lockable.Locked)
                    return true;

                control = control.Parent;
            } while (control != null);
            
            return false;
        }

        public static void Init(Control control)
        {
            // The control moves itself, and a step of 1 means no snapping.
            Init(control, control, 1);
        }

        public static void Init(Control control, Control container, int snapPixels = 1)
        {
            Init(control, container, snapPixels, snapPixels);
        }

        public static void Init(Control control, Control container, int snapPixelsX, int snapPixelsY)
        {
            // These locals are captured by the three handlers below and hold the drag state for
            // this control only.
            bool Dragging = false;
            Point DragStart = Point.Empty;

            MouseEventHandler MouseDownEventHandler = (object sender, MouseEventArgs e) =>
            {
                control.Focus();

                // Don't allow the control to be moved if either it or its parent are locked, don't drag it if the left mouse button isn't down
                if (e.Button != System.Windows.Forms.MouseButtons.Left || ControlMover.Locked(control))
                    return;

                Dragging = true;
                // The start point is in the control's own client coordinates.
                DragStart = new Point(e.X, e.Y);
                
                // Capturing the mouse keeps move and up events coming when the cursor leaves the
                // control during a fast drag.
                control.Capture = true;
            };

            MouseEventHandler MouseUpEventHandler = (object sender, MouseEventArgs e) =>
            {
                Dragging = false;
                control.Capture = false;
            };

            MouseEventHandler MouseMoveEventHandler = (object sender, MouseEventArgs e) =>
            {
                if (Dragging)
                {
                    // Moves smaller than one snap step on both axes are ignored.
                    if (Math.Abs(e.X - DragStart.X) < snapPixelsX && Math.Abs(e.Y - DragStart.Y) < snapPixelsY)
                        return;

                    // Example: container.Left 100, DragStart.X 10, e.X 25 gives 115. With a step
                    // of 10 this becomes 120. Negative results are clamped to 0.
                    int newLeft = RoundToMultiple(Math.Max(0, e.X + container.Left - DragStart.X), snapPixelsX);
                    int newTop = RoundToMultiple(Math.Max(0, e.Y + container.Top - DragStart.Y), snapPixelsY);

                    // Only bring to front if control has really moved
                    if (container.Left != newLeft ||
                        container.Top != newTop)
                    {
                        container.BringToFront();

                        container.Left = newLeft;
                        container.Top = newTop;
                    }

                    // After a drag move, SuppressClick is set on a split button.
                    if (control is wyDay.Controls.SplitButton)
                    {
                        wyDay.Controls.SplitButton sb = control as wyDay.Controls.SplitButton;
                        sb.SuppressClick = true;
                    }
                }
            };

            // A split button reports press and release through its SplitButtonMouseDown/Up events,
            // so those are hooked instead of MouseDown/MouseUp.
            if (control is wyDay.Controls.SplitButton)
            {
                wyDay.Controls.SplitButton sb = control as wyDay.Controls.SplitButton;

                sb.SplitButtonMouseDown += MouseDownEventHandler;
                sb.SplitButtonMouseUp += MouseUpEventHandler;
                sb.MouseMove += MouseMoveEventHandler;
            }
            else
            {
                control.MouseDown += MouseDownEventHandler;
                control.MouseUp += MouseUpEventHandler;
                control.MouseMove += MouseMoveEventHandler;
            }
        }

        /// <summary>
        /// Rounds up to the next multiple, so (115, 10) gives 120 while 120 stays 120. A step of 1
        /// returns the input unchanged, and a step of 0 throws DivideByZeroException.
        /// </summary>
        private static int RoundToMultiple(int numToRound, int multiple)
        {
            int remainder = numToRound % multiple;
            if (remainder == 0)
                return numToRound;

            return numToRound + multiple - remainder;
        }
    }
}
