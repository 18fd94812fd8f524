/*
 * Holds one domain's three email settings objects (alert, newsletter and mail) with its country
 * and language codes, on top of the Id and Name from IdNameObject. SerializeObject writes them as
 * one element and lets each EmailSettings write its own nested block. DeSerializeObject fills an
 * existing instance from a reader and hands each nested block to EmailSettings through a subtree
 * reader. Both methods log and swallow exceptions rather than raising them.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using Cylerio.CommonLibrary.Logging;
using Cylerio.ASE.DataModel.DataObject;

namespace Cylerio.ASE.DataModel.DataObject
{
    /// <summary>
    /// Has settings for email
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DomainEmailSettings : IdNameObject 
    {
        /// <summary>
        /// Used as the element name when writing; DeSerializeObject does not check it and processes
        /// whatever elements the reader yields.
        /// </summary>
        public const string DomainEmailSettingsTag = "DomainEmailSettings";

        /// <summary>
        /// Gets or sets AlertEmailSettings
        /// </summary>
        public EmailSettings AlertEmailSettings
        {
            get
            {
                return _alertEmailSettings;
            }
            set
            {
                _alertEmailSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets NewsletterEmailSettings
        /// </summary>
        public EmailSettings NewsletterEmailSettings
        {
            get
            {
                return _newsletterEmailSettings;
            }
            set
            {
                _newsletterEmailSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets MailEmailSettings
        /// </summary>
        public EmailSettings MailEmailSettings
        {
            get
            {
                return _mailEmailSettings;
            }
            set
            {
                _mailEmailSettings = value;
            }
        }
         /// <summary>
        /// Gets or sets country code
        /// </summary>
        public string CountryCode {get;set;}

        /// <summary>
        /// Gets or sets language code
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="countryCode"></param>
        /// <param name="languageCode"></param>
        /// <param name="alertEmailSettings"></param>
        /// <param name="newsletterEmailSettings"></param>
        /// <param name="mailEmailSettings"></param>
        public DomainEmailSettings(int id, string name,
            string countryCode, string languageCode,
            EmailSettings alertEmailSettings,
            EmailSettings newsletterEmailSettings,
            EmailSettings mailEmailSettings)
            : base(id, name)
        {
            // The codes are stored as given, null included. A null settings argument is skipped,
            // so that field keeps the empty EmailSettings from its initializer.
            CountryCode = countryCode;
            LanguageCode = languageCode;
            if (alertEmailSettings != null)
                _alertEmailSettings = alertEmailSettings;
            
            if (mailEmailSettings != null)
                _mailEmailSettings=mailEmailSettings;
            
            if (newsletterEmailSettings != null)
                _newsletterEmailSettings = newsletterEmailSettings;
        }

        /// <summary>
        /// Leaves all three settings as new empty EmailSettings and both codes null, ready to be
        /// filled by DeSerializeObject.
        /// </summary>
        public DomainEmailSettings()
        {
        
        }

        #region Private
        /// <summary>
        /// These initializers make each settings object non-null from construction, but the public
        /// setters accept null, which is why SerializeObject checks each field before writing it.
        /// </summary>
        private EmailSettings _alertEmailSettings=new EmailSettings();
        private EmailSettings _newsletterEmailSettings=new EmailSettings();
        private EmailSettings _mailEmailSettings=new EmailSettings();
        #endregion

        /// <summary>
        /// Serialize the object
        /// </summary>
        /// <param name="writer"></param>
        public void SerializeObject(XmlWriter writer)
        {
            // Any exception is caught below, so a failure partway can leave the
            // DomainEmailSettings element unclosed with no signal to the caller.
            try
            {
                writer.WriteStartElement(DomainEmailSettingsTag);

                // Written in the order alert, mail, newsletter, then codes, Name and Id; the
                // reader matches by tag name, so this order does not matter when reading back.
                if (_alertEmailSettings != null)
                    _alertEmailSettings.SerializeObject(writer, "AlertEmailSettings");

                if (_mailEmailSettings != null)
                    _mailEmailSettings.SerializeObject(writer, "MailEmailSettings");

                if (_newsletterEmailSettings != null)
                    _newsletterEmailSettings.SerializeObject(writer, "NewsletterEmailSettings");

                // Null or empty codes and Name are left out. Because DeSerializeObject fills an
                // existing instance, an omitted value keeps whatever that instance already held
                // rather than being cleared.
                if (!string.IsNullOrEmpty(CountryCode))
                    writer.WriteElementString("CountryCode", CountryCode);

                if (!string.IsNullOrEmpty(LanguageCode))
                    writer.WriteElementString("LanguageCode", LanguageCode);

                if (!string.IsNullOrEmpty(Name))
                    writer.WriteElementString("Name", Name);

                // Id is always written, for example "12", and read back with XmlConvert.ToInt32.
                writer.WriteElementString("Id", Id.ToString());

                writer.WriteEndElement();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Deserializes XmlReader to object
        /// </summary>
        /// <param name="xmlReader"></param>
        public void DeSerializeObject(XmlReader xmlReader)
        {
            // Holds the name of the most recently started element. Text nodes are matched against
            // it, and it is not cleared at end tags.
            string tag = null;
            // Reads until the reader is exhausted, so the reader should cover only this object's
            // element.
            while (xmlReader.Read())
            {
                try
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            tag = xmlReader.Name;
                            switch (tag)
                            {
                                case "AlertEmailSettings":
                                    // Each nested block replaces the settings with a fresh object
                                    // before reading, so nothing from the previous settings is
                                    // merged in. ReadSubtree hands EmailSettings a reader limited
                                    // to that element and its children.
                                    AlertEmailSettings = new EmailSettings();
                                    AlertEmailSettings.DeSerializeObject(xmlReader.ReadSubtree());
                                    break;
                                case "MailEmailSettings":
                                    MailEmailSettings = new EmailSettings();
                                    MailEmailSettings.DeSerializeObject(xmlReader.ReadSubtree());
                                    break;
                                case "NewsletterEmailSettings":
                                    NewsletterEmailSettings = new EmailSettings();
                                    NewsletterEmailSettings.DeSerializeObject(xmlReader.ReadSubtree());
                                    break;
                            }
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                            // Text and CDATA are both accepted, so a value wrapped in CDATA reads
                            // the same as plain text.
                            switch (tag)
                            {
                                case "Id":
                                    // A non-numeric Id makes XmlConvert.ToInt32 throw. The catch
                                    // below logs it, Id keeps its previous value, and reading
                                    // continues with the next node.
                                    Id = XmlConvert.ToInt32(xmlReader.Value);
                                    break;
                                case "Name":
                                    Name = xmlReader.Value;
                                    break;
                                case "CountryCode":
                                    CountryCode = xmlReader.Value;
                                    break;
                                case "LanguageCode":
                                    LanguageCode = xmlReader.Value;
                                    break;
                            }
                            break;
                    }
                }
                catch (Exception exception)
                {

                    // Errors are handled per node, so one bad value costs only that field and the
                    // loop goes on.
                    Logger.LogException(exception);
                }
            }
        }
    }
}
