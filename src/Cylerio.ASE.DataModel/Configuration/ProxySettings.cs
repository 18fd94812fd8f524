/*
 * Holds the proxy configuration, an enabled switch, address, port and an AuthenticationSettings
 * object, and converts it to and from XML in two styles: as an XmlElement built in a document, or
 * streamed through XmlWriter and XmlReader. Both styles use a ProxySettings element with Enabled,
 * Address and Port children. The document style writes the Authentication block itself, while the
 * streaming style leaves that block to AuthenticationSettings. Each deserializer starts from the
 * default constructor and overwrites only what it finds. Conversion errors are logged rather than
 * thrown, and the methods that return an object give null on failure.
 */
using System;
using Cylerio.CommonLibrary.Logging;
using System.Xml;
using Cylerio.ASE.DataModel.Configuration;

namespace Cylerio.ASE.DataModel.Configuration
{
    
    public class ProxySettings
    {
        public const string ProxySettingsTag = "ProxySettings";

        private string proxyAddress;
        public String ProxyAddress
        {
            get { return proxyAddress; }
            set { proxyAddress = value; }
        }
        private int proxyPort;
        public int ProxyPort
        {
            get { return proxyPort; }
            set { proxyPort = value; }
        }
        private bool proxyEnabled;
        public bool ProxyEnabled { get { return proxyEnabled; } set { proxyEnabled = value; } }

        /// <summary>
        /// The String representing the full address of the proxy server
        /// </summary>
        public String FullAddress
        {
            get
            {
                if (String.IsNullOrEmpty(proxyAddress))
                    return null;

                var serverUri = new UriBuilder(proxyAddress) {Port = proxyPort};
                return serverUri.Uri.ToString();
            }
        }

        private AuthenticationSettings authenticationSettings;
        public AuthenticationSettings AuthenticationSettings
        {
            get { return authenticationSettings; }
            set { authenticationSettings = value; }
        }

        /// <summary>
        /// The defaults are disabled, an empty address, port 0 and a fresh AuthenticationSettings,
        /// which the deserializers then fill in.
        /// </summary>
        public ProxySettings()
        {
            proxyEnabled = false;
            proxyAddress = String.Empty;
            proxyPort = 0;
            authenticationSettings = new AuthenticationSettings();
        }

        public ProxySettings(bool proxyEnabled, String proxyAddress, int proxyPort)
        {
            this.proxyEnabled = proxyEnabled;
            this.proxyAddress = proxyAddress;
            this.proxyPort = proxyPort;
            authenticationSettings = new AuthenticationSettings();
        }

        /// <summary>
        /// The authentication object is stored as given. Both serializers read its members, so they
        /// need it to be non-null.
        /// </summary>
        public ProxySettings(bool proxyEnabled, String proxyAddress, int proxyPort, AuthenticationSettings authenticationSettings)
        {
            this.proxyEnabled = proxyEnabled;
            this.proxyAddress = proxyAddress;
            this.proxyPort = proxyPort;
            this.authenticationSettings = authenticationSettings;
        }

        /// <summary>
        /// Serializes the proxy settings into an element of the given document
        /// </summary>
        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                // The element is created by the document but not attached to it; the caller
                // inserts the returned node. Booleans are written through ToString as "True" or
                // "False", which bool.TryParse in DeSerializeObject reads back.
                var proxysettingsNode = document.CreateElement(ProxySettingsTag);

                var settings = document.CreateElement("Enabled");
                settings.InnerText = proxyEnabled.ToString();
                proxysettingsNode.AppendChild(settings);

                settings = document.CreateElement("Address");
                settings.InnerText = proxyAddress;
                proxysettingsNode.AppendChild(settings);

                settings = document.CreateElement("Port");
                settings.InnerText = proxyPort.ToString();
                proxysettingsNode.AppendChild(settings);

                // The authentication values are nested under their own Authentication element,
                // which is the name DeSerializeObject(XmlElement) looks for.
                var autheElement = document.CreateElement("Authentication");
                proxysettingsNode.AppendChild(autheElement);

                settings = document.CreateElement("Enabled");
                settings.InnerText = authenticationSettings.Enabled.ToString();
                autheElement.AppendChild(settings);

                settings = document.CreateElement("UserName");
                settings.InnerText = authenticationSettings.UserName;
                autheElement.AppendChild(settings);

