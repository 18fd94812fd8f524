/*
 * Represents an alert message of one kind (SMS, email, newsletter or smartphone) tied to a site,
 * layered on AlertMessageBase. A caller creates a language item, fills it and adds it; adding
 * replaces any item for the same country and language. SerializeObject then writes the message
 * with its language items and optional GIS block. Deserialize only captures the raw outer XML of
 * the message element, while the two ReadXml overrides handle the site, kind and language item
 * elements. Each Build override forwards to the base builder only when Kind matches that channel,
 * so one message produces output for its own channel only.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Alerts.Content;
using Cylerio.ASE.DataModel.Alerts.Location;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    [ComVisible(false)]
    public class Message : AlertMessageBase, IMessage
    {
        public int SiteId { get; set; }
        public MessageType Kind { get; set; }

        /// <summary>
        /// Program is set to MS in both constructors. This one leaves SiteId at 0 and Kind at the
        /// enum's default value.
        /// </summary>
        public Message()
        {
            Program = ProgramType.MS;
        }

        public Message(int msDomainId, string messageId, int siteId, MessageType kind)
            : base(msDomainId, messageId)
        {
            SiteId = siteId;
            Kind = kind;
            Program = ProgramType.MS;
        }

        /// <summary>
        /// Only builds the item. It is not stored until it is passed to AddLanguageItem.
        /// </summary>
        public IMessageLanguageItemExternal CreateLanguageItem(string countryCode, string languageCode)
        {
            var messageLanguageItem = new MessageLanguageItem
                {
                    CountryCode = countryCode,
                    LanguageCode = languageCode
                };
            return messageLanguageItem;
        }

        public bool AddLanguageItem(IMessageLanguageItemExternal languageItem)
        {
            // The cast throws InvalidCastException for any other IMessageLanguageItemExternal
            // implementation. An existing item with the same country and language code is removed
            // first, so at most one item per pair is kept. The result is always true.
            var item = (MessageLanguageItem)languageItem;
            var oldItem = GetLanguageItem(item.CountryCode, item.LanguageCode);
            if (oldItem != null)
            {
                LanguageItemList.Remove(oldItem);
            }
            LanguageItemList.Add(item);
            return true;
        }

        public bool SetGisInformation(IGis gisInformation)
        {
            // The as-cast sets GisItem to null when the argument is not a Gis, which also clears
            // any earlier value. The method still returns true.
            GisItem = gisInformation as Gis;
            return true;
        }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            // Writes one Message element with the id as an attribute, then the scalar fields, each
            // language item and the GIS block. An exception is logged and swallowed and can leave
            // the element unclosed.
            try
            {
                xmlWriter.WriteStartElement(TagLibrary.MessageTag);
                xmlWriter.WriteAttributeString(TagLibrary.IdTag, MessageId);
                xmlWriter.WriteElementString("DomainId", MsDomainId.ToString());
                xmlWriter.WriteElementString(TagLibrary.SiteIdTag, SiteId.ToString());

                string kind = MessageTypeConvertor.ToString(Kind);
                xmlWriter.WriteElementString("Kind", kind);

                xmlWriter.WriteElementString(TagLibrary.SmsAccountIdTag, SmsAccountId.ToString());
                xmlWriter.WriteElementString("SmsAccountFrom", SmsAccountFrom);

                foreach (MessageLanguageItem messageLanguageItem in LanguageItemList)
                {
                    messageLanguageItem.Serialize(xmlWriter);
                }

                if (GisItem != null)
                {
                    GisItem.Serialize(ref xmlWriter);
                }

                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static Message Deserialize(XmlReader reader)
        {
            Message message = null;
            try
            {
                // Reads to the end of the reader. ReadOuterXml consumes the whole Message element,
                // so a later Message element replaces the earlier result. Null is returned when no
                // Message element is found.
                while (reader.Read())
                {
                    // An exception for one node is logged and reading continues with the next
                    // node.
                    try
                    {
                        switch (reader.Name)
                        {
                            case TagLibrary.MessageTag:
                                var xmlSource = reader.ReadOuterXml();
                                message = new Message
                                              {
                                                  XmlSource = xmlSource
                                              };
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            return message;
        }

        protected override void ReadXmlElement(XmlReader xmlReader)
        {
            var elementName = xmlReader.Name;
            switch (elementName)
            {
                // Each LanguageItem element is parsed from its own subtree and appended without
                // the duplicate check that AddLanguageItem applies.
                case TagLibrary.LanguageItemTag:
                    var messageLanguageItem = new MessageLanguageItem();
                    messageLanguageItem.Deserialize(xmlReader.ReadSubtree());
                    LanguageItemList.Add(messageLanguageItem);
                    break;
            }
        }

        protected override void ReadXmlElementInnerText(XmlReader xmlReader, string elementName)
        {
            switch (elementName)
            {
                case TagLibrary.SiteIdTag:
                    // XmlConvert.ToInt32 throws FormatException for non-integer text, and this
                    // method does not catch it.
                    SiteId = XmlConvert.ToInt32(xmlReader.Value);
                    break;
                case "Kind":
                    var kind = xmlReader.Value;
                    Kind = MessageTypeConvertor.ToEnum(kind);
                    break;
            }
        }

        public override void BuildSmsMessages()
        {
            if (Kind == MessageType.Sms)
            {
                base.BuildSmsMessages();
            }
        }

        public override void BuildEmailMessages(List<DomainEmailSettings> domainEmailSettings,
                                                 int? defaultDomainEmailSettingsId,
                                                 ConfigurationSettings configurationSettings)
        {
            // Both the Email and the Newsletter kinds go through the email builder, and Kind is
            // passed on to the base overload.
            if (Kind != MessageType.Email && Kind != MessageType.Newsletter)
            {
                return;
            }
            BuildEmailMessages(domainEmailSettings, defaultDomainEmailSettingsId, configurationSettings, Kind);
        }

        public override void BuildSmartphoneMessages(SmartphoneConfigSettings smartphoneConfigSettings)
        {
            if (Kind == MessageType.Smartphone)
            {
                base.BuildSmartphoneMessages(smartphoneConfigSettings);
            }
        }

        public override void ParseOutputs()
        {
            // Unlike the Build methods, all three outputs are parsed regardless of Kind.
            ParseOutput(OutputSms, OutputType.Sms);
            ParseOutput(OutputEmail, OutputType.Email);
            ParseOutput(OutputSmartphone, OutputType.Smartphone);
        }
    }
}
