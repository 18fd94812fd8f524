/*
 * Holds whether authentication is on, plus the user name and password. It converts them to and
 * from an Authentication element with Enabled, UserName and Password children. Both writing forms,
 * to an XmlDocument or an XmlWriter, produce the same layout. Both reading forms, from an
 * XmlElement or an XmlReader, route each value through SetValue by element name. An exception is
 * logged, after which the element-producing and reading methods return null and the writer form
 * stops.
 */
using System;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Configuration
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AuthenticationSettings
    {
        public const string AuthenticationSettingsTag = "Authentication";

        public bool Enabled { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public AuthenticationSettings()
        {
        }

        public AuthenticationSettings(bool enabled, string userName, string password)
        {
            Enabled = enabled;
            UserName = userName;
            Password = password;
        }

        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                var element = document.CreateElement(AuthenticationSettingsTag);
                // Each pair is a child name and its text; Enabled.ToString gives True or False.
                foreach (var pair in new[] { new[] { "Enabled", Enabled.ToString() }, new[] { "UserName", UserName }, new[] { "Password", Password } })
                {
                    var settings = document.CreateElement(pair[0]);
                    settings.InnerText = pair[1];
                    element.AppendChild(settings);
                }
                return element;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(AuthenticationSettingsTag);
                xmlWriter.WriteElementString("Enabled", Enabled.ToString());
                xmlWriter.WriteElementString("UserName", UserName);
                xmlWriter.WriteElementString("Password", Password);
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void SetValue(string name, string value)
        {
            // Unknown names, including null, match no case and are ignored.
            switch (name)
            {
                case "Enabled":
                    // bool.ToString writes True, which XmlConvert.ToBoolean rejects, so the value
                    // is lowercased first and True becomes true. A value such as yes still throws,
                    // and the calling deserializer then returns null.
                    Enabled = XmlConvert.ToBoolean(value.ToLower());
                    break;
                case "UserName":
                    UserName = value;
                    break;
                case "Password":
                    Password = value;
                    break;
            }
        }

        public static AuthenticationSettings DeSerializeObject(XmlElement element)
        {
            try
            {
                if (element != null)
                {
                    var authenticationSettings = new AuthenticationSettings();
                    // Every child is passed by name, so unknown children are ignored and a missing
                    // child leaves the default.
                    foreach (XmlElement setting in element)
                    {
                        authenticationSettings.SetValue(setting.Name, setting.InnerText);
                    }
                    return authenticationSettings;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        public static AuthenticationSettings DeSerializeObject(XmlReader xmlReader)
        {
            try
            {
                if (xmlReader != null)
                {
                    var authenticationSettings = new AuthenticationSettings();
                    // lastElement keeps the latest element name, because a value arrives as a text
                    // node after its start tag. The outer Authentication name also lands here but
                    // matches no setting.
                    string lastElement = null;
                    // The reader is read to its end, so a later element with one of these names
                    // overwrites the value set by an earlier one.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            lastElement = xmlReader.Name;
                        }
                        else if (xmlReader.NodeType == XmlNodeType.Text || xmlReader.NodeType == XmlNodeType.CDATA)
                        {
                            authenticationSettings.SetValue(lastElement, xmlReader.Value);
                        }
                    }
                    return authenticationSettings;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }
    }
}
