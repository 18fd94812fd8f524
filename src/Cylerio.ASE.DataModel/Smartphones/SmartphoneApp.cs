/*
 * Holds an app's per-platform settings on top of id, alias and name, and converts them to and from
 * XML. SerializeObject writes one child element per property inside the SmartphoneAppTag element
 * and skips Alias when it is null. Deserialize assigns each text node to the property named by the
 * last opened element. Both methods log and swallow exceptions, so a failed write may leave a
 * partial element, and a failed read still returns an object holding whatever was parsed. Sync
 * copies name, alias and platform fields from another SmartphoneApp, but not Id.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;


namespace Cylerio.ASE.DataModel.Smartphones
{
    [ComVisible(false)]
    public class SmartphoneApp : Id_Alias_Object
    {
        /// <summary>
        /// These platform setters raise no change notification, unlike Name and Alias.
        /// </summary>
        private string _iPhoneCertificate;
        public string IPhoneCertificate
        {
            get { return _iPhoneCertificate; }
            set { _iPhoneCertificate = value; }
        }

        private string _iPhonePassword;
        public string IPhonePassword
        {
            get { return _iPhonePassword; }
            set { _iPhonePassword = value; }
        }

        private string _androidApiKey;
        public string AndroidApiKey
        {
            get { return _androidApiKey; }
            set { _androidApiKey = value; }
        }

        private string _windowsPackageSID;
        public string WindowsPackageSid
        {
            get { return _windowsPackageSID; }
            set { _windowsPackageSID = value; }
        }

        private string _windowsCrypticKey;
        public string WindowsCrypticKey
        {
            get { return _windowsCrypticKey; }
            set { _windowsCrypticKey = value; }
        }

        private string _uniqueAppName;
        public string UniqueAppName
        {
            get { return _uniqueAppName; }
            set { _uniqueAppName = value; }
        }


        /// <summary>
        /// Alias is forwarded to the base constructor, which stores it without notification.
        /// </summary>
        public SmartphoneApp(int id, int? alias, string name, string iPhoneCertificate, string iPhonePassword, string androidApiKey, string windowsPackageSid, string windowsCrypticKey, string uniqueAppName)
            : base(id, alias, name)
        {
            _iPhoneCertificate = iPhoneCertificate;
            _iPhonePassword = iPhonePassword;
            _androidApiKey = androidApiKey;
            _windowsPackageSID = windowsPackageSid;
            _windowsCrypticKey = windowsCrypticKey;
            _uniqueAppName = uniqueAppName;
        }

        public SmartphoneApp()
        { }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(TagLibrary.SmartphoneAppTag);

             
                xmlWriter.WriteElementString("Id", Id.ToString());
                xmlWriter.WriteElementString("Name", Name);

                // Omitted when null; Deserialize then sees no Alias element and leaves Alias null.
                if (Alias != null)
                    xmlWriter.WriteElementString("Alias", Alias.ToString());

                xmlWriter.WriteElementString("IPhoneCertificate", IPhoneCertificate);
                xmlWriter.WriteElementString("IPhonePassword", IPhonePassword);
                xmlWriter.WriteElementString("AndroidApiKey", AndroidApiKey);
                xmlWriter.WriteElementString("WindowsPackageSID", WindowsPackageSid);
                xmlWriter.WriteElementString("WindowsCrypticKey", WindowsCrypticKey);
                xmlWriter.WriteElementString("UniqueAppName", UniqueAppName);

                xmlWriter.WriteEndElement();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Reads until the reader has no more nodes, so it consumes everything after the current
        /// position. Tag names are not scoped to the SmartphoneAppTag element, so a later element
        /// with a matching name overwrites an earlier value.
        /// </summary>
        public static SmartphoneApp Deserialize(XmlReader xmlReader)
        {
            SmartphoneApp smartphoneApp = new SmartphoneApp();
            try
            {
                string currentTag = null;

                while (xmlReader.Read())
                {
                    // Per-node try: an Id or Alias that XmlConvert.ToInt32 cannot parse is logged,
                    // the property keeps its previous value, and reading continues with the next
                    // node.
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Only start tags are recorded; end elements do not reset it, so
                                // text after a closing tag still goes to the last opened name.
                                currentTag = xmlReader.Name;
                                break;

                            case XmlNodeType.Text:
                            // CDATA content is handled exactly like plain text.
                            case XmlNodeType.CDATA:

                                switch (currentTag)
                                {
                                    case "Id":
                                        smartphoneApp.Id = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
                                    case "Name":
                                        smartphoneApp.Name = xmlReader.Value;
                                        break;
                                    case "Alias":
                                        smartphoneApp.Alias = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
                                    case "IPhoneCertificate":
                                        smartphoneApp.IPhoneCertificate = xmlReader.Value;
                                        break;
                                    case "IPhonePassword":
                                        smartphoneApp.IPhonePassword = xmlReader.Value;
                                        break;
                                    case "AndroidApiKey":
                                        smartphoneApp.AndroidApiKey = xmlReader.Value;
                                        break;
                                    case "WindowsPackageSID":
                                        smartphoneApp.WindowsPackageSid = xmlReader.Value;
                                        break;
                                    case "WindowsCrypticKey":
                                        smartphoneApp.WindowsCrypticKey = xmlReader.Value;
                                        break;
                                    case "UniqueAppName":
                                        smartphoneApp.UniqueAppName = xmlReader.Value;
                                        break;
                                }

                                break;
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
            return smartphoneApp;
        }


        /// <summary>
        /// Returns without changes when the source is not a SmartphoneApp. base.Sync is not called,
        /// so Id keeps its value. Name and Alias go through their setters and raise notifications
        /// when they differ, while the platform fields are written directly.
        /// </summary>
        public override void Sync(IId_Object idObject)
        {
            var smartphoneApp = idObject as SmartphoneApp;
            if (smartphoneApp == null) { return; }

            Name = smartphoneApp.Name;
            Alias = smartphoneApp.Alias;
           
            _iPhoneCertificate = smartphoneApp.IPhoneCertificate;
            _iPhonePassword = smartphoneApp.IPhonePassword;
            _androidApiKey = smartphoneApp.AndroidApiKey;
            _windowsPackageSID = smartphoneApp.WindowsPackageSid;
            _windowsCrypticKey = smartphoneApp.WindowsCrypticKey;
            _uniqueAppName = smartphoneApp.UniqueAppName;
        }

    }
}
