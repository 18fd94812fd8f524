/*
 * States of the server's database connection: not connected, connected, or no database present.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public enum DbStatus
    {
        NotConnected,
        Connected,
        NoDatabase
    }
}
