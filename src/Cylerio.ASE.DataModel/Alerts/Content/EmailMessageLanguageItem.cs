/*
 * Holds one language's e-mail subject and body and supplies them to the language-item base: the
 * subject gets the caller's prefix, and the body is returned as stored whatever template is
 * passed. The SMS, smartphone and tweet builders all yield null, so this content feeds only e-mail
 * output. Deserialize and SerializeProperties move the subject and body to and from XML, with the
 * body in a CDATA section.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Content
{
    /// <summary>
    /// The subject and body of an e-mail message in one language
    /// </summary>
    [ComVisible(false)]
    public class EmailMessageLanguageItem : LanguageItemBase
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailMessageLanguageItem()
        {
        }

        public EmailMessageLanguageItem(string countryCode, string languageCode, string subject, string body)
        {
            CountryCode = countryCode;
            LanguageCode = languageCode;
            Subject = subject;
            Body = body;
        }

        public override string TweetId
        {
            get { return null; }
        }

        public override string BuildSmsMessage()
        {
            return null;
        }

        public override string BuildSmartphoneMessage(SmartphoneKind kind, SmartphoneConfigSettings smartphoneConfigSettings)
        {
            return null;
        }

        protected override string GetBody(string template)
        {
            return Body;
        }

        /// <summary>
        /// The kind is not used. Example: prefix "URGENT" and subject "Fire" give "URGENT Fire"; a
        /// null prefix gives " Fire", which is trimmed to "Fire".
        /// </summary>
        protected override string GetSubject(string prefix, MessageType kind)
        {
            return (prefix + " " + Subject).Trim();
        }

        /// <summary>
        /// Reads until the reader ends, remembering the last element name; text or CDATA under
        /// CountryCode, LanguageCode, Subject or Body sets that property. Other text is ignored,
        /// and absent tags leave their properties unchanged. An exception on one node is logged,
        /// and reading goes on with the next node.
        /// </summary>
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
                    }
                    else if (xmlReader.NodeType == XmlNodeType.CDATA || xmlReader.NodeType == XmlNodeType.Text)
                    {
                        switch (currentTag)
                        {
                            case "CountryCode":
                                CountryCode = xmlReader.Value;
                                break;
                            case "LanguageCode":
                                LanguageCode = xmlReader.Value;
                                break;
                            case "Subject":
                                Subject = xmlReader.Value;
                                break;
                            case "Body":
                                Body = xmlReader.Value;
                                break;
                        }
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
            writer.WriteElementString("Subject", Subject);
            writer.WriteStartElement("Body");
            // CDATA keeps markup in the body unescaped; Deserialize accepts both CDATA and text
            // nodes, so either form reads back.
            writer.WriteCData(Body);
            writer.WriteEndElement();
        }
    }
}
