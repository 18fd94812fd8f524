using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// class for count of outputs (email, sms, smartphone messages)
    /// </summary>
    [ComVisible(false)]
    public class CountOfOutputs
    {
        /// <summary>
        /// send
        /// </summary>
        public int Send { get; set; }

        /// <summary>
        /// failed
        /// </summary>
        public int Failed { get; set; }

        /// <summary>
        /// total
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// reset of Send and Failed
        /// </summary>
        public void Reset()
        {
            // Total is left as it is, so the overall count survives while Send and Failed start
            // again from zero.
            Send = 0;
            Failed = 0;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return string.Format("Total: {0}, Send: {1}, Failed: {2}", Total, Send, Failed);
        }
    }
}
