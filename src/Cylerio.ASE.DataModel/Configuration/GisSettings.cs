/*
 * Writes and reads the client id and signature as a GisSettings element with ClientId and
 * Signature children. Exceptions are logged, and the reader then returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Configuration
{
    /// <summary>
    /// The geocoding account: its client id and signature
    /// </summary>
    [ComVisible(false)]
    public class GisSettings
    {
        public const string GisSettingsTag = "GisSettings";

        public string ClientId { get; set; }

        public string Signature { get; set; }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(GisSettingsTag);
                // A null value is written as an empty element, which reads back as null because it
                // has no text node.
                xmlWriter.WriteElementString("ClientId", ClientId);
                xmlWriter.WriteElementString("Signature", Signature);
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reads the settings from the first GisSettings element the reader reaches
        /// </summary>
        public static GisSettings DeSerializeObject(XmlReader xmlReader)
        {
            try
            {
                // ReadToFollowing skips forward to the first GisSettings element; without one, the
                // method returns null and leaves the reader at its end.
                if (xmlReader != null && xmlReader.ReadToFollowing(GisSettingsTag))
                {
                    var gisSettings = new GisSettings();
                    // Reading a subtree stops at the end of GisSettings, so later content in the
                    // outer reader is not consumed here.
                    var settingsReader = xmlReader.ReadSubtree();
                    string lastElement = null;
                    while (settingsReader.Read())
                    {
                        if (settingsReader.NodeType == XmlNodeType.Element)
                        {
                            lastElement = settingsReader.Name;
                        }
                        else if (settingsReader.NodeType == XmlNodeType.Text || settingsReader.NodeType == XmlNodeType.CDATA)
                        {
                            // Text goes to the property named by the latest element; other names
                            // are ignored, and a missing element leaves its property null.
                            if (lastElement == "ClientId") gisSettings.ClientId = settingsReader.Value;
                            if (lastElement == "Signature") gisSettings.Signature = settingsReader.Value;
                        }
                    }
                    return gisSettings;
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
