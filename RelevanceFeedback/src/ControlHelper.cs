/*
 * Runs a delegate on a control's UI thread: when marshaling is needed, SyncInvoke blocks until
 * Invoke finishes and SyncBeginInvoke queues it with BeginInvoke; with a null control or on the UI
 * thread, the delegate runs directly.
 */
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public static class ControlHelper
    {
        public static void SyncInvoke(Control control, MethodInvoker del)
        {
            if (control != null && control.InvokeRequired)
                control.Invoke(del, null);
            else
                del();
        }

        public static void SyncBeginInvoke(Control control, MethodInvoker del)
        {
            if (control != null && control.InvokeRequired)
                control.BeginInvoke(del, null);
            else
                del();
        }
    }
}
