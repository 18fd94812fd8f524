/*
 * Builds and parses the XML messages for configuration traffic: version and initialization
 * queries, general configuration, proxy, authentication, database connection and GIS settings, and
 * ASE statuses. Two writing styles are mixed. Most methods stream through an XmlWriter over a
 * StringWriter, between Message.CreateMessageHeader or StandardAnswerMessage.CreateAnswerHeader
 * and Message.CloseMessageHeader; others build a DOM element with Message.CreateMessageElement and
 * send the whole owner document's InnerXml. Three answers return a string with their own XML root
 * and error info instead of a Message. Parsing mostly hands the reader or element to the settings
 * type's DeSerializeObject, while the configuration type and ASE status parsers walk the reader
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.CommonLibrary.Database;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.CommunicationLibrary.MessageLibraries
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ConfigurationMessageLibrary
    {
        /// <summary>
        /// Element names that identify each message type; the same constant is used both to write
        /// and to recognise a message, so changing a value changes what goes on the wire.
        /// </summary>
        public const string GetConfigurationSettingsTag = "GetConfigurationSettings";
        public const string UpdateConfigurationSettingsTag = "UpdateConfigurationSettings";
        public const string ConfigurationSettingsChangedTag = "ConfigurationSettingsChanged";
        public const string GetProxySettingsTag = "GetProxySettings";
        public const string UpdateProxySettingsTag = "UpdateProxySettings";
        public const string ProxySettingsChangedTag = "ProxySettingsChanged";
        public const string GetAuthenticationSettingsTag = "GetAuthenticationSettings";
        public const string UpdateAuthenticationSettingsTag = "UpdateAuthenticationSettings";
        public const string AuthenticationSettingsChangedTag = "AuthenticationSettingsChanged";
        public const string UpdateDatabaseConnectionSettingsTag = "UpdateDatabaseConnectionSettings";
        public const string GetDatabaseConnectionSettingsTag = "GetDatabaseConnectionSettings";
        public const string UpdateGisSettingsTag = "UpdateGisSettings";
        public const string GetGisSettingsTag = "GetGisSettings";

        /// <summary>
        /// The value's capitalization differs from the constant's name; the value is what is
        /// written into the XML.
        /// </summary>
        public const string GetCommunicationLibraryVersionTag = "GetCommunicationLibraryVersion";
        public const string GetAseVersionTag = "GetASEVersion";
        public const string InitializeTag = "Initialize";
        /// <summary>
        /// Child element names used only inside this class: ConfigurationTypeTag in the
        /// configuration request and its parser, the other two in the string form of the database
        /// connection answer.
        /// </summary>
        private const string ConfigurationTypeTag = "ConfigurationType";
        private const string ConnectionStringTag = "ConnectionString";
        private const string DatabaseTypeTag = "DatabaseType";

        public const string GetAseStatusesTag = "GetAseStatuses";


        /// <summary>
        /// Writes a standalone document: an XML root, the error info from
        /// StandardAnswerMessage.AddErrorInfo, then an empty Initialize element. Returns
        /// string.Empty when CreateXmlWriter yields null and null when any write throws, so callers
        /// must handle both results.
        /// </summary>
        public static string CreateInitializeAnswer(AnswerResult answerResult, List<string> errorList)
        {
            var retXml = string.Empty;
            try
            {
                var sw = new StringWriter();
                var w = Message.CreateXmlWriter(sw);
                if (w != null)
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("XML");
                    StandardAnswerMessage.AddErrorInfo(ref w, answerResult, errorList);
                    w.WriteStartElement(InitializeTag);
                    w.WriteEndElement();

                    w.WriteEndElement();
                    // Close flushes the writer into the StringWriter; reading sw before closing
                    // could miss output still buffered in the XmlWriter.
                    w.Close();
                    retXml = sw.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                retXml = null;
            }

            return retXml;
        }

        /// <summary>
        /// A request with no body: the header is opened and closed at once, so the GetASEVersion
        /// tag in the header alone identifies it.
        /// </summary>
        public static Message CreateGetAseVersionMessage(string serverId, string messageId)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);
            Message.CreateMessageHeader(serverId, messageId, GetAseVersionTag, ref w);

            Message.CloseMessageHeader(ref w);
            w.Close();

            return (new Message(serverId, messageId, sw.ToString()));
        }

        public static Message CreateGetAseVersionAnswer(string serverId, string messageId, string version)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);

            // Always reports AnswerResult.Ok with no error list; a null version leaves the Version
            // element out entirely.
            StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetAseVersionTag, AnswerResult.Ok, null, ref w);

            if (version != null)
            {
                w.WriteElementString("Version", version);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();
            return (new Message(serverId, messageId, sw.ToString()));
        }

        /// <summary>
        /// Same layout as CreateInitializeAnswer, with a Version child inside
        /// GetCommunicationLibraryVersion; unlike CreateGetAseVersionAnswer, the Version element is
        /// written even when version is null.
        /// </summary>
        public static string CreateGetCommunicationLibraryVersionAnswer(AnswerResult answerResult, List<string> errorList, string version)
        {
            var retXml = string.Empty;
            try
            {
                var sw = new StringWriter();
                var w = Message.CreateXmlWriter(sw);
                if (w != null)
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("XML");
                    StandardAnswerMessage.AddErrorInfo(ref w, answerResult, errorList);

                    w.WriteStartElement(GetCommunicationLibraryVersionTag);

                    w.WriteElementString("Version", version);
                    w.WriteEndElement();

                    w.WriteEndElement();
                    w.Close();
                    retXml = sw.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                retXml = null;
            }

            return retXml;
        }

        /// <summary>
        /// Writes ConnectionString and DatabaseType as children of GetDatabaseConnectionSettings,
        /// the enum turned into text by DatabaseTypeConvertor. This string form differs in layout
        /// from the Message-returning overload further down, which serializes a
        /// DatabaseConnectionSettings object instead.
        /// </summary>
        public static string CreateGetDatabaseConnectionSettingsAnswer(AnswerResult answerResult, List<string> errorList, string connectionString, DatabaseType databaseType)
        {
            var retXml = string.Empty;
            try
            {
                var sw = new StringWriter();
                var w = Message.CreateXmlWriter(sw);
                if (w != null)
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("XML");
                    StandardAnswerMessage.AddErrorInfo(ref w, answerResult, errorList);
                    w.WriteStartElement(GetDatabaseConnectionSettingsTag);

                    w.WriteElementString(ConnectionStringTag, connectionString);
                    w.WriteElementString(DatabaseTypeTag, DatabaseTypeConvertor.ToString(databaseType));
                    w.WriteEndElement();

                    w.WriteEndElement();
                    w.Close();
                    retXml = sw.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                retXml = null;
            }

            return retXml;
        }

        #region Configuration
        /// <summary>
        /// Built on the DOM: CreateMessageElement supplies the message element and its owner
        /// document, the ConfigurationType child carries the converted enum, and the owner
        /// document's InnerXml, not just the element's, becomes the message text.
        /// </summary>
        public static Message CreateGetConfigurationSettingsMessage(string serverId, string messageId, ConfigurationType configurationType)
        {
            var message = Message.CreateMessageElement(serverId, messageId, GetConfigurationSettingsTag);
            var doc = message.OwnerDocument;
            var item = doc.CreateElement(ConfigurationTypeTag);
            item.InnerText = ConfigurationTypeConvertor.ToString(configurationType);
            message.AppendChild(item);

            return (new Message(serverId, messageId, doc.InnerXml));
        }

        /// <summary>
        /// The answer header always carries AnswerResult.Ok and no errors; null settings give an
        /// answer with an empty body.
        /// </summary>
        public static Message CreateGetConfigurationSettingsAnswer(string serverId, string messageId, ConfigurationSettings configurationSettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);

            StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetConfigurationSettingsTag, AnswerResult.Ok, null, ref w);

            if (configurationSettings != null)
            {
                // SerializeObject writes into the already open writer, so it has to run after the
                // header is opened and before CloseMessageHeader ends it.
                configurationSettings.SerializeObject(w);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();
            return (new Message(serverId, messageId, sw.ToString()));
        }

        /// <summary>
        /// Overload chosen by the out parameter type: this one reads a full ConfigurationSettings,
        /// the one below only the requested ConfigurationType.
        /// </summary>
        public static void GetGetConfigurationSettingsData(XmlReader xmlReader, out ConfigurationSettings configurationSettings)
        {
            configurationSettings = GetConfigurationSettings(xmlReader);
        }

        private static ConfigurationSettings GetConfigurationSettings(XmlReader xmlReader)
        {
            return (ConfigurationSettings.DeSerializeObject(xmlReader));
        }

        /// <summary>
        /// Scans every node the reader yields, remembering the most recent start-tag name; text or
        /// CDATA met while that name is ConfigurationType is converted to the enum. The name is
        /// replaced only at the next start tag and is not cleared at end tags. With no such element
        /// the result stays ConfigurationType.All, and if several appear the last one that converts
        /// wins.
        /// </summary>
        public static void GetGetConfigurationSettingsData(XmlReader xmlReader, out ConfigurationType configurationType)
        {
            // Default
            configurationType = ConfigurationType.All;

            try
            {
                string currentNodeName = null;
                while (xmlReader.Read())
                {
                    // A conversion error on one text node is logged and scanning goes on, so
                    // configurationType keeps whatever value it had before that node.
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Process element start tag.
                                currentNodeName = xmlReader.Name;
                                break;
                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                // Parse element text to determine the configuration type.
                                if (currentNodeName == ConfigurationTypeTag)
                                {
                                    configurationType = ConfigurationTypeConvertor.ToEnum(xmlReader.Value);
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
                // Errors thrown by Read itself, such as malformed XML, end the scan here; the
                // caller still gets the default or whatever was parsed before the error.
                Logger.LogException(ex);
            }

        }

        /// <summary>
        /// Streams the settings straight into the writer between opening and closing the header;
        /// null settings give a header-only message.
        /// </summary>
        public static Message CreateUpdateConfigurationSettingsMessage(string serverId, string messageId, ConfigurationSettings configurationSettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);
            Message.CreateMessageHeader(serverId, messageId, UpdateConfigurationSettingsTag, ref w);
            if (configurationSettings != null)
            {
                configurationSettings.SerializeObject(w);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();

            return (new Message(serverId, messageId, sw.ToString()));
        }

        /// <summary>
        /// Update and change answers carry no data, so the standard answer from Message is returned
        /// as is.
        /// </summary>
        public static Message CreateUpdateConfigurationSettingsAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetUpdateConfigurationSettingsData(XmlReader xmlReader, out ConfigurationSettings configurationSettings)
        {
            configurationSettings = GetConfigurationSettings(xmlReader);
        }

        public static Message CreateConfigurationSettingsChangedMessage(string serverId, string messageId, ConfigurationSettings configurationSettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);
            Message.CreateMessageHeader(serverId, messageId, ConfigurationSettingsChangedTag, ref w);
            if (configurationSettings != null)
            {
                configurationSettings.SerializeObject(w);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();

            return (new Message(serverId, messageId, sw.ToString()));
        }

        public static Message CreateConfigurationSettingsChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetConfigurationSettingsChangedData(XmlReader xmlReader, out ConfigurationSettings proxySettings)
        {
            proxySettings = GetConfigurationSettings(xmlReader);
        }
        #endregion Configuration

        #region Proxy
        /// <summary>
        /// A body-less DOM request: only the message element from CreateMessageElement is sent, as
        /// its owner document's InnerXml.
        /// </summary>
        public static Message CreateGetProxySettingsMessage(string serverId, string messageId)
        {
            var message = Message.CreateMessageElement(serverId, messageId, GetProxySettingsTag);
            var doc = message.OwnerDocument;

            return (new Message(serverId, messageId, doc.InnerXml));
        }

        /// <summary>
        /// Opens with CreateMessageHeader rather than CreateAnswerHeader, which the other streamed
        /// Get answers use, so no AnswerResult or error list is passed; null settings leave the
        /// body empty.
        /// </summary>
        public static Message CreateGetProxySettingsAnswer(string serverId, string messageId, ProxySettings proxySettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);
            Message.CreateMessageHeader(serverId, messageId, GetProxySettingsTag, ref w);
            if (proxySettings != null)
            {
                proxySettings.SerializeObject(w);
            }
            Message.CloseMessageHeader(ref w);
            w.Close();

            return (new Message(serverId, messageId, sw.ToString()));
        }

        public static void GetGetProxySettingsData(XmlReader xmlReader, out ProxySettings proxySettings)
        {
            proxySettings = GetProxySettings(xmlReader);
        }

        /// <summary>
        /// proxySettings is used without a null check, so it must not be null; a null element
        /// returned by SerializeObject is skipped and the message goes out with no settings.
        /// </summary>
        public static Message CreateUpdateProxySettingsMessage(string serverId, string messageId, Cylerio.ASE.DataModel.Configuration.ProxySettings proxySettings)
        {
            var message = Message.CreateMessageElement(serverId, messageId, UpdateProxySettingsTag);
            var doc = message.OwnerDocument;
            // The settings build their element from doc itself, which matters because
            // XmlNode.AppendChild rejects nodes created by a different XmlDocument.
            var settingsElement = proxySettings.SerializeObject(doc);
            if (settingsElement != null)
            {
                message.AppendChild(settingsElement);
            }


            return (new Message(serverId, messageId, doc.InnerXml));
        }

        public static Message CreateUpdateProxySettingsAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetUpdateProxySettingsData(XmlReader xmlReader, out ProxySettings proxySettings)
        {
            
            proxySettings = GetProxySettings(xmlReader);
        }

        private static ProxySettings GetProxySettings(XmlReader  xmlReader)
        {
            return (ProxySettings.DeSerializeObject(xmlReader));
        }

        public static Message CreateProxySettingsChangedMessage(string serverId, string messageId, Cylerio.ASE.DataModel.Configuration.ProxySettings settings)
        {
            var message = Message.CreateMessageElement(serverId, messageId, ProxySettingsChangedTag);
            var doc = message.OwnerDocument;
            // Requires non-null settings, and the serialized element is appended exactly as
            // returned.
            var settingsElement = settings.SerializeObject(doc);
            message.AppendChild(settingsElement);

            return (new Message(serverId, messageId, doc.InnerXml));
        }

        public static Message CreateProxySettingsChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetProxySettingsChangedData(XmlReader xmlReader, out ProxySettings proxySettings)
        {
            proxySettings = GetProxySettings(xmlReader);
        }
        #endregion Proxy

        #region Authentication
        public static Message CreateGetAuthenticationSettingsMessage(string serverId, string messageId)
        {
            var message = Message.CreateMessageElement(serverId, messageId, GetAuthenticationSettingsTag);
            var doc = message.OwnerDocument;

            return (new Message(serverId, messageId, doc.InnerXml));
        }

        /// <summary>
        /// Built like the request, on CreateMessageElement with the same tag, so no answer header
        /// or result is written; the settings element is added only when both the settings and
        /// their serialized element are non-null.
        /// </summary>
        public static Message CreateGetAuthenticationSettingsAnswer(string serverId, string messageId, AuthenticationSettings authenticationSettings)
        {
            var message = Message.CreateMessageElement(serverId, messageId, GetAuthenticationSettingsTag);
            var doc = message.OwnerDocument;
            if (authenticationSettings != null)
            {
                var settingsElement = authenticationSettings.SerializeObject(doc);
                if (settingsElement != null)
                {
                    message.AppendChild(settingsElement);
                }
            }
            return (new Message(serverId, messageId, doc.InnerXml));
        }

        /// <summary>
        /// Authentication parsing takes an XmlElement instead of an XmlReader, unlike the other
        /// setting types; the settings are read from the element's first child node.
        /// </summary>
        public static void GetGetAuthenticationSettingsData(XmlElement element, out AuthenticationSettings authenticationSettings)
        {
            authenticationSettings = GetAuthenticationSettings(element);
        }

        public static Message CreateUpdateAuthenticationSettingsMessage(string serverId, string messageId, AuthenticationSettings authenticationSettings)
        {
            var message = Message.CreateMessageElement(serverId, messageId, UpdateAuthenticationSettingsTag);
            var doc = message.OwnerDocument;
            var settingsElement = authenticationSettings.SerializeObject(doc);
            if (settingsElement != null)
            {
                message.AppendChild(settingsElement);
            }
            
            return (new Message(serverId, messageId, doc.InnerXml));
        }

        public static Message CreateUpdateAuthenticationSettingsAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetUpdateAuthenticationSettingsData(XmlElement element, out AuthenticationSettings authenticationSettings)
        {
            authenticationSettings = GetAuthenticationSettings(element);
        }

        public static Message CreateAuthenticationSettingsChangedMessage(string serverId, string messageId, AuthenticationSettings settings)
        {
            var message = Message.CreateMessageElement(serverId, messageId, AuthenticationSettingsChangedTag);
            var doc = message.OwnerDocument;
            var settingsElement = settings.SerializeObject(doc);
            message.AppendChild(settingsElement);
            
            return (new Message(serverId, messageId, doc.InnerXml));
        }

        public static Message CreateAuthenticationSettingsChangedAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetAuthenticationSettingsChangedData(XmlElement element, out AuthenticationSettings authenticationSettings)
        {
            authenticationSettings = GetAuthenticationSettings(element);
        }

        /// <summary>
        /// Returns null when the element is null or has no children; otherwise only ChildNodes[0]
        /// is used. The as cast gives null when that first child is text, whitespace or a comment,
        /// and that null is what DeSerializeObject receives.
        /// </summary>
        private static AuthenticationSettings GetAuthenticationSettings(XmlNode element)
        {
            AuthenticationSettings authenticationSettings = null;
            if (element != null && element.ChildNodes.Count > 0)
            {
                authenticationSettings = AuthenticationSettings.DeSerializeObject(element.ChildNodes[0] as XmlElement);
            }

            return authenticationSettings;
        }
        #endregion Authentication

        #region Database Connection

        public static Message CreateGetDatabaseConnectionSettingsMessage(string serverId, string messageId)
        {
            var message = Message.CreateMessageElement(serverId, messageId, GetDatabaseConnectionSettingsTag);
            var doc = message.OwnerDocument;

            return (new Message(serverId, messageId, doc.InnerXml));
        }

        /// <summary>
        /// Same pattern as the configuration answer: Ok result, no errors, and a body only when the
        /// settings are non-null.
        /// </summary>
        public static Message CreateGetDatabaseConnectionSettingsAnswer(string serverId, string messageId, DatabaseConnectionSettings databaseConnectionSettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);

            StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetDatabaseConnectionSettingsTag, AnswerResult.Ok, null, ref w);

            if (databaseConnectionSettings != null)
            {
                databaseConnectionSettings.SerializeObject(w);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();
            return (new Message(serverId, messageId, sw.ToString()));
        }

        /// <summary>
        /// The get and update parsers for database connection settings both reach
        /// DatabaseConnectionSettings.DeSerializeObject through the same private helper, so both
        /// accept the same layout.
        /// </summary>
        public static void GetGetDatabaseConnectionSettingsData(XmlReader xmlReader, out DatabaseConnectionSettings databaseConnectionSettings)
        {
            databaseConnectionSettings = GetDatabaseConnectionSettings(xmlReader);
        }

        private static DatabaseConnectionSettings GetDatabaseConnectionSettings(XmlReader xmlReader)
        {
            return (DatabaseConnectionSettings.DeSerializeObject(xmlReader));
        }

        public static Message CreateUpdateDatabaseConnectionSettingsMessage(string serverId, string messageId, DatabaseConnectionSettings databaseConnectionSettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);
            Message.CreateMessageHeader(serverId, messageId, UpdateDatabaseConnectionSettingsTag, ref w);
            if (databaseConnectionSettings != null)
            {
                databaseConnectionSettings.SerializeObject(w);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();

            return (new Message(serverId, messageId, sw.ToString()));
        }

        public static Message CreateUpdateDatabaseConnectionSettingsAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetUpdateDatabaseConnectionSettingsData(XmlReader xmlReader, out DatabaseConnectionSettings databaseConnectionSettings)
        {
            databaseConnectionSettings = GetDatabaseConnectionSettings(xmlReader);
        }

        #endregion Database Connection

        #region GIS
        public static Message CreateGetGisSettingsMessage(string serverId, string messageId)
        {
            var message = Message.CreateMessageElement(serverId, messageId, GetGisSettingsTag);
            var doc = message.OwnerDocument;

            return (new Message(serverId, messageId, doc.InnerXml));
        }

        /// <summary>
        /// Streamed like the other settings answers, with Ok and no errors; GisSettings writes
        /// itself into the open writer only when non-null.
        /// </summary>
        public static Message CreateGetGisSettingsAnswer(string serverId, string messageId, GisSettings gisSettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);

            StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetGisSettingsTag, AnswerResult.Ok, null, ref w);

            if (gisSettings != null)
            {
                gisSettings.SerializeObject(w);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();
            return (new Message(serverId, messageId, sw.ToString()));
        }

        /// <summary>
        /// The get and update GIS parsers share GetGisSettings and therefore read the same layout.
        /// </summary>
        public static void GetGetGisSettingsData(XmlReader xmlReader, out GisSettings gisSettings)
        {
            gisSettings = GetGisSettings(xmlReader);
        }

        private static GisSettings GetGisSettings(XmlReader xmlReader)
        {
            return (GisSettings.DeSerializeObject(xmlReader));
        }


        public static Message CreateUpdateGisSettingsMessage(string serverId, string messageId, GisSettings gisSettings)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);
            Message.CreateMessageHeader(serverId, messageId, UpdateGisSettingsTag, ref w);
            if (gisSettings != null)
            {
                gisSettings.SerializeObject(w);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();

            return (new Message(serverId, messageId, sw.ToString()));
        }

        public static Message CreateUpdateGisSettingsAnswer(string serverId, string messageId)
        {
            return Message.CreateStandardAnswer(serverId, messageId);
        }

        public static void GetUpdateGisSettingsData(XmlReader xmlReader, out GisSettings gisSettings)
        {
            gisSettings = GetGisSettings(xmlReader);
        }
        #endregion GIS

        #region ASE-Statuses

        /// <summary>
        /// A header-only request written through the XmlWriter path, unlike the DOM-built empty
        /// requests for proxy, authentication, database and GIS settings.
        /// </summary>
        public static Message CreateGetAseStatusesMessage(string serverId, string messageId)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);
            Message.CreateMessageHeader(serverId, messageId, GetAseStatusesTag, ref w);
            Message.CloseMessageHeader(ref w);
            w.Close();

            return (new Message(serverId, messageId, sw.ToString()));
        }

        /// <summary>
        /// Passes the caller's result and error list through to the header, where the other
        /// streamed Get answers use Ok and null. statuses goes in through WriteRaw, so it is
        /// inserted without escaping or checks and must already be well-formed XML, or the message
        /// will not be.
        /// </summary>
        public static Message CreateGetAseStatusesAnswer(string serverId, string messageId, AnswerResult answerResult,List<string> errorList, string statuses)
        {
            var sw = new StringWriter();
            var w = Message.CreateXmlWriter(sw);

            StandardAnswerMessage.CreateAnswerHeader(serverId, messageId, GetAseStatusesTag, answerResult, errorList, ref w);

            if (statuses != null)
            {
                w.WriteRaw(statuses);
            }

            Message.CloseMessageHeader(ref w);
            w.Close();
            return (new Message(serverId, messageId, sw.ToString()));
        }

        /// <summary>
        /// Returns the outer XML of an Ase element, or null when none is found. ReadOuterXml leaves
        /// the reader on the node after that element's end tag, which the loop's next Read then
        /// steps past, and each later Ase that is read replaces the earlier value. Read sits
        /// outside the try, so malformed XML throws to the caller, while errors from ReadOuterXml
        /// are logged and the scan continues.
        /// </summary>
        public static void GetGetAseStatusesData(XmlReader reader, out string aseStatus)
        {
            aseStatus = null;
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Ase")
                        {
                            // Process element start tag.
                            aseStatus = reader.ReadOuterXml();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }
        #endregion

    }
}
