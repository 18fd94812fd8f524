/*
 * Holds the credentials of one social media application: a Twitter consumer key and secret plus a
 * unique app name, on top of the Id and Name of IdNameObject. SerializeObject writes an element
 * named by TagLibrary.SocialMediaAppTag with one child per property, and Deserialize reads those
 * child names back. Sync copies the editable values from another instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.SocialMedia
{
    [ComVisible(false)]
    public class SocialMediaApp : IdNameObject
    {
        #region Attributes

        private string _twitterConsumerKey;
        private string _twitterConsumerSecret;
        private string _uniqueAppName;

        #endregion

        #region Properties

        public string TwitterConsumerKey
        {
            get { return _twitterConsumerKey; }
            set { _twitterConsumerKey = value; }
        }

        public string TwitterConsumerSecret
        {
            get { return _twitterConsumerSecret; }
            set { _twitterConsumerSecret = value; }
        }

        public string UniqueAppName
        {
            get { return _uniqueAppName; }
            set { _uniqueAppName = value; }
        }

        #endregion

        #region Con/Destructors

        /// <summary>
        /// Id and name go to IdNameObject; the three Twitter-related values are stored as given,
        /// with no validation.
        /// </summary>
        public SocialMediaApp(int id, string name, string twitterConsumerKey, string twitterConsumerSecret, string uniqueAppName)
            : base(id, name)
        {
            _twitterConsumerKey = twitterConsumerKey;
            _twitterConsumerSecret = twitterConsumerSecret;
            _uniqueAppName = uniqueAppName;
        }

        public SocialMediaApp()
        {
        }

        #endregion

        #region Methods

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                // Every property is written as the text of its own child element, and a null value
                // becomes an empty element. An exception while writing is logged and not passed
                // on.
                xmlWriter.WriteStartElement(TagLibrary.SocialMediaAppTag);
                xmlWriter.WriteElementString("Id", Id.ToString());
                xmlWriter.WriteElementString("Name", Name);
                xmlWriter.WriteElementString("TwitterConsumerKey", TwitterConsumerKey);
                xmlWriter.WriteElementString("TwitterConsumerSecret", TwitterConsumerSecret);
                xmlWriter.WriteElementString("UniqueAppName", UniqueAppName);
                xmlWriter.WriteEndElement();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Reads to the end of the reader, taking each Text or CDATA node as the value of the last
        /// opened element; unknown tags are ignored. A bad Id such as "x" makes XmlConvert.ToInt32
        /// throw, which is logged; Id stays 0 while the string properties still load.
        /// </summary>
        public static SocialMediaApp Deserialize(XmlReader xmlReader)
        {
            SocialMediaApp result = new SocialMediaApp();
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
                                switch (currentTag)
                                {
                                    case "Id":
                                        result.Id = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
                                    case "Name":
                                        result.Name = xmlReader.Value;
                                        break;
                                    case "TwitterConsumerKey":
                                        result.TwitterConsumerKey = xmlReader.Value;
                                        break;
                                    case "TwitterConsumerSecret":
                                        result.TwitterConsumerSecret = xmlReader.Value;
                                        break;
                                    case "UniqueAppName":
                                        result.UniqueAppName = xmlReader.Value;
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
                // Errors from Read itself end the loop, and the partly filled app is returned.
                Logger.LogException(e);
            }

            return result;
        }

        /// <summary>
        /// Does nothing for objects that are not a SocialMediaApp. Otherwise Name and the three
        /// fields are overwritten, while Id is not assigned, so the instance keeps its own Id.
        /// </summary>
        public override void Sync(IId_Object idObject)
        {
            var socialMediaApp = idObject as SocialMediaApp;
            if (socialMediaApp == null)
                return;
            
            Name = socialMediaApp.Name;

            _twitterConsumerKey = socialMediaApp.TwitterConsumerKey;
            _twitterConsumerSecret = socialMediaApp.TwitterConsumerSecret;
            _uniqueAppName = socialMediaApp.UniqueAppName;
        }

        #endregion
    }
}
