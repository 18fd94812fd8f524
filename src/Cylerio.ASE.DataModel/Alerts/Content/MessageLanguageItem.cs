/*
 * Holds one language's message as an ordered list of body items and derives every output from it.
 * The SMS text joins all items, the smartphone text and the subject use only the first item, and
 * the body fills a template with the whole list. Serialization wraps each item in an Item element;
 * Deserialize hands each Item subtree to MessageBodyItem and takes the country and language codes
 * from text nodes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Content
{
    /// <summary>
    /// The content of a message server message in one language: its items (a newsletter has several)
    /// </summary>
    [ComVisible(false)]
    public class MessageLanguageItem : LanguageItemBase, IMessageLanguageItemExternal
    {
        private const string ItemTag = "Item";

        /// <summary>
        /// Readonly and created with the object, so the list is never null; callers change its
        /// contents through MessageBodyItemList.
        /// </summary>
        private readonly List<MessageBodyItem> _messageBodyItemList = new List<MessageBodyItem>();

        public List<MessageBodyItem> MessageBodyItemList
        {
            get { return _messageBodyItemList; }
        }

        public override string TweetId
        {
            get { return null; }
        }

        public override string BuildSmsMessage()
        {
            // Each item becomes Title, Description and Link joined by spaces and trimmed, then the
            // items are joined by one space; the result is also stored in OutputSms. Example:
            // ("Fire", "at dock", null) and ("Road closed", null, null) give "Fire at dock Road
            // closed". An empty list gives an empty string.
            OutputSms = String.Join(" ", _messageBodyItemList.ConvertAll(item => (item.Title + " " + item.Description + " " + item.Link).Trim())).Trim();
            return OutputSms;
        }

        public override string BuildSmartphoneMessage(SmartphoneKind kind, SmartphoneConfigSettings smartphoneConfigSettings)
        {
            // With no items there is no smartphone message; when there are several, only the first
            // is used.
            if (_messageBodyItemList.Count == 0)
                return null;
            MessageBodyItem item = _messageBodyItemList[0];
            return CreateSmartphoneMessage(item.Title + " " + item.Description, kind, smartphoneConfigSettings);
        }

        protected override string GetBody(string template)
        {
            return CreateBodyFromTemplate(template, _messageBodyItemList);
        }

        protected override string GetSubject(string prefix, MessageType kind)
        {
            string title = _messageBodyItemList.Count > 0 ? _messageBodyItemList[0].Title : null;
            return (prefix + " " + title).Trim();
        }

        public override void Deserialize(XmlReader xmlReader)
        {
            string currentTag = null;
            while (xmlReader.Read())
            {
                try
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        currentTag = xmlReader.Name;
                        if (currentTag == ItemTag)
                        {
                            // Items are appended, so deserializing into an object that already has
                            // items keeps the old ones ahead of the new ones.
                            _messageBodyItemList.Add(MessageBodyItem.Deserialize(xmlReader.ReadSubtree()));
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.CDATA || xmlReader.NodeType == XmlNodeType.Text)
                    {
                        if (currentTag == "CountryCode") CountryCode = xmlReader.Value;
                        if (currentTag == "LanguageCode") LanguageCode = xmlReader.Value;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            }
        }

        protected override void SerializeProperties(XmlWriter writer)
        {
            foreach (MessageBodyItem item in _messageBodyItemList)
            {
                writer.WriteStartElement(ItemTag);
                item.Serialize(ref writer, true);
                writer.WriteEndElement();
            }
        }
    }
}
