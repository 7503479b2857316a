using System;
using System.IO;
using System.Text;

namespace Rennonex.Debug
{
    /// <summary>
    /// Each level is a distinct bit, so levels can be combined into a flag set.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        Trace = 1,
        Debug = 2,
        Information = 4,
        Warning = 8,
        Error = 16,
        Fatal = 32
    }

    /// <summary>
    /// Appends timestamped lines to the log file that error reports attach (its tail).
    /// </summary>
    public static class Log
    {
        private static readonly object Locker = new object();

        /// <summary>
        /// FilePath can be changed at any time, because Write creates the folder again on each
        /// call.
        /// </summary>
        public static string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rennonex", "Log.txt");

        public static void Debug(string message) => Write(LogLevel.Debug, message, null);

        public static void Info(string message) => Write(LogLevel.Information, message, null);

        public static void Warning(string message, Exception exception = null) => Write(LogLevel.Warning, message, exception);

        public static void Error(string message, Exception exception = null) => Write(LogLevel.Error, message, exception);

        public static string FormatException(this Exception exception)
        {
            var sb = new StringBuilder();
            // Walks the InnerException chain from the outer exception inward, writing each level's
            // Data entries and stack trace.
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e != exception)
                    sb.AppendLine("--- Inner exception ---");
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
                foreach (var key in e.Data.Keys)
                    sb.AppendLine("  " + key + " = " + e.Data[key]);
                if (e.StackTrace != null)
                    sb.AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only IOException and UnauthorizedAccessException are swallowed, and the line is then
        /// lost. Any other exception reaches the caller.
        /// </summary>
        private static void Write(LogLevel level, string message, Exception exception)
        {
            var text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine;
            if (exception != null)
                text += exception.FormatException();
            try
            {
                // The lock orders writers within this process only.
                lock (Locker)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.AppendAllText(FilePath, text, Encoding.UTF8);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
