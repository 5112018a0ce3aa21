/*
 * Formats each entry with the local time, the level and the text, sends it to the debug output in
 * every case and, when the level reaches LogFileLevel, appends it under a lock to LogFilePath;
 * both settings are public fields callers may change.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Obratia.Outrun.Utilities.Logging
{
    /// <summary>
    /// Writes log entries to the debug output and, from LogFileLevel up, to the log file.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Levels by rising severity; the other spellings are aliases of these.
        /// </summary>
        public enum LogLevel
        {
            trace = 0, Trace = trace, TRACE = trace, VERBOSE = trace,
            debug = 1, Debug = debug, DEBUG = debug, kDebug = debug,
            info = 2, Info = info, INFO = info,
            warning = 3, Warning = warning, WARNING = warning, Warn = warning, WARN = warning, warn = warning,
            error = 4, Error = error, ERROR = error,
            fatal = 5, FATAL = fatal, CRITICAL = fatal,
            off = 6
        }

        private static readonly object criticalSection = new object();

        public static LogLevel LogFileLevel = LogLevel.error;

        public static string LogFilePath = Path.Combine(Path.GetTempPath(), "Obratia.log");

        public static void Log(LogLevel level, object sender, string text)
        {
            Log(level, sender == null ? text : sender.GetType().Name + ": " + text);
        }

        public static void Log(LogLevel level, string text)
        {
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, level, text);
            System.Diagnostics.Debug.WriteLine(entry);
            // With the default error level a warning (3) goes only to the debug output while error
            // and fatal reach the file; off stops all file writes.
            if (LogFileLevel == LogLevel.off || level < LogFileLevel)
                return;
            try
            {
                // An IOException, such as the file being held open elsewhere, is dropped, so that
                // case does not reach the caller.
                lock (criticalSection) File.AppendAllText(LogFilePath, entry + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

        public static void DebugLog(string text)
        {
            Log(LogLevel.debug, text);
        }

        public static void LogWithStackTrace(LogLevel level, object sender, string text)
        {
            // Frame 1 skips this method, so the trace starts at the caller; true asks for file and
            // line where symbols allow.
            Log(level, sender, text + Environment.NewLine + new StackTrace(1, true));
        }

        public static void ClearLogfile()
        {
            lock (criticalSection) File.WriteAllText(LogFilePath, string.Empty);
        }
    }
}