                settings = document.CreateElement("Password");
                settings.InnerText = authenticationSettings.Password;
                autheElement.AppendChild(settings);
                return proxysettingsNode;
            }
            catch (Exception ex)
            {
                // Any failure is logged and null is returned instead of a partial element.
                Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Streams the same Enabled, Address and Port layout but hands the authentication part to
        /// AuthenticationSettings.SerializeObject. The reader-based DeSerializeObject recognises
        /// that part by AuthenticationSettingsTag.
        /// </summary>
        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(ProxySettingsTag);
                xmlWriter.WriteElementString("Enabled", proxyEnabled.ToString());
                xmlWriter.WriteElementString("Address", ProxyAddress);
                xmlWriter.WriteElementString("Port", proxyPort.ToString());
                authenticationSettings.SerializeObject(xmlWriter);
                
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
         

        /// <summary>
        /// Matches direct child elements by name, and unknown names are ignored. A missing or
        /// unparsable Enabled or Port keeps its default (false, 0), and a null element yields null.
        /// </summary>
        public static ProxySettings DeSerializeObject(XmlElement element)
        {
            try
            {
                if (element != null)
                {
                    ProxySettings proxySettings = new ProxySettings();

                    foreach (XmlElement variable in element)
                    {
                        bool boolValue;
                        if (variable.Name == "Enabled" && bool.TryParse(variable.InnerText, out boolValue))
                            proxySettings.proxyEnabled = boolValue;

                        if (variable.Name == "Address")
                            proxySettings.proxyAddress = variable.InnerText;

                        int intValue;
                        if (variable.Name == "Port" && Int32.TryParse(variable.InnerText, out intValue))
                            proxySettings.proxyPort = intValue;

                        // Authentication children are written onto the AuthenticationSettings
                        // created by the default constructor rather than into a new object.
                        if (variable.Name == "Authentication")
                        {
                            foreach (XmlElement authenticationSetting in variable)
                            {
                                bool authenticationEnabled;
                                if (authenticationSetting.Name == "Enabled" && bool.TryParse(authenticationSetting.InnerText, out authenticationEnabled))
                                    proxySettings.authenticationSettings.Enabled = authenticationEnabled;

                                if (authenticationSetting.Name == "UserName")
                                    proxySettings.authenticationSettings.UserName = authenticationSetting.InnerText;

                                if (authenticationSetting.Name == "Password")
                                    proxySettings.authenticationSettings.Password = authenticationSetting.InnerText;
                            }
                        }
                    }
                    return proxySettings;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }


        /// <summary>
        /// Reads until the reader is exhausted, tracking the last start element so that a following
        /// text or CDATA node can be assigned to it. Failures are logged per node, so one bad value
        /// does not discard the rest.
        /// </summary>
        public static ProxySettings DeSerializeObject(XmlReader xmlReader)
        {
            try
            {
                if (xmlReader != null)
                {
                    ProxySettings proxySettings = new ProxySettings();
                    string lastElement = null;
                    while (xmlReader.Read())
                    {
                        try
                        {
                            switch (xmlReader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    lastElement = xmlReader.Name;
                                    if (lastElement.Equals(AuthenticationSettings.AuthenticationSettingsTag))
                                    {
                                        // The authentication subtree is handed to
                                        // AuthenticationSettings.DeSerializeObject, and its result
                                        // replaces the default object. A null result therefore
                                        // leaves AuthenticationSettings null.
                                        proxySettings.AuthenticationSettings = AuthenticationSettings.DeSerializeObject(xmlReader.ReadSubtree());
                                    }
                                    break;
                                case XmlNodeType.CDATA:
                                case XmlNodeType.Text:
                                    switch (lastElement)
                                    {
                                        case "Enabled":
                                            // XmlConvert.ToBoolean accepts only lowercase "true"
                                            // or "false", or "1" or "0", so the "True" written by
                                            // bool.ToString is lowercased first. Any other value
                                            // throws and is logged, leaving the flag unchanged.
                                            proxySettings.proxyEnabled = XmlConvert.ToBoolean(xmlReader.Value.ToLower());
                                            break;

                                        case "Address":
                                            proxySettings.proxyAddress = xmlReader.Value;
                                            break;

                                        case "Port":
                                            // A non-integer port such as "80a" throws, is logged,
                                            // and leaves the port as it was.
                                            proxySettings.proxyPort = XmlConvert.ToInt32(xmlReader.Value);
                                            break;

                                        default:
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
                    return proxySettings;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        
        /// <summary>
        /// Returns null when the proxy is disabled. When it is enabled, the full address, or
        /// "Automatic Proxy Settings " if no address is set, is followed by the authentication
        /// text, which is empty when that object is null.
        /// </summary>
        public override string ToString()
        {
            if (proxyEnabled)
            {
                String authentionString = authenticationSettings == null ? "" : authenticationSettings.ToString();
                if (!String.IsNullOrEmpty(FullAddress))
                    return FullAddress + authentionString;
                else
                    return "Automatic Proxy Settings " + authentionString;
            }
            return null;
        }
    }
}
