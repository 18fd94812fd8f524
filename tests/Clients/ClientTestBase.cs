using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Cylerio.ASE.CommunicationLibrary.Clients;
using Cylerio.ASE.Stubs;
using Xunit;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Clients
{
    /// <summary>A GuiInterfaceClient connected to an ASE server stand-in of its own on a free loopback port</summary>
    public abstract class ClientTestBase : IDisposable
    {
        protected readonly AseServerStandIn StandIn = new AseServerStandIn();
        protected readonly IPEndPoint EndPoint;
        protected readonly GuiInterfaceClient Client;

        protected ClientTestBase()
        {
            // Port 0 lets Start bind a free port and return its number.
            EndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), StandIn.Start(IPAddress.Parse("127.0.0.1"), 0));
            Client = new GuiInterfaceClient(new[] { EndPoint }, "gui", 5000, 3);
            Assert.True(Client.Connect());
        }

        protected static void WaitUntil(Func<bool> done)
        {
            Wire.WaitUntil(done);
        }

        public virtual void Dispose()
        {
            Thread.Sleep(200);
            Client.Dispose();
            StandIn.Stop();
            Assert.Equal(0, StandIn.UnknownMessages);
        }
    }
}
