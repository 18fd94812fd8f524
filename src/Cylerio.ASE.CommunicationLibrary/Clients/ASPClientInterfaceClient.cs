/*
 * Builds a client over the base interface client, passing the endpoints, server id and timeout on
 * to Initialize with fixed false and true flags.
 */
using System.Net;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommunicationLibrary.Clients
{
    [ComVisible(false)]
    public class ASPClientInterfaceClient : BaseInterfaceClient
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ASPClientInterfaceClient(IPEndPoint[] ipEndPoints, string serverId, int timeOut)
        {
            Initialize(ipEndPoints, false, serverId, timeOut, true);
        }
    }
}
