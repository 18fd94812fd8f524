/*
 * Alert holds an alert's target sites with per-channel send flags, its language items and optional
 * GIS data, on top of AlertMessageBase. Callers fill it through AddSite, CreateLanguageItem with
 * AddLanguageItem, and SetGisInformation, which replace entries keyed by site id or by country and
 * language code instead of duplicating them. SerializeObject writes domain, SMS account, sites,
 * language items and GIS into an element the caller has already opened. Deserialize only keeps the
 * raw XML of an Alert element in XmlSource, while the ReadXmlElement override rebuilds sites and
 * language items from Site and LanguageItem elements. BuildEmailMessages renders every language
 * item's mail once into OutputEmail, and ParseOutputs later parses it together with the SMS and
 * smartphone output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Alerts.Content;
using Cylerio.ASE.DataModel.Alerts.Location;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// external object for: alert
    /// </summary>
    [ComVisible(false)]
    public class Alert : AlertMessageBase, IAlert, INotifyPropertyChanged, IAlertExternal
    {
        /// <summary>
        /// external object: list of alert-sites
        /// </summary>
        readonly List<AlertSite> _alertSiteList;

        /// <summary>
        /// external object: list of alert-sites
        /// </summary>
        public IList<AlertSite> AlertSiteList { get { return _alertSiteList; } }

        /// <summary>
        /// Alert - weather warning, avalanche warning...
        /// </summary>
        public string Kind { get; set; }

        #region Ctor
        /// <summary>
        /// normal ctor
        /// </summary>
        public Alert()
        {
            // Both constructors set the program type and create the site list; the list field is
            // readonly, so it can only be created here, and AlertSiteList hands out this same
            // list.
            Program = ProgramType.AS;
            _alertSiteList = new List<AlertSite>();
        }

        /// <summary>
        /// normal ctor with MsDomainId and MessageId
        /// </summary>
        /// <param name="msDomainId">MsDomainId</param>
        /// <param name="messageId">MessageId</param>
        public Alert(int msDomainId, string messageId)
            : base(msDomainId, messageId)
        {
            // Same setup as the parameterless constructor, after the base constructor has received
            // the domain and message ids.
            Program = ProgramType.AS;
            _alertSiteList = new List<AlertSite>();
        }
        #endregion

        #region AddSite
        /// <summary>
        /// add site to list of alert sites
        /// </summary>
        /// <param name="id">site id</param>
        /// <param name="sendEmail">send email</param>
        /// <param name="sendSms">send sms</param>
        /// <param name="sendSmartphone">send smartphone message</param>
        /// <param name="sendSocialMedia">send twitter</param>
        /// <returns>true</returns>
        public bool AddSite(int id, bool sendEmail, bool sendSms, bool sendSmartphone, bool sendSocialMedia)
        {
            // update existing siteid
            foreach (AlertSite alertSite in _alertSiteList)
            {
                // Site ids are kept unique: a match has all four flags overwritten in place and
                // the method returns at once, so a second AddSite(5, ...) changes site 5 instead
                // of adding another entry.
                if (alertSite.ID == id)
                {
                    alertSite.SendEmail = sendEmail;
                    alertSite.SendSms = sendSms;
                    alertSite.SendSmartphone = sendSmartphone;
                    alertSite.SendSocialMedia = sendSocialMedia;
                    return true;
                }
            }

            // add new siteid
            _alertSiteList.Add(new AlertSite(id, sendEmail, sendSms, sendSmartphone, sendSocialMedia));

            // Neither branch can report failure, so the result is always true.
            return true;
        }
        #endregion

        #region SetGisInformation
        /// <summary>
        /// set GIS information
        /// </summary>
        /// <param name="gisInformation">Gis</param>
        /// <returns>true</returns>
        public bool SetGisInformation(IGis gisInformation)
        {
            // The as-cast yields null for any IGis that is not a Gis, which clears GisItem and
            // makes SerializeObject skip the GIS element, yet true is still returned.
            GisItem = gisInformation as Gis;
            return true;
        }
        #endregion

        #region CreateLanguageItem
        /// <summary>
        /// create external alert language item
        /// </summary>
        /// <param name="countryCode">countryCode</param>
        /// <param name="languageCode">languageCode</param>
        /// <returns>external alert language item</returns>
        public IAlertLanguageItemExternal CreateLanguageItem(string countryCode, string languageCode)
        {
            // The item is only created, not attached; it must be passed to AddLanguageItem before
            // SerializeObject or BuildEmailMessages will see it.
            var alertLanguageItem = new AlertLanguageItem
                                        {
                                            CountryCode = countryCode,
                                            LanguageCode = languageCode
                                        };
            return alertLanguageItem;
        }
        #endregion

        #region AddLanguageItem
        /// <summary>
        /// add external alert language item
        /// </summary>
        /// <param name="languageItem">external alert language item</param>
        /// <returns>true</returns>
        public bool AddLanguageItem(IAlertLanguageItemExternal languageItem)
        {
            // remove item if exists
            var item = (LanguageItemBase)languageItem;
            // The cast above throws InvalidCastException for input not derived from
            // LanguageItemBase. Removing an existing item with the same country and language code
            // first means re-adding a pair replaces the earlier item, and the new one goes to the
            // end of the list.
            var alertLanguageItem = GetLanguageItem(item.CountryCode, item.LanguageCode);
            if (alertLanguageItem != null)
            {
                LanguageItemList.Remove(alertLanguageItem);
            }

            // add item
            LanguageItemList.Add(item);

            return true;
        }
        #endregion

        #region Serialize
        /// <summary>
        /// serialize object
        /// </summary>
        /// <param name="xmlWriter">XmlWriter</param>
        public void SerializeObject(XmlWriter xmlWriter)
        {
            // Everything is written under one try, so an exception is logged and swallowed and the
            // writer keeps whatever was written up to that point.
            try
            {
                // The Id attribute has to come first, while the writer is still on the start
                // element opened by the caller; once child elements are written, attributes can no
                // longer be added to it.
                xmlWriter.WriteAttributeString("Id", MessageId);
                xmlWriter.WriteElementString("DomainId", MsDomainId.ToString());
                xmlWriter.WriteElementString("SmsAccountId", SmsAccountId.ToString());
                xmlWriter.WriteElementString("SmsAccountFrom", SmsAccountFrom);

                xmlWriter.WriteStartElement("Sites");
                foreach (var alertSite in _alertSiteList)
                {
                    alertSite.Serialize(ref xmlWriter);
                }
                xmlWriter.WriteEndElement();

                xmlWriter.WriteStartElement("Message");
                // The loop variable's explicit type casts every item to AlertLanguageItem, so an
                // item of another LanguageItemBase type throws here and ends up in the catch
                // below.
                foreach (AlertLanguageItem alertLanguageItem in LanguageItemList)
                {
                    alertLanguageItem.Serialize(xmlWriter);
                }
                xmlWriter.WriteEndElement();

                // The GIS element is optional and written only when GisItem is set.
                if (GisItem != null)
                {
                    GisItem.Serialize(ref xmlWriter);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// deserialize
        /// </summary>
        /// <param name="xmlReader">XmlReader</param>
        /// <returns>Alert</returns>
        public static Alert Deserialize(XmlReader xmlReader)
        {
            // Stays null, and is returned as null, when no Alert element is found.
            Alert alert = null;
            try
            {
                // The whole input is read; ReadOuterXml consumes the Alert element with its
                // children, and the object built from it holds only that raw text in XmlSource,
                // with no sites or language items filled in. If several Alert elements occur, the
                // last one wins.
                while (xmlReader.Read())
                {
                    // An exception on one node is logged and reading goes on with the next node.
                    try
                    {
                        string name = xmlReader.Name;
                        if (name != null && name == "Alert")
                        {
                            var xmlSource = xmlReader.ReadOuterXml();
                            alert = new Alert
                            {
                                XmlSource = xmlSource
                            };
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return alert;
        }

        #endregion

        #region BuildEmailMessages
        /// <summary>
        /// build email messages for all language items
        /// </summary>
        /// <param name="domainEmailSettings">DomainEmailSettings</param>
        /// <param name="defaultDomainEmailSettingsId">id to default email settings for domain</param>
        /// <param name="configurationSettings">global configuration settings</param>
        public override void BuildEmailMessages(List<DomainEmailSettings> domainEmailSettings, int? defaultDomainEmailSettingsId, ConfigurationSettings configurationSettings)
        {
            // Once OutputEmail is non-empty, later calls return without rebuilding, so changed
            // settings or language items have no effect until OutputEmail is cleared.
            if (!String.IsNullOrEmpty(OutputEmail))
            {
                return;
            }

            var sb = new StringBuilder();
            // Without an XML declaration the result is a bare element that can be stored in
            // OutputEmail and parsed later.
            var xmlWriterSettings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    OmitXmlDeclaration = true
                };

            using (var xmlWriter = XmlWriter.Create(sb, xmlWriterSettings))
            {
                // Result shape: the language items root holding one LanguageItem per item with
                // CountryCode, LanguageCode and, when a mail was built, Output and Subject.
                xmlWriter.WriteStartElement(TagLibrary.LanguageItemsTag);
                foreach (AlertLanguageItem alertLanguageItem in LanguageItemList)
                {
                    xmlWriter.WriteStartElement("LanguageItem");
                    xmlWriter.WriteElementString("CountryCode", alertLanguageItem.CountryCode);
                    xmlWriter.WriteElementString("LanguageCode", alertLanguageItem.LanguageCode);
                    // A null mail leaves a LanguageItem element with only its two codes.
                    MailMessage mailMessage = alertLanguageItem.BuildEmailMessage(domainEmailSettings, defaultDomainEmailSettingsId, configurationSettings);
                    if (mailMessage != null)
                    {
                        // The body is UTF-8 encoded and then Base64 written, so markup in the body
                        // cannot break the surrounding XML; a body of "Hi" becomes "SGk=".
                        byte[] bytes = Encoding.UTF8.GetBytes(mailMessage.Body);
                        xmlWriter.WriteElementString("Output", Convert.ToBase64String(bytes));
						xmlWriter.WriteElementString("Subject", mailMessage.Subject);
                        // The message is disposed only after both Body and Subject have been read;
                        // the subject is written as plain text.
                        mailMessage.Dispose();
                    }
                    xmlWriter.WriteEndElement();

                }

                xmlWriter.WriteEndElement();
            }

            // Read after the using block, because disposing the writer flushes it and only then
            // does the StringBuilder hold the complete text.
            OutputEmail = sb.ToString();
        }
        #endregion

        #region ReadXmlElement
        /// <summary>
        /// add alert sites or send flags or language item
        /// </summary>
        /// <param name="xmlReader">XmlReader</param>
        protected override void ReadXmlElement(XmlReader xmlReader)
        {
            // Only Site and LanguageItem elements are handled; any other element name is ignored
            // here.
            string name = xmlReader.Name;

            switch (name)
            {
                case "Site":
                    // ReadSubtree confines the nested parser to this one element. Unlike AddSite,
                    // the site is appended without checking for an existing id.
                    var alertSite = AlertSite.Deserialize(xmlReader.ReadSubtree());
                    // A null site is skipped, whereas a language item is always added, even when
                    // its Deserialize fills nothing.
                    if (alertSite != null)
                    {
                        AlertSiteList.Add(alertSite);
                    }
                    break;
                case "LanguageItem":
                    var alertLanguageItem = new AlertLanguageItem();
                    alertLanguageItem.Deserialize(xmlReader.ReadSubtree());
                    LanguageItemList.Add(alertLanguageItem);
                    break;
            }
        }
        #endregion

        #region ReadXmlElementInnerText
        /// <summary>
        /// must be implemented - but not used (action on xmlReader.CDATA or Tags.Text) could occur
        /// </summary>
        /// <param name="xmlReader">XmlReader</param>
        /// <param name="elementName">elementName</param>
        protected override void ReadXmlElementInnerText(XmlReader xmlReader, string elementName)
        {
        }
        #endregion

        #region ParseOutputs
        /// <summary>
        /// parse outputs - the strings are XML and must be parsed
        /// </summary>
        public override void ParseOutputs()
        {
            // Each of the three stored output strings is passed to ParseOutput with its channel;
            // OutputEmail is the XML built by BuildEmailMessages.
            ParseOutput(OutputSms, OutputType.Sms);
            ParseOutput(OutputEmail, OutputType.Email);
            ParseOutput(OutputSmartphone, OutputType.Smartphone);
        }
        #endregion
    }
}
