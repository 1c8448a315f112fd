using System;
using System.Threading;
using System.Windows;
using Soltemex.DroidBuilder.Controls;

namespace Soltemex.DroidBuilder.Common
{
    /// <summary>
    /// Runs work off the UI thread while the window is locked.
    /// </summary>
    public static class BackgroundRunner
    {
        /// <summary>
        /// Run the action on a background thread. The window stays locked until it ends, and a
        /// failure is logged and shown.
        /// </summary>
        public static void Run(Action action)
        {
            WaitLock waitLock = WaitLock.Acquire();
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    ExceptionLogger.Log(ex);
                    Util.ShowMessage(ex.Message);
                }
                finally
                {
                    // WaitLock changes the view model's IsLocked, which belongs to the UI thread.
                    Application.Current.Dispatcher.Invoke(new ThreadStart(waitLock.Dispose));
                }
            }) { IsBackground = true };
            thread.Start();
        }
    }
}
