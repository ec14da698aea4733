/*
 * Static logger that writes timestamped lines to one shared FileLogger. Each public overload picks
 * a Severity and funnels into Log, which drops any message whose severity is below
 * MinimalSeverityForLogging. The LoggerParams overloads log that object's ToString text. The
 * exception overloads append the exception's ToString, which includes its type, message and stack
 * trace.
 */
using System;

namespace GarvaRel.Shared
{
    public static class Logger
    {
        private static readonly FileLogger fileLogger = new FileLogger();

        /// <summary>
        /// Compared by the enum's order. Raising it silences everything below the new level for
        /// every caller, because it is static.
        /// </summary>
        public static Severity MinimalSeverityForLogging { get; set; } = Severity.Verbose;

        public static void Trace(string message)
        {
            Log(Severity.Trace, message);
        }

        public static void Verbose(string message)
        {
            Log(Severity.Verbose, message);
        }

        public static void Verbose(LoggerParams loggerParams)
        {
            Log(Severity.Verbose, loggerParams.ToString());
        }

        public static void Info(string message)
        {
            Log(Severity.Info, message);
        }

        public static void Info(LoggerParams loggerParams)
        {
            Log(Severity.Info, loggerParams.ToString());
        }

        public static void Warn(string message)
        {
            Log(Severity.Warn, message);
        }

        public static void Warn(LoggerParams loggerParams)
        {
            Log(Severity.Warn, loggerParams.ToString());
        }

        public static void Error(string message)
        {
            Log(Severity.Error, message);
        }

        public static void Error(string message, Exception exception)
        {
            Log(Severity.Error, message + " " + exception);
        }

        /// <summary>
        /// The single argument fills the {0} placeholder of format.
        /// </summary>
        public static void Error(string format, object arg)
        {
            Log(Severity.Error, string.Format(format, arg));
        }

        public static void Error(Exception exception)
        {
            Log(Severity.Error, exception.ToString());
        }

        public static void Error(LoggerParams loggerParams)
        {
            Log(Severity.Error, loggerParams.ToString());
        }

        private static void Log(Severity severity, string message)
        {
            if (severity < MinimalSeverityForLogging)
            {
                return;
            }
            // Writes local time with milliseconds, the severity name in brackets, the message and
            // then Environment.NewLine.
            fileLogger.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, severity, message, Environment.NewLine));
        }
    }
}
