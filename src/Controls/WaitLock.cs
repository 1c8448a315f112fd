/*
 * Counts nested locks in one static field shared by all instances: each Acquire increments it and
 * sets IsLocked on the main window's view model, and each Dispose decrements it, clearing IsLocked
 * once the count reaches zero.
 */
using System.Windows;

namespace Soltemex.DroidBuilder.Controls
{
    public class WaitLock : System.IDisposable
    {
        private static int _lockedInstances = 0;

        private WaitLock()
        {
            _lockedInstances++;
            DroidBuilderViewModel viewModel = (Application.Current.MainWindow as MainWindow).ViewModel;
            viewModel.IsLocked = true;
        }

        public static WaitLock Acquire()
        {
            return new WaitLock();
        }

        #region IDisposable Members

        /// <summary>
        /// Release the lock when disposed. This object can also be used in using directive.
        /// </summary>
        public void Dispose()
        {
            _lockedInstances--;
            if (_lockedInstances <= 0)
            {
                // Resets a count driven below zero by extra Dispose calls, so the next Acquire
                // starts again from one.
                _lockedInstances = 0;
                DroidBuilderViewModel viewModel = (Application.Current.MainWindow as MainWindow).ViewModel;
                viewModel.IsLocked = false;
            }
        }
        #endregion
    }
}
