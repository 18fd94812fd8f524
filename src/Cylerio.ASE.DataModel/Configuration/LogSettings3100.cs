using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class LogSettings3100
    {
        public bool LogEmail { get; set; }
        public bool LogSms { get; set; }
        public bool LogXmlMessages { get; set; }
        public int LevelFilter { get; set; }
        public string KindFilter { get; set; }
        public int DeleteTimeInterval { get; set; }
        public int DeleteNumberOfRecords { get; set; }
    }
}
