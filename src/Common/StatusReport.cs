using System;

namespace Soltemex.DroidBuilder.Common
{
    /// <summary>
    /// Passes status text from any thread to the action set by the shell. Without an action the
    /// text goes nowhere.
    /// </summary>
    public static class StatusReport
    {
        private static Action<string> _reportAction;

        /// <summary>
        /// Set the action that shows the status.
        /// </summary>
        public static void SetReportAction(Action<string> reportAction)
        {
            _reportAction = reportAction;
        }

        /// <summary>
        /// Report a status.
        /// </summary>
        public static void Update(string status)
        {
            Action<string> reportAction = _reportAction;
            if (null != reportAction)
            {
                reportAction(status);
            }
        }

        /// <summary>
        /// Report a status built from a format and its arguments.
        /// </summary>
        public static void Update(string format, params object[] args)
        {
            Update(string.Format(format, args));
        }
    }
}
