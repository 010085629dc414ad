/*
 * Lets WPF process pending dispatcher work, such as rendering, before the caller continues its own
 * work on the same thread.
 */
using System; 
using System.Windows.Threading;

namespace ViewModel
{
    public static class AuxTelas
    {
        public static void AllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();

            Dispatcher.CurrentDispatcher.BeginInvoke(
                    DispatcherPriority.Render,
                    new DispatcherOperationCallback(delegate (object parameter)
                {
                    frame.Continue = false;
                    return null;
                }), null);

            // PushFrame blocks here, pumping messages, until the Render-priority callback above
            // sets Continue to false.
            Dispatcher.PushFrame(frame);
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
