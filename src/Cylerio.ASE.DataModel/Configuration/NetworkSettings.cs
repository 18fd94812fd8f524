/*
 * Groups authentication and proxy settings, copies them deeply with Clone, and reads and writes
 * them as a NetworkSettings XML element that contains each part's own element. Deserializing
 * starts from default-constructed parts, so a part missing from the XML keeps its empty default.
 */
using System;
using System.Xml;
using Cylerio.CommonLibrary.Logging;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class NetworkSettings
    {
        public const string NetworkSettingsTag = "NetworkSettings";

        public AuthenticationSettings AuthenticationSettings { get; set; }
        public ProxySettings ProxySettings { get; set; }

        public NetworkSettings()
        {
            AuthenticationSettings = new AuthenticationSettings();
            ProxySettings = new ProxySettings();
        }

        /// <summary>
        /// Stores the given references as they are, without copying, and accepts null for either.
        /// </summary>
        public NetworkSettings(AuthenticationSettings authenticationSettings,
                                ProxySettings proxySettings)
        {
            AuthenticationSettings = authenticationSettings;
            ProxySettings = proxySettings;
        }

        public NetworkSettings Clone()
        {
            // Builds new settings objects from the field values, including a separate proxy
            // authentication object, so the clone shares no settings object with this instance. A
            // null AuthenticationSettings, ProxySettings or proxy authentication throws a
            // NullReferenceException here.
            return new NetworkSettings(
                new AuthenticationSettings(AuthenticationSettings.Enabled, AuthenticationSettings.UserName, AuthenticationSettings.Password),
                new ProxySettings(ProxySettings.ProxyEnabled, ProxySettings.ProxyAddress, ProxySettings.ProxyPort, new AuthenticationSettings(ProxySettings.AuthenticationSettings.Enabled, ProxySettings.AuthenticationSettings.UserName, ProxySettings.AuthenticationSettings.Password)));
        }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(NetworkSettingsTag);
                // Null parts are skipped, so the written element can be empty.
                if (AuthenticationSettings != null)
                {
                    AuthenticationSettings.SerializeObject(xmlWriter);
                }
                if (ProxySettings != null)
                {
                    ProxySettings.SerializeObject(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static NetworkSettings DeSerializeObject(XmlReader xmlReader)
        {
            try
            {
                if (xmlReader != null)
                {
                    var networkSettings = new NetworkSettings();
                    // Reads until the reader ends, so a reader that covers more than this element
                    // would also pick up later matching elements. Each matching child element is
                    // parsed from its own subtree.
                    while (xmlReader.Read())
                    {
                        try
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                if (xmlReader.Name == AuthenticationSettings.AuthenticationSettingsTag)
                                {
                                    networkSettings.AuthenticationSettings = AuthenticationSettings.DeSerializeObject(xmlReader.ReadSubtree());
                                }
                                if (xmlReader.Name == ProxySettings.ProxySettingsTag)
                                {
                                    networkSettings.ProxySettings = ProxySettings.DeSerializeObject(xmlReader.ReadSubtree());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in one child element is logged and reading goes on,
                            // keeping the default or earlier value for that part.
                            Logger.LogException(ex);
                        }
                    }
                    return networkSettings;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            // Returns null for a null reader, or when an exception escapes the loop, for example
            // from Read itself.
            return null;
        }
    }
}
