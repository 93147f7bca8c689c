using System;
using System.Threading;
using System.Windows.Forms;

namespace ModbusCommander.Tests
{
    /// <summary>
    /// Runs the program's windows on one thread with a message loop, as Application.Run does, so
    /// that timers, background workers and dialogs behave as they do for a user.
    /// </summary>
    static class Ui
    {
        private static readonly Control marshal;

        static Ui()
        {
            Control control = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            marshal = control;
        }

        public static T Run<T>(Func<T> action)
        {
            return (T)marshal.Invoke(action);
        }

        public static void Run(Action action)
        {
            marshal.Invoke(action);
        }

        /// <summary>
        /// Starts the action on the window thread without waiting, for one that shows a dialog.
        /// </summary>
        public static void Begin(Action action)
        {
            marshal.BeginInvoke(action);
        }

        /// <summary>
        /// Waits until the condition, checked on the window thread, holds, and returns its value.
        /// </summary>
        public static T WaitFor<T>(Func<T> value, Func<T, bool> condition, int seconds = 15)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            T last = Run(value);
            while (!condition(last))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Still " + last + " after " + seconds + " s.");
                Thread.Sleep(100);
                last = Run(value);
            }
            return last;
        }
    }
}
