using System;
using System.IO;

namespace ROVIUtility
{
    /// <summary>Kinds of line in the debug log.</summary>
    public enum DebugLogType { Error }

    /// <summary>Kinds of line in the error log.</summary>
    public enum ErrorLogType { Error }

    /// <summary>
    /// Appends time-stamped lines to DebugLog.txt and ErrorLog.txt beside the exe.
    /// </summary>
    public static class Logs
    {
        private static readonly object logLock = new object();

        /// <summary>Appends a line to DebugLog.txt.</summary>
        public static void WriteDebugLog(string message, DebugLogType logType)
        {
            WriteLine("DebugLog.txt", message);
        }

        /// <summary>Appends a line to ErrorLog.txt.</summary>
        public static void WriteErrorLog(string message, ErrorLogType logType)
        {
            WriteLine("ErrorLog.txt", message);
        }

        private static void WriteLine(string fileName, string message)
        {
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
