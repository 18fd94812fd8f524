/*
 * Holds the settings of one social media account: its kind, access token and secret, an app name
 * and a creation time, on top of the location, description and language data of OutputBaseObject.
 * SerializeObject and Deserialize map these to a SocialMediaAccount element. The base properties
 * are handled there by helpers of the base class. Clone and Sync copy state between instances.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.SocialMedia
{
    [ComVisible(false)]
    public class SocialMediaAccount : OutputBaseObject
    {
        #region Attributes

        private SocialMediaKind _kind;
        private string _accessToken;
        private string _accessTokenSecret;
        private DateTime _creationDateTime;
        private string _socialMediaAppName;

        #endregion

        #region Properties

        public SocialMediaKind Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }

        public string AccessTokenSecret
        {
            get { return _accessTokenSecret; }
            set { _accessTokenSecret = value; }
        }

        public DateTime CreationDateTime
        {
            get { return _creationDateTime; }
            set { _creationDateTime = value; }
        }

        public string SocialMediaAppName
        {
            get { return _socialMediaAppName; }
            set { _socialMediaAppName = value; }
        }

        public string Text
        {
            get { return _accessToken; }
        }

        #endregion

        #region Con/Destructors

        public SocialMediaAccount()
        {
        }

        /// <summary>
        /// Passes the location, description and language data to the OutputBaseObject constructor
        /// and keeps the remaining values as given; CloneAsSocialMediaAccount relies on this
        /// constructor to carry every field over.
        /// </summary>
        public SocialMediaAccount(
            int id,
            double? latitude,
            double? longitude,
            double? radius,
            string description,
            string countryCode,
            string languageCode,
            SocialMediaKind kind,
            string accessToken,
            string accessTokenSecret,
            DateTime creationDateTime,
            string socialMediaAppName)
            : base(id, latitude, longitude, radius, description, countryCode, languageCode)
        {
            _kind = kind;
            _accessToken = accessToken;
            _accessTokenSecret = accessTokenSecret;
            _creationDateTime = creationDateTime;
            _socialMediaAppName = socialMediaAppName;
        }

        #endregion

        #region Methods

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement("SocialMediaAccount");
                // Base properties come first, written through the base helper, followed by this
                // class's own elements. Deserialize does not depend on that order because it
                // dispatches on element names.
                WriteXmlOutputBaseObjectProperties(xmlWriter, true);
                // SocialMediaKindConvertor.ToString returns null for any kind other than Twitter,
                // so that element is then written empty, and reading it back leaves Kind at its
                // default.
                xmlWriter.WriteElementString("Kind", SocialMediaKindConvertor.ToString(_kind));
                xmlWriter.WriteElementString("AccessToken", _accessToken);
                xmlWriter.WriteElementString("AccessTokenSecret", _accessTokenSecret);
                xmlWriter.WriteElementString("SocialMediaAppName", _socialMediaAppName);
                // XmlDateTimeSerializationMode.Utc converts a local time to UTC before writing,
                // and the matching ToDateTime call in Deserialize returns a UTC value. The round
                // trip therefore keeps the instant but not a local DateTimeKind.
                xmlWriter.WriteElementString("CreationDateTime", XmlConvert.ToString(_creationDateTime, XmlDateTimeSerializationMode.Utc));
                xmlWriter.WriteEndElement();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Reads to the end of the reader. Every Text or CDATA node is first offered to
        /// ReadXmlOutputBaseObjectProperties with the current tag and then matched against this
        /// class's tags. Parse errors are logged per node and leave the affected property at its
        /// default; for example, an unknown Kind text makes ToEnum throw ArgumentException and Kind
        /// keeps its default.
        /// </summary>
        public static SocialMediaAccount Deserialize(XmlReader xmlReader)
        {
            SocialMediaAccount result = new SocialMediaAccount();
            try
            {
                string currentTag = null;
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentTag = xmlReader.Name;
                                break;
                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                // Because both steps share one try block, an exception from the
                                // base helper also skips this class's switch for that node.
                                ReadXmlOutputBaseObjectProperties(xmlReader, currentTag, result);
                                switch (currentTag)
                                {
                                    case "Kind":
                                        result.Kind = SocialMediaKindConvertor.ToEnum(xmlReader.Value);
                                        break;
                                    case "AccessToken":
                                        result.AccessToken = xmlReader.Value;
                                        break;
                                    case "AccessTokenSecret":
                                        result.AccessTokenSecret = xmlReader.Value;
                                        break;
                                    case "SocialMediaAppName":
                                        result.SocialMediaAppName = xmlReader.Value;
                                        break;
                                    case "CreationDateTime":
                                        result.CreationDateTime = XmlConvert.ToDateTime(xmlReader.Value, XmlDateTimeSerializationMode.Utc);
                                        break;
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure of Read itself stops the loop and returns the partly filled account.
                Logger.LogException(e);
            }

            return result;
        }

        /// <summary>
        /// Fulfils the base Clone by returning the typed copy.
        /// </summary>
        public override OutputBaseObject Clone()
        {
            return CloneAsSocialMediaAccount();
        }

        /// <summary>
        /// Creates a new account from the current property values through the full constructor, so
        /// the copy has the same Id.
        /// </summary>
        public SocialMediaAccount CloneAsSocialMediaAccount()
        {
            SocialMediaAccount clone = new SocialMediaAccount(Id,
                                                              Latitude,
                                                              Longitude,
                                                              Radius,
                                                              Description,
                                                              CountryCode,
                                                              LanguageCode,
                                                              Kind,
                                                              AccessToken,
                                                              AccessTokenSecret,
                                                              CreationDateTime,
                                                              SocialMediaAppName);
            return clone;
        }

        /// <summary>
        /// Ignores objects that are not a SocialMediaAccount. Otherwise it copies the base fields
        /// through SyncOutputBaseObject and then each of this class's own properties onto this
        /// instance.
        /// </summary>
        public override void Sync(IId_Object idObject)
        {
            var socialMediaAccount = idObject as SocialMediaAccount;
            if (socialMediaAccount == null)
                return;

            SyncOutputBaseObject(socialMediaAccount);

            AccessTokenSecret = socialMediaAccount.AccessTokenSecret;
            AccessToken = socialMediaAccount.AccessToken;
            CreationDateTime = socialMediaAccount.CreationDateTime;
            SocialMediaAppName = socialMediaAccount.SocialMediaAppName;
            Kind = socialMediaAccount.Kind;
        }


        #endregion
    }
}
