using System;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using Xunit;
using Message = Cylerio.ASE.DataModel.Communication.Message;

namespace Cylerio.ASE.CommunicationLibrary.Tests
{
    /// <summary>What the other side of the wire reads, and waiting for what a worker thread does</summary>
    internal static class Wire
    {
        /// <summary>The message element of the text that went over the wire</summary>
        internal static XmlElement Received(Message message)
        {
            // Rebuilding from XmlMessage parses the serialized text, just as the receiving side
            // would.
            return new Message(message.XmlMessage).GetMessageElement();
        }

        /// <summary>A reader over the whole text that went over the wire</summary>
        internal static XmlReader ReaderOf(Message message)
        {
            return new Message(message.XmlMessage).GetXmlReader();
        }

        /// <summary>
        /// Polls every 20 ms. The assert fails with "timed out" once the given seconds (30 by
        /// default) pass without done returning true.
        /// </summary>
        internal static void WaitUntil(Func<bool> done, int seconds = 30)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
