/*
 * Event data carrying one ISmtpServer, which is set at construction and readable only through
 * Server.
 */
using System;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.Emails;

namespace Cylerio.ASE.DataModel.EventArgs
{
    public class ISmtpServerEventArgs : System.EventArgs
    {
        readonly ISmtpServer server;

        public ISmtpServerEventArgs(ISmtpServer server)
        {
            this.server = server;
        }

        public ISmtpServer Server
        {
            get { return server; }
        }
    }
}
