using System.Windows.Threading;

namespace Braverel.WPF
{
    public static class WPFApplication
    {
        /// <summary>
        /// Runs the current dispatcher's queued work down to background priority (layout, render,
        /// bindings), then returns.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame_)
        {
            ((DispatcherFrame)frame_).Continue = false;
            return null;
        }
    }
}
