/*
 * Tests of the client connection lifecycle. A call made while the client is disconnected connects
 * it again. StartConnecting reaches a bare listener and sends a StatusRequest. The ASP client
 * connects with only an outgoing side. ClientMessageProcessor reports connecting and disconnecting
 * through ConnectedToClient. Three tests use the shared Client and EndPoint from ClientTestBase;
 * the heartbeat test builds its own listener on a free port and a server-side MessageProcessor.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cylerio.ASE.CommunicationLibrary.Clients;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;
using Xunit;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Clients
{
    /// <summary>J1: connecting, reconnecting and the heartbeat</summary>
    public class ConnectionClientTests : ClientTestBase
    {
        [Fact]
        public void TheGuiClientReconnectsWhenACallFindsItDisconnected()
        {
            var connected = new List<bool>();
            // The handler adds under a lock because the event can be raised on a thread other than
            // the test's.
            Client.ConnectedToClient += (sender, e) => { lock (connected) connected.Add(e.Item); };
            Client.Disconnect();
            Assert.False(Client.IsConnected);
            // IsConnected was false just before, so a non-null result followed by IsConnected true
            // shows that GetGroups itself brought the connection back.
            Assert.NotNull(Client.GetGroups());
            Assert.True(Client.IsConnected);
            // The recorded events must include the false from Disconnect and must end with true
            // from the reconnect.
            Assert.Contains(false, connected);
            Assert.True(connected[connected.Count - 1]);
        }

        [Fact]
        public void StartConnectingConnectsAndSendsTheHeartbeat()
        {
            // Port 0 lets the operating system choose a free port; LocalEndpoint reports it once
            // Start has run.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 0);
            listener.Start();
            var client = new GuiInterfaceClient(new[] { (IPEndPoint)listener.LocalEndpoint }, "gui", 5000, 1);
            client.StartConnecting();
            // AcceptTcpClient blocks until the connection opened by StartConnecting arrives, so
            // StartConnecting has to come first.
            var server = new MessageProcessor(false) { NetworkStream = listener.AcceptTcpClient().GetStream() };
            var received = new List<string>();
            server.MessageReceived += (sender, e) => { lock (received) received.Add(e.Item.MessageType); };
            WaitUntil(() => client.IsConnected);
            // StatusRequest is the heartbeat; no request is sent to the client, so its arrival
            // comes from the client alone.
            WaitUntil(() => received.Contains("StatusRequest"));
            client.Dispose();
            server.Dispose();
            listener.Stop();
        }

        [Fact]
        public void TheAspClientSendsWithoutListening()
        {
            var aspClient = new ASPClientInterfaceClient(new[] { EndPoint }, "asp", 5000);
            Assert.True(aspClient.Connect());
            // A null incoming client means the ASP client does not listen for pushed messages.
            Assert.Null(aspClient.BaseIncomingMessagesClient);
            Assert.True(aspClient.BaseOutgoingMessagesClient.CreateDomain(new Domain(0, "South", 13)));
            // The domain created through the ASP client is read back through the shared Client,
            // which shows that both reach the same server.
            Assert.Equal("South", Client.GetDomains()[0].Name);
            aspClient.Dispose();
        }

        [Fact]
        public void TheClientMessageProcessorKnowsItsConnection()
        {
            var processor = new ClientMessageProcessor(false);
            var connected = new List<bool>();
            processor.ConnectedToClient += (sender, e) => connected.Add(e.Item);
            processor.Initialize(new[] { EndPoint }, false, "gui", 5000, false);
            Assert.True(processor.Connect());
            Assert.True(processor.IsConnected);
            var messageId = Message.GenerateMessageId();
            var answer = processor.SendAndWaitForAnswer(new Message("gui", messageId, Message.CreateMessageElement("gui", messageId, "GetDomains").OwnerDocument.InnerXml));
            Assert.Equal("GetDomains", answer.MessageType);
            processor.Disconnect();
            Assert.False(processor.IsConnected);
            // A true must come before the last false: the connect event precedes the event raised
            // by Disconnect.
            Assert.True(connected.IndexOf(true) < connected.LastIndexOf(false));
        }
    }
}
