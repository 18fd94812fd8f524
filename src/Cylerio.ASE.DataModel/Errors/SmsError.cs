using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Errors
{
    /// <summary>
    /// Unlike EmailError, its constructor takes kind before message.
    /// </summary>
    [ComVisible(false)]
    public class SmsError : AddressError
    {
        /// <summary>
        /// Takes its arguments in the order of Error(id, kind, message)
        /// </summary>
        public SmsError(string id, string kind, string message) : base(id, message, kind)
        { }
    }
}
