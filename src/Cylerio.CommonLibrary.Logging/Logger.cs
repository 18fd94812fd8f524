/*
 * Static helpers that write exceptions, information and errors through System.Diagnostics.Trace,
 * so the output goes to whatever trace listeners the application has configured.
 */
using System;
using System.Diagnostics;

namespace Cylerio.CommonLibrary.Logging
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Logger
    {
        public static void LogException(Exception exception)
        {
            LogException(exception, true);
        }

        /// <summary>
        /// A null exception is ignored. With the stack trace, the full Exception.ToString text is
        /// written, including inner exceptions; otherwise only the message is written.
        /// </summary>
        public static void LogException(Exception exception, bool showStackTrace)
        {
            if (exception != null)
            {
                Trace.TraceError(showStackTrace ? exception.ToString() : exception.Message);
            }
        }

        public static void LogInformation(string message)
        {
            Trace.TraceInformation(message);
        }

        /// <summary>
        /// Prefixes the message with class and method: class Client, method Send and message
        /// "timeout" give "Client.Send: timeout".
        /// </summary>
        public static void LogInformation(string message, string className, string methodName)
        {
            LogInformation(className + "." + methodName + ": " + message);
        }

        public static void LogError(string message)
        {
            Trace.TraceError(message);
        }

        public static void LogError(string message, string className, string methodName)
        {
            LogError(className + "." + methodName + ": " + message);
        }
    }
}
