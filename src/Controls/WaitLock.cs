using System.Windows;

namespace Soltemex.DroidBuilder.Controls
{
    public class WaitLock : System.IDisposable
    {
        /// <summary>
        /// Shared by all instances, so nested acquires keep the window locked until the last one is
        /// disposed.
        /// </summary>
        private static int _lockedInstace = 0;

        private WaitLock()
        {
            _lockedInstace++;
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
            _lockedInstace--;
            if (_lockedInstace <= 0)
            {
                // Clamped so that extra disposals cannot leave the count negative.
                _lockedInstace = 0;
                DroidBuilderViewModel viewModel = (Application.Current.MainWindow as MainWindow).ViewModel;
                viewModel.IsLocked = false;
            }
        }
        #endregion
    }
}
