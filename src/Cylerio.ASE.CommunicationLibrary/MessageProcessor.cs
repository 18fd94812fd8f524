/*
 * Exchanges XML messages over a NetworkStream using two background threads. The reader thread
 * decodes incoming bytes as UTF-8 into a text buffer, cuts out each complete <XML ...> element,
 * whether self-closing or ended by </XML> outside CDATA sections, and queues its text. The worker
 * thread turns queued texts into Message objects, caches them by MessageId for up to a minute and
 * raises MessageReceived for each id not already cached. Send only writes; SendAndWaitForAnswer
 * also polls the cache until an entry with the request's MessageId appears or the timeout passes.
 * The threads and public members share the queue, the cache and the stream reference under
 * syncObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Communication;
using System.Runtime.InteropServices;
using Cylerio.CommonLibrary.EventArgsCollection;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.CommunicationLibrary
{
    [ComVisible(false)]
    public class MessageProcessor
    {
        /// <summary>
        /// Milliseconds: the default and fallback answer timeout and the fixed lifetime of cached
        /// incoming messages.
        /// </summary>
        private const int cacheTime = 60000;

        private readonly Thread _tcpReaderThread;
        private readonly Thread _messageWorkerThread;

        /// <summary>
        /// Each thread pass copies this under syncObject, so assigning NetworkStream takes effect
        /// on the next read or write, and null idles both threads without ending them.
        /// </summary>
        protected NetworkStream _networkStream;

        private readonly object syncObject;
        /// <summary>
        /// Only the reader thread sets this, false on entry and true when its loop ends; Dispose
        /// waits on it.
        /// </summary>
        private bool threadStopped = true;

        /// <summary>
        /// Complete XML texts cut from the stream, waiting for the worker thread.
        /// </summary>
        private readonly Queue<string> _incomingXmlMessageList;
        /// <summary>
        /// Parsed messages keyed by MessageId, each with its arrival tick; answers are taken from
        /// here and stale entries purged.
        /// </summary>
        private readonly Dictionary<string, IncomingMessage> _incomingMessageList;

        /// <summary>
        /// Set by Dispose; each thread loop ends when it next checks it.
        /// </summary>
        protected bool stopThread;

        public event EventHandler<ItemEventArgs<Message>> MessageReceived;
        /// <summary>
        /// When true, WriteToPipe puts a framing prefix before each outgoing message.
        /// </summary>
        private readonly bool internalUse = true;
        private int timeOutAnswer = cacheTime;

        public int TimeOut
        {
            set
            {
                lock (syncObject)
                {
                    // Values under one second fall back to cacheTime, e.g. 500 becomes 60000 while
                    // 5000 stays 5000.
                    timeOutAnswer = value < 1000 ? cacheTime : value;
                }
            }
        }

        public NetworkStream NetworkStream
        {
            get
            {
                lock (syncObject)
                {
                    return _networkStream;
                }
            }
            set
            {
                lock (syncObject)
                {
                    if (_networkStream != value)
                    {
                        _networkStream = value;
                    }
                }
            }
        }

        #region MessageProcessor calls

        public MessageProcessor(bool internalUse)
            : this(internalUse, cacheTime)
        {
        }

        public MessageProcessor(bool internalUse, int timeOutAnswer)
            : this(internalUse, timeOutAnswer, true)
        {
        }

        /// <summary>
        /// The reader thread always starts here; the worker thread starts only when startProcessing
        /// is true, otherwise StartProcessing must be called or queued texts never become Messages
        /// or events.
        /// </summary>
        public MessageProcessor(bool internalUse, int timeOutAnswer, bool startProcessing)
        {
            this.timeOutAnswer = timeOutAnswer < 1000 ? cacheTime : timeOutAnswer;
            _incomingXmlMessageList = new Queue<string>();
            _incomingMessageList = new Dictionary<string, IncomingMessage>();
            syncObject = new object();

            _messageWorkerThread = new Thread(ProcessMessages)
                                       {
                                           IsBackground = true,
                                           Name = "MessageWorkerThread"
                                       };
            if (startProcessing) _messageWorkerThread.Start();

            this.internalUse = internalUse;
            _tcpReaderThread = new Thread(ReadFromStream)
                                   {
                                       IsBackground = true,
                                       Name = "TcpReaderThread"
                                   };
            _tcpReaderThread.Start();
        }

        public void StartProcessing()
        {
            // Thread.Start can run only once, so calling this after constructing with
            // startProcessing true, or calling it twice, throws ThreadStateException.
            _messageWorkerThread.Start();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public virtual void Dispose()
        {
            try
            {
                // Only the reader thread is waited for; the worker thread leaves its loop at its
                // own next check of stopThread.
                stopThread = true;
                while (!threadStopped) Thread.Sleep(1);

                lock (syncObject)
                {
                    foreach (var message in _incomingMessageList)
                    {
                        message.Value.Dispose();
                    }
                    _incomingMessageList.Clear();
                    _incomingXmlMessageList.Clear();
                    // The stream is only unreferenced, not closed, so whoever supplied it still
                    // owns closing it.
                    _networkStream = null;
                }
            } catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        public bool Send(Message message)
        {
            if (Constants.LogXmlMessages)
            {
                Logger.LogInformation(message.XmlMessage);
            }

            // Returns false when no stream is set or the write throws; nothing waits for an
            // answer.
            return WriteToPipe(message.XmlMessage);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA2219:DoNotRaiseExceptionsInExceptionClauses", MessageId = "System.Exception")]
        public Message SendAndWaitForAnswer(Message message)
        {
            IncomingMessage receivedMessage = null;
            int startTime = Environment.TickCount;

            if (Constants.LogXmlMessages)
            {
                Logger.LogInformation(message.XmlMessage);
            }

            if (WriteToPipe(message.XmlMessage))
            {
                while (true)
                {
                    // Elapsed time is the absolute TickCount difference; with the default 60000, a
                    // request sent at tick 1000 gives up once the tick passes 61000.
                    bool timedOut = Math.Abs(Environment.TickCount - startTime) > timeOutAnswer;
                    lock (syncObject)
                    {
                        // The answer is matched only by MessageId, so it must echo the request's
                        // id; an entry cached under that id before this call and still within
                        // cacheTime is returned too. Removing it stops later calls from taking it
                        // again.
                        _incomingMessageList.TryGetValue(message.MessageId, out receivedMessage);
                        if (receivedMessage != null)
                        {
                            _incomingMessageList.Remove(message.MessageId);
                        }
                    }
                    if (receivedMessage != null || timedOut)
                    {
                        if (timedOut)
                        {
                            Logger.LogInformation("Answer Timed Out " + message.MessageId + message.XmlMessage);
                        }
                        break;
                    }
                    // Polls every millisecond; the calling thread stays blocked until an answer
                    // arrives or the timeout passes.
                    Thread.Sleep(1);
                }
            }

            // null means the write failed or the wait timed out.
            if (receivedMessage != null)
            {
                return receivedMessage.message;
            }

            return null;
        }

        private void OnMessageReceived(ItemEventArgs<Message> args)
        {
            // Handlers run on the worker thread.
            if (MessageReceived != null) MessageReceived(this, args);
        }

        private bool WriteToPipe(string message)
        {
            var utf8 = new UTF8Encoding();
            try
            {
                NetworkStream localNetworkStream;
                // The reference is copied under the lock but written outside it, so a slow write
                // does not hold syncObject against the reader and worker threads.
                lock (syncObject)
                {
                    localNetworkStream = _networkStream;
                }
                
                if (localNetworkStream != null)
                {
                    byte[] messageRaw = utf8.GetBytes(message);
                    // The prefix is 'N' then 'P' from BitConverter, two bytes per char, followed
                    // by the four-byte UTF-8 byte count in machine byte order: a six-byte <XML/>
                    // goes out as eight prefix bytes plus six payload bytes. ReadFromStream does
                    // not parse such a prefix; it finds messages by searching the decoded text.
                    if (internalUse)
                    {
                        // number of bytes
                        int length = messageRaw.Length;

                        // protocol specifier: NP
                        byte[] specByte = BitConverter.GetBytes('N');
                        localNetworkStream.Write(specByte, 0, specByte.Length);
                        specByte = BitConverter.GetBytes('P');
                        localNetworkStream.Write(specByte, 0, specByte.Length);

                        byte[] sizebyte = BitConverter.GetBytes(length);
                        localNetworkStream.Write(sizebyte, 0, sizebyte.Length);
                    }
                    localNetworkStream.Write(messageRaw, 0, messageRaw.Length);
                    localNetworkStream.Flush();
                } else
                {
                    return false;
                }
            } catch (Exception exception)
            {
                // Write failures are logged and reported as false, never thrown to the caller.
                Logger.LogException(exception, false);
                return false;
            }

            return true;
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Math.Abs(System.Int32)")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ReadFromStream()
        {
            threadStopped = false;
            // Decoded text not yet turned into messages; it carries partial messages over from one
            // pass to the next.
            string messageBuffer = null;
            var enc = new UTF8Encoding();
            var receiveBuffer = new byte[4096];
            // One Decoder for the whole loop keeps a multi-byte UTF-8 character split across two
            // reads intact.
            var decoder = enc.GetDecoder();
            // Sized so a full 4096-byte read always fits after decoding.
            var receiveChars = new char[enc.GetMaxCharCount(4096)];
            // True once the buffer has been scanned with nothing new since; each read and each
            // extracted message set it false so the scan runs again.
            bool nextXml = true;
            // Tick of the last read, used to drop a buffer that stays incomplete longer than
            // timeOutAnswer.
            int beginTime = 0;
            while (!stopThread)
            {
                try
                {
                    NetworkStream localNetworkStream;
                    lock (syncObject)
                    {
                        localNetworkStream = _networkStream;
                    }

                    if (localNetworkStream != null && localNetworkStream.DataAvailable)
                    {
                        #region Read

                        beginTime = Environment.TickCount;
                        nextXml = false;

                        // empty the buffer
                        int index;
                        for (index = 0; index < 4096; index++) receiveBuffer[index] = 0;

                        // actually read
                        int readBytes = localNetworkStream.Read(receiveBuffer, 0, 4096);
                        messageBuffer += new string(receiveChars, 0, decoder.GetChars(receiveBuffer, 0, readBytes, receiveChars, 0));
                        // Keeps reading while the stream reports more data, so one pass gathers a
                        // burst that arrived in several packets.
                        while (localNetworkStream.DataAvailable)
                        {
                            readBytes = localNetworkStream.Read(receiveBuffer, 0, 4096);
                            if (readBytes > 0) messageBuffer += new string(receiveChars, 0, decoder.GetChars(receiveBuffer, 0, readBytes, receiveChars, 0));
                        }

                        #endregion
                    }

                    //convert to message
                    if (!string.IsNullOrEmpty(messageBuffer))
                    {
                        #region Get message

                        // Scans only after new data or a just-extracted message; otherwise the
                        // buffer is left to age toward the drop below.
                        if (!nextXml)
                        {
                            nextXml = true;

                            try
                            {
                                //search valid messages
                                bool continueCheck = false;                               
                                int offset = 0;
                                int xmlTagEnd = -1;
                                int xmlStart = -1;
                                do
                                {
                                    // The CDATA branch sets this false, which repeats the search
                                    // after a tag found inside a CDATA section.
                                    continueCheck = true;
                                    xmlStart = messageBuffer.IndexOf("<XML", offset);
                                    if (xmlStart < 0)
                                    {
                                        //No XML Tag: keep only the start of one that may still be arriving
                                        int lastTag = messageBuffer.LastIndexOf('<');
                                        // Example: a buffer ending in <XM keeps <XM to join the
                                        // next read, while abc<Y, or text with no '<', is emptied.
                                        messageBuffer = lastTag >= 0 && "<XML".StartsWith(messageBuffer.Substring(lastTag)) ? messageBuffer.Substring(lastTag) : "";
                                    } else
                                    {	//catch shall not search in the buffer from the beginning
                                        xmlTagEnd = messageBuffer.IndexOf(">",  xmlStart);
                                        if (xmlTagEnd >= 0)
                                        {
                                            // A -2 result sets xmlStart to -1, so nothing is cut
                                            // this pass and the buffer waits for the rest of the
                                            // CDATA section.
                                            int xmlTagInCData = CheckIfTagIsInCDataBlock(messageBuffer, offset, xmlStart);
                                            if (xmlTagInCData == 0)
                                            {
                                                // A '/' before '>' marks a self-closing root that is
                                                // a whole message; xmlStart = -1 skips the end-tag
                                                // search, and nextXml = false makes the next pass
                                                // scan the remainder.
                                                if (messageBuffer[xmlTagEnd - 1] == '/')
                                                {
                                                    //This is a short tag
                                                    messageBuffer = CreateMessage(messageBuffer, xmlStart, xmlTagEnd + 1);
                                                    nextXml = false;
                                                    xmlStart = -1;
                                                }
                                            } else if (xmlTagInCData == -1)
                                            {
                                                offset = xmlTagEnd +1;
                                                continueCheck = false;
                                            } else
                                            {
                                                xmlStart = -1;
                                            }
                                        }
                                    }
                                } while (!continueCheck);

                                if (xmlStart >= 0)
                                {
                                    continueCheck = false;
                                    int xmlEndStart = -1;

                                    offset = xmlTagEnd +1;
                                    while (!continueCheck)
                                    {
                                        continueCheck = true;
                                        // Searched from just after the start tag, so the first
                                        // </XML> outside a CDATA section closes the message.
                                        xmlEndStart = messageBuffer.IndexOf("</XML>", offset);
                                        if (xmlEndStart >= 0)
                                        {
                                            int xmlTagInCData = CheckIfTagIsInCDataBlock(messageBuffer, offset, xmlEndStart);
                                            if (xmlTagInCData != 0)
                                            {
                                                if (xmlTagInCData == -1)
                                                {
                                                    offset = xmlEndStart +1;
                                                    continueCheck = false;
                                                } else
                                                {
                                                    xmlStart = -1;
                                                    xmlEndStart = -1;
                                                }
                                            }
                                        }
                                    }

                                    if (xmlEndStart >= 0) //Create the message
                                    {
                                        // Six is the length of </XML>: for <XML a='1'>x</XML> the
                                        // start is 0, the closing tag sits at 12, and the message
                                        // spans 0 up to 18.
                                        messageBuffer = CreateMessage(messageBuffer, xmlStart, xmlEndStart + 6);
                                        nextXml = false;
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // A parse error throws away the whole buffer, including any
                                // partial message.
                                messageBuffer = "";
                                Logger.LogException(exception);
                            }

                        }
                        else if (Environment.TickCount - beginTime > timeOutAnswer)
                        {
                            // No complete message and no new data for longer than timeOutAnswer:
                            // the stale partial text is dropped.
                            messageBuffer = "";
                        }

                        #endregion
                    }

                    // The one-millisecond sleep keeps the polling loop from spinning a core.
                    Thread.Sleep(1);
                } catch (Exception exception)
                {
                    Logger.LogException(exception);
                    // After an unexpected error the loop pauses a second before trying again.
                    Thread.Sleep(1000);
                }
            }
            threadStopped = true;
        }

        /// <summary>
        /// Returns 0 when no CDATA section from startIndex opens before the tag, -1 when the tag
        /// lies inside one, and -2 when one opens before the tag but has no ]]&gt; yet. Example:
        /// for &lt;![CDATA[x]]&gt;&lt;XML/&gt; with startIndex 0 and the tag at 13, the section
        /// ends at 10, the search restarts at 11, finds no more CDATA and returns 0.
        /// </summary>
        private static int CheckIfTagIsInCDataBlock(string strBuffer, int startIndex, int endTagFirstChar)
        {
            int returnValue = 0;
            bool repeat = true;
            while (repeat)
            {
                repeat = false;
                int cDataStart = strBuffer.IndexOf("<![CDATA[", startIndex);

                if (cDataStart >= 0 && cDataStart < endTagFirstChar)
                {
                    int cDataEnd = strBuffer.IndexOf("]]>", cDataStart);

                    if (cDataEnd > 0)
                    {
                        if (cDataEnd < endTagFirstChar)
                        {
                            // The endtag is not within this data block, but within another one after this
                            startIndex = cDataEnd + 1;
                            repeat = true;
                        } else
                        {
                            // The endtag is within this data block
                            startIndex = cDataEnd + 1;
                            returnValue = -1;
                        }
                    } else
                    {
                        //Wrong formatted CDATA block somewhere in the string ..
                        //break all actions!
                        returnValue = -2;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Enqueues the text from xmlBegin up to xmlEnd as one message and returns what follows;
        /// everything before xmlEnd, including stray text ahead of the root, is dropped.
        /// </summary>
        private string CreateMessage(string strBuffer, int xmlBegin, int xmlEnd)
        {
            // check for xml declaration
            string xmlDirective = null;
            // Takes the first <?xml ... ?> in the whole buffer and keeps it only if it starts
            // before the root and ends before xmlEnd; e.g. <?xml version='1.0'?><XML/>rest
            // enqueues the declaration followed by <XML/> and returns rest.
            int index = strBuffer.IndexOf("<?xml");
            int endIndex = strBuffer.IndexOf("?>");

            if (endIndex >= 0)
                endIndex = endIndex + 2;
            if (index >= 0 && index < xmlBegin && endIndex < xmlEnd && index < endIndex)
            {
                //found directive
                xmlDirective = strBuffer.Substring(index, endIndex - index);
            }
            
            string messageFromBuffer = null;
            if (xmlBegin < xmlEnd)
                // found message
                messageFromBuffer = strBuffer.Substring(xmlBegin, xmlEnd - xmlBegin);
 
            // if directive was found, put it before message
            messageFromBuffer = xmlDirective + messageFromBuffer;

            //might be more than one message in the buffer
            if (!string.IsNullOrEmpty(messageFromBuffer))
            {
                lock (syncObject)
                {
                    _incomingXmlMessageList.Enqueue(messageFromBuffer);
                }
            }

            // only if found
            if (xmlEnd > 0)
                // return remaining buffer
                return strBuffer.Remove(0, xmlEnd);
            
            return strBuffer;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Int32.TryParse(System.String,System.Int32@)")]
        private void ProcessMessages()
        {
            // Reused each pass to collect expired keys, since a Dictionary cannot be changed while
            // it is being enumerated.
            var removeKeys = new List<string>();
            while (!stopThread)
            {
                try
                {
                    string message = null;
                    // One queued text per pass, taken under the lock and parsed outside it.
                    lock (syncObject)
                    {
                        if (_incomingXmlMessageList.Count > 0)
                        {
                            //get element from List
                            message = _incomingXmlMessageList.Dequeue();
                        }
                    }

                    if (!string.IsNullOrEmpty(message))
                    {
                        // Message parses the text; its MessageId becomes the cache key.
                        var xml = new Message(message);
                        if (Constants.LogXmlMessages)
                        {
                            Logger.LogInformation(xml.XmlMessage);
                        }
                        
                        IncomingMessage incomingMessage;
                        lock (syncObject)
                        {
                            _incomingMessageList.TryGetValue(xml.MessageId, out incomingMessage);
                        }

                        // A message whose id is already cached is dropped without an event, so a
                        // repeated id within cacheTime is ignored.
                        if (incomingMessage == null)
                        {
                            lock (syncObject)
                            {
                                //new answer, enqueue for owner
                                _incomingMessageList[xml.MessageId] = new IncomingMessage(xml, Environment.TickCount);
                            }
                            // Raised after the lock is released; a SendAndWaitForAnswer polling
                            // for this id takes the entry from the cache whatever the handlers do.
                            OnMessageReceived(new ItemEventArgs<Message>(xml));
                        }
                    }

                    removeKeys.Clear();
                    lock (syncObject)
                    {
                        foreach (var incomingMessage in _incomingMessageList)
                        {
                            // Entries older than cacheTime, not timeOutAnswer, are purged whether
                            // or not anyone asked for them.
                            if (incomingMessage.Value != null &&
                                Math.Abs(Environment.TickCount - incomingMessage.Value.incomingTime) >
                                cacheTime)
                                removeKeys.Add(incomingMessage.Key);
                        }
                        foreach (var removeKey in removeKeys)
                        {
                            _incomingMessageList.Remove(removeKey);
                        }
                    }

                    Thread.Sleep(1);
                } catch (Exception exception)
                {
                    Logger.LogException(exception);
                    Thread.Sleep(1000);
                }
            }
        }

        #endregion MessageProcessor calls

        /// <summary>
        /// Cache entry pairing a received Message with the TickCount at which the worker stored it.
        /// </summary>
        private class IncomingMessage
        {
            public Message message;
            public readonly int incomingTime;

            public IncomingMessage(Message message, int incomingTime)
            {
                this.message = message;
                this.incomingTime = incomingTime;
            }

            /// <summary>
            /// Only clears the reference; the class does not implement IDisposable.
            /// </summary>
            public void Dispose()
            {
                message = null;
            }
        }
    }
}
