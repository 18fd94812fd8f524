/*
 * Configuration entry for one backup server whose endpoint is built on demand from the stored
 * address text and the port.
 */
#region

using System.Net;
using System.Runtime.InteropServices;

#endregion

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class AseBackupServer
    {
        public int Number { get; set; }
        public string ServerName { get; set; }
        public string IpAddress
        {
            get
            {
                return ipString;
            }
            set
            {
                ipString = value;
            }
        }
        public int Port { get; set; }

        public IPEndPoint IPEndPoint
        {
            get
            {
                IPAddress ip;
                if (string.IsNullOrEmpty(ipString) || !IPAddress.TryParse(ipString, out ip))
                {
                    return null;
                }
                return new IPEndPoint(ip, Port);
            }
        }

        private string ipString;
    }
}
