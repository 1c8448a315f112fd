using System;
using System.Text;
using System.IO;

namespace Soltemex.DroidBuilder.Common
{
    /// <summary>
    /// Log the error
    /// </summary>
    public static class ExceptionLogger
    {
        /// <summary>
        /// Log the exception to file
        /// </summary>
        /// <param name="ex"></param>
        public static void Log(Exception ex)
        {
            string logInfo = String.Format(
                "========={0}=========\r\n{1}\r\n\r\n",
                DateTime.Now.ToString(),
                ex.ToString());

            // Every call appends a block headed by the local time to error.log in the application
            // directory, in UTF-8.
            File.AppendAllText(Util.ApplicationDirectory + "\\error.log", logInfo, Encoding.UTF8);
        }
    }
}
