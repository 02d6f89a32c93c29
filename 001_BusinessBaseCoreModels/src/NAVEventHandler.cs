/*
 * Reports NAV progress to listeners. SetStatus wraps a message and a percentage in NAVArgs and
 * raises NAVStatus for each subscriber.
 */
using System;
namespace BusinessBaseCore.Models
{
    public class NAVEventHandler
    {

        public event NAVEventDelegate? NAVStatus;
        public delegate void NAVEventDelegate(object sender, NAVArgs e);

        public void SetStatus(string status, int percent)
        {
            // The null-conditional call does nothing when no one has subscribed. The percent value
            // is passed on as given, with no range check.
            NAVStatus?.Invoke(this, new NAVArgs(status, percent));
        }

        public class NAVArgs : System.EventArgs
        {
            public string Status { get; set; }
            public int Percent { get; set; }

            public NAVArgs(string status, int percent)
            {
                Status = status;
                Percent = percent;

            }
        }
    }

}
