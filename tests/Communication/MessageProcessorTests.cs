/*
 * Tests of MessageProcessor over a real loopback TCP pair and of
 * TcpConnectionHelper.TestConnection. The constructor connects a client socket to a listener and
 * accepts the server side. Each test attaches MessageProcessors to the two streams: one writes raw
 * bytes or messages, the other collects the messages it parses. Reader tests write chunks that
 * split messages, CDATA and multi-byte characters across reads. They check the messages that come
 * out.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Cylerio.ASE.CommunicationLibrary;
using Cylerio.ASE.DataModel.Communication;
using Xunit;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Communication
{
    /// <summary>
    /// xUnit builds a new instance per test and calls Dispose after it, so each test gets its own
    /// connected pair.
    /// </summary>
    public class MessageProcessorTests : IDisposable
    {
        private readonly TcpListener listener;
        private readonly TcpClient client;
        private readonly TcpClient server;

        /// <summary>
        /// Connect completes against the listener's backlog before AcceptTcpClient, so both can run
        /// on one thread in this order.
        /// </summary>
        public MessageProcessorTests()
        {
            listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 0);
            listener.Start();
            client = new TcpClient();
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            server = listener.AcceptTcpClient();
        }

        public void Dispose()
        {
            client.Close();
            server.Close();
            listener.Stop();
        }

        [Fact]
        public void SendAndWaitForAnswerReturnsTheAnswerWithTheSameMessageId()
        {
            var serverSide = new MessageProcessor(false) { NetworkStream = server.GetStream() };
            serverSide.MessageReceived += (sender, e) =>
            {
                // An unrelated Ping with another MessageId is sent first. SendAndWaitForAnswer
                // must skip it and return only the answer whose MessageId matches.
                serverSide.Send(new Message("-", "other", "<XML ServerId=\"-\" MessageId=\"other\"><Ping /></XML>"));
                serverSide.Send(new StandardAnswerMessage("-", e.Item.MessageId, e.Item.MessageType + "Answer"));
            };
            var clientSide = new MessageProcessor(false) { NetworkStream = client.GetStream() };

            var messageId = Message.GenerateMessageId();
            var request = new Message("gui", messageId, Message.CreateMessageElement("gui", messageId, "GetDomains").OwnerDocument.InnerXml);
            Message answer = clientSide.SendAndWaitForAnswer(request);

            Assert.NotNull(answer);
            Assert.Equal(request.MessageId, answer.MessageId);
            Assert.Equal("GetDomainsAnswer", answer.MessageType);
            serverSide.Dispose();
            clientSide.Dispose();
        }

        /// <summary>
        /// Reads with a MessageProcessor on the server stream while the byte chunks are written raw
        /// to the client stream. It returns once at least the expected number of messages has
        /// arrived.
        /// </summary>
        private List<Message> Receive(int expected, params byte[][] writes)
        {
            var received = new List<Message>();
            var reader = new MessageProcessor(false) { NetworkStream = server.GetStream() };
            reader.MessageReceived += (sender, e) => { lock (received) received.Add(e.Item); };
            foreach (var bytes in writes)
            {
                client.GetStream().Write(bytes, 0, bytes.Length);
                // The pause lets the reader receive each chunk as a separate read, so the chunk
                // boundaries become read boundaries.
                Thread.Sleep(100);
            }
            Wire.WaitUntil(() => { lock (received) return received.Count >= expected; });
            reader.Dispose();
            return received;
        }

        private static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        [Fact]
        public void ReaderSplitsTheStreamIntoMessages()
        {
            // a message split across reads, then two messages in one read
            // and a read that ends in the first characters of the next opening tag
            var received = Receive(4, Utf8("<XML MessageId=\"1\"><A>te"), Utf8("xt</A></XML>"),
                                   Utf8("<XML MessageId=\"2\"><B/></XML><XML MessageId=\"3\"><C/></XML><XM"), Utf8("L MessageId=\"4\"><D/></XML>"));
            // All four messages arrive in order. That includes one split mid-text, two in one
            // read, and one whose opening tag starts at the end of a read.
            Assert.Equal(new[] { "1", "2", "3", "4" }, received.ConvertAll(m => m.MessageId));
            Assert.Equal("A", received[0].MessageType);
            Assert.Equal("C", received[2].MessageType);
        }

        [Fact]
        public void ReaderSkipsAnEndTagInsideCDataAndTakesAShortTag()
        {
            // The CDATA contains "</XML>" and "?>", neither of which may end the message. The
            // second message is a self-closing tag.
            var received = Receive(2, Utf8("<XML MessageId=\"1\"><A><![CDATA[x</XML>y?>]]></A></XML>"),
                                   Utf8("<XML MessageId=\"2\" />"));
            Assert.Equal(2, received.Count);
            Assert.Equal("x</XML>y?>", received[0].GetMessageElement().InnerText);
            Assert.Equal("2", received[1].MessageId);
        }

        [Fact]
        public void ReaderKeepsACharacterSplitAcrossTwoReads()
        {
            // the odd prefix puts a two-byte 'ä' across the 4,096-byte read
            var text = "x" + new string('ä', 4500);
            // 'ä' takes two bytes in UTF-8, so the decoded text must equal the original with no
            // broken character.
            var received = Receive(1, Utf8("<XML MessageId=\"1\"><A>" + text + "</A></XML>"));
            Assert.Equal(text, received[0].GetMessageElement().InnerText);
        }

        [Fact]
        public void InternalUseWritesAndReadsTheNpLengthHeader()
        {
            // Passing true on both sides switches to the length-header framing.
            var writer = new MessageProcessor(true) { NetworkStream = client.GetStream() };
            var received = new List<Message>();
            var reader = new MessageProcessor(true) { NetworkStream = server.GetStream() };
            reader.MessageReceived += (sender, e) => { lock (received) received.Add(e.Item); };

            // 5000 characters make the message longer than one 4,096-byte read.
            var xml = "<XML MessageId=\"7\"><Text>" + new string('x', 5000) + "</Text></XML>";
            Assert.True(writer.Send(new Message("-", "7", xml)));
            Wire.WaitUntil(() => { lock (received) return received.Count > 0; });

            Assert.Single(received);
            Assert.Equal(5000, received[0].GetMessageElement().InnerText.Length);
            writer.Dispose();
            reader.Dispose();
        }

        [Fact]
        public void TestConnectionTellsAListenerFromAClosedPort()
        {
            string result;
            // The fixture's own listener is open, so the test connects and reports the success
            // text.
            Assert.True(TcpConnectionHelper.TestConnection((IPEndPoint)listener.LocalEndpoint, out result));
            Assert.Equal("Connected to the service", result);

            // Starting and then stopping a listener yields a port that is known to have no
            // listener.
            var closed = new TcpListener(IPAddress.Parse("127.0.0.1"), 0);
            closed.Start();
            var closedEndPoint = (IPEndPoint)closed.LocalEndpoint;
            closed.Stop();
            Assert.False(TcpConnectionHelper.TestConnection(closedEndPoint, out result));
            Assert.StartsWith("Could not connect to the service: 127.0.0.1:" + closedEndPoint.Port, result);
            // The overload without the out parameter returns its text wrapped in a status tag.
            Assert.StartsWith("<status>Could not connect", TcpConnectionHelper.TestConnection(closedEndPoint));
        }
    }
}
