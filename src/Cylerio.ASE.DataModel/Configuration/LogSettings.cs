using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Configuration
{
    /// <summary>
    /// Log Settings - xml element
    /// </summary>
    [ComVisible(false)]
    public class LogSettings
    {
        /// <summary>
        /// log email
        /// </summary>
        public bool LogEmail { get; set; }

        /// <summary>
        /// log sms
        /// </summary>
        public bool LogSms { get; set; }

        /// <summary>
        /// log XML messages
        /// </summary>
        public bool LogXmlMessages { get; set; }

        /// <summary>
        /// Unlike the other settings classes, these values have no range checks. Zero and negative
        /// numbers are stored as given.
        /// </summary>
        public int LevelFilter { get; set; }
        public string KindFilter { get; set; }
        public int DeleteTimeInterval { get; set; }
        public int DeleteNumberOfRecords { get; set; }
    }
}
