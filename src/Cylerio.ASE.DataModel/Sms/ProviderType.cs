/*
 * SMS gateway providers. Unknown comes first, so it is the zero default.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Sms
{
    [ComVisible(false)]
    public enum ProviderType
    {
        Unknown,
        CM,
        Mollie,
        CSoft,
        MessageBird
    }
}
