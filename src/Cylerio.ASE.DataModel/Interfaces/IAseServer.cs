/*
 * An identified ASE server entry: its name, IP address and listening port.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IAseServer : IId_Object
    {
        string ServerName { get; set; }
        string IpAddress { get; set; }
        int ServerPort { get; set; }
    }
}
