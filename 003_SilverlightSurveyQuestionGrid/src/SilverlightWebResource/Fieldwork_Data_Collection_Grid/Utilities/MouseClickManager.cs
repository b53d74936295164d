/*
 * Splits clicks on a control into single clicks and double clicks. The first click sets a flag and
 * starts a thread that sleeps for Timeout milliseconds. A second click before that thread wakes
 * clears the flag and raises DoubleClick at once, on the caller's thread. If no second click
 * comes, the waking thread clears the flag and posts Click to the control's dispatcher. The flag
 * is read and written only while the instance is locked.
 */
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Elite.Silverlight
{
    public class MouseClickManager
    {
        public event MouseButtonEventHandler Click;

        public event MouseButtonEventHandler DoubleClick;

        private bool Clicked { get; set; }

        public Control Control { get; set; }

        public int Timeout { get; set; }

        public MouseClickManager(Control control, int timeout)
        {
            Clicked = false;
            Control = control;
            Timeout = timeout;
        }

        public void HandleClick(object sender, MouseButtonEventArgs e)
        {
            lock (this)
            {
                if (Clicked)
                {
                    Clicked = false;
                    OnDoubleClick(sender, e);
                }
                else
                {
                    Clicked = true;
                    // Each first click gets its own thread, and the original event args travel
                    // with it so Click reports the same button data.
                    var thread = new Thread(new ParameterizedThreadStart(ResetThread));
                    thread.Start(e);
                }
            }
        }

        private void ResetThread(object state)
        {
            Thread.Sleep(Timeout);
            lock (this)
            {
                if (Clicked)
                {
                    Clicked = false;
                    // The sender passed on is this manager, not the element that was clicked.
                    OnClick(this, (MouseButtonEventArgs)state);
                }
            }
        }

        private void OnClick(object sender, MouseButtonEventArgs e)
        {
            // Click is raised from the timer thread, so it is posted through Control's dispatcher;
            // Control must be non-null here.
            var h = Click;
            if (h != null)
                Control.Dispatcher.BeginInvoke(h, sender, e);
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var h = DoubleClick;
            if (h != null)
                h(sender, e);
        }
    }
}
