/*
 * MessageList collects Message objects keyed by MessageId and writes them one after another into
 * an XmlWriter. AddMessage updates an existing message with the same id instead of adding a second
 * entry, and SerializeObject delegates each message's XML to Message.SerializeObject.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// external object for: message list
    /// </summary>
    [ComVisible(false)]
    public class MessageList : IMessageList
    {
        #region fields
        private readonly List<Message> _messageList = new List<Message>();
        #endregion

        #region properties
        /// <summary>
        /// list of messages
        /// </summary>
        public List<Message> MessageList1 { get { return _messageList; } } 
        #endregion

        #region AddMessage
        /// <summary>
        /// add a message to the messages in the list
        /// </summary>
        /// <param name="newIMessage"></param>
        /// <returns></returns>
        public bool AddMessage(IMessage newIMessage)
        {
            // Input that is not a Message is ignored, but the method still returns true.
            var newMessage = newIMessage as Message;
            if (newMessage != null)
            {
                foreach (var message in _messageList)
                {
                    // Adding id "A" twice keeps one entry: only DomainId, SiteId and Kind are
                    // copied from the newer message, and its other fields are dropped.
                    if (message.MessageId == newMessage.MessageId)
                    {
                        message.DomainId = newMessage.DomainId;
                        message.SiteId = newMessage.SiteId;
                        message.Kind = newMessage.Kind;
                        return true;
                    }
                }
                _messageList.Add(newMessage);
            }
            return true;
        }
        #endregion

        #region SerializeObject
        /// <summary>
        /// serialize message list
        /// </summary>
        /// <param name="xmlWriter">XmlWriter</param>
        public void SerializeObject(XmlWriter xmlWriter)
        {
            // An exception stops the loop, so the remaining messages are not written; it is
            // logged, not rethrown.
            try
            {
                foreach (var message in _messageList)
                {
                    message.SerializeObject(xmlWriter);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion
    }
}
