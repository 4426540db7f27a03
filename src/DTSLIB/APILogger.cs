using System;
using System.IO;

namespace RALMEDEX.Utilities.Logging
{
    /// <summary>
    /// Appends log lines, each after a timestamp, to APILog.txt in the working directory.
    /// </summary>
    public static class APILogger
    {
        /// <summary>
        /// The lock only orders writers inside this process.
        /// </summary>
        private static readonly object _LogLock = new object();

        public static void LogString(string message)
        {
            // The lock keeps lines from concurrent callers from mixing within the file.
            lock (_LogLock)
            {
                File.AppendAllText("APILog.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
