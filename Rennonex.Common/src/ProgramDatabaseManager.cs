using System;
using System.Diagnostics;
using System.Linq;
using Rennonex.Debug;

namespace Rennonex.Common
{
    /// <summary>
    /// Reads source line numbers of exceptions from the program database (pdb) files.
    /// </summary>
    public static class ProgramDatabaseManager
    {
        /// <summary>Returns the line of the innermost frame that has one, or -1 without pdb data.</summary>
        public static int GetLineNumberFromException(Exception exception)
        {
            var frame = new StackTrace(exception, true).GetFrames()?.FirstOrDefault(f => f.GetFileLineNumber() > 0);
            return frame?.GetFileLineNumber() ?? -1;
        }

        public static Exception WithLineNumber(this Exception exception)
        {
            var lineNumber = GetLineNumberFromException(exception);
            return lineNumber > -1 ? exception.WithData("ln", lineNumber) : exception;
        }

        public static Exception WithData(this Exception exception, string key, object value)
        {
            exception.Data[key] = value;
            return exception;
        }
    }

    public static class Logger
    {
        public static void LogEvent(string message, Exception exception) => Log.Error(message, exception);
    }
}
