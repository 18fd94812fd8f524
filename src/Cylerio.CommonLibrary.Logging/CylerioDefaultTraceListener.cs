/*
 * Routes every TraceEvent overload into the plain-message one, which writes the event type and the
 * message as one line through DefaultTraceListener. Example: a Warning event with message "disk"
 * is written as "Warning:disk".
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Cylerio.CommonLibrary.Logging
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CylerioDefaultTraceListener : DefaultTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            TraceEvent(eventCache, source, eventType, id, string.Empty);
        }

        /// <summary>
        /// With args, the message is formatted using the invariant culture, so "{0} items" with 3
        /// becomes "3 items". With null args the format string is passed on unchanged.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (args != null)
            {
                TraceEvent(eventCache, source, eventType, id, String.Format(CultureInfo.InvariantCulture, format, args));
            }
            else
                TraceEvent(eventCache, source, eventType, id, format);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // With no Filter set, every event is written.
            if (Filter == null || Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
            {
                WriteLine(eventType.ToString() + ":" + message);
            }
        }
    }
}
