/*
 * Wraps the global settings in a ConfigurationSettings element, writing them through
 * GlobalSettings.SerializeObject and reading them back from an XmlReader. It also expands the
 * installation path keyword in paths using the global settings' InstallationPath.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class ConfigurationSettings
    {
        public const string ConfigurationSettingsTag = "ConfigurationSettings";

        /// <summary>
        /// Starts as an empty GlobalSettings, so input without a GlobalSettings element still gives
        /// a usable object. The setter accepts null, which the writer then skips.
        /// </summary>
        private GlobalSettings _globalSettings = new GlobalSettings();

        public GlobalSettings GlobalSettings
        {
            get { return _globalSettings; }
            set { _globalSettings = value; }
        }

        /// <summary>
        /// Resolves the installation path keyword in a path
        /// </summary>
        public string GetFullPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            // Every occurrence of the keyword is replaced; with no InstallationPath, the keyword
            // is simply removed. _globalSettings must be non-null here.
            return path.Replace(Constants.InstallationPathKeyword, _globalSettings.InstallationPath ?? string.Empty);
        }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(ConfigurationSettingsTag);
                if (_globalSettings != null)
                {
                    _globalSettings.SerializeObject(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reads the settings from the first ConfigurationSettings element the reader reaches
        /// </summary>
        public static ConfigurationSettings DeSerializeObject(XmlReader xmlReader)
        {
            try
            {
                // ReadToFollowing moves the reader forward past anything before the tag; if no
                // such element follows, null is returned.
                if (xmlReader != null && xmlReader.ReadToFollowing(ConfigurationSettingsTag))
                {
                    var configurationSettings = new ConfigurationSettings();
                    var settingsReader = xmlReader.ReadSubtree();
                    while (settingsReader.Read())
                    {
                        if (settingsReader.NodeType == XmlNodeType.Element && settingsReader.Name == "GlobalSettings")
                        {
                            // Each GlobalSettings element found replaces the current one, so the
                            // last one wins.
                            configurationSettings._globalSettings = GlobalSettings.DeSerializeObject(settingsReader.ReadSubtree());
                        }
                    }
                    return configurationSettings;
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
