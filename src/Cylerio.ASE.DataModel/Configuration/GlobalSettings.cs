/*
 * Holds server-wide settings and converts them to and from XML: versions, maintenance and
 * expiration intervals, server name, installation path and four address/port pairs. Each typed
 * value has a string twin that parses input, logs failures and falls back to a previous or default
 * value. The hand-written SerializeObject and DeSerializeObject both go through those string
 * properties, so the same rules apply when loading. The constructor fills defaults through the
 * same setters, and DeSerializeObject starts from a new instance, so any element missing from the
 * XML keeps its constructor value.
 */
namespace Cylerio.ASE.DataModel.Configuration
{
    using System;
    using System.Net;
    using System.Xml;
    using System.Xml.Serialization;
    using Cylerio.CommonLibrary.Logging;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class GlobalSettings
    {
        /// <summary>
        /// Application version, kept separate from databaseVersion and written to XML through
        /// VersionString.
        /// </summary>
        private Version version;
        /// <summary>
        /// Typed view of the database version; XmlSerializer skips it, and the manual XML methods
        /// go through DatabaseVersionString instead.
        /// </summary>
        [XmlIgnore]
        public Version DatabaseVersion
        {
            get
            {
                return this.databaseVersion;
            }
            set
            {
                this.databaseVersion = value;
            }
        }

        [XmlIgnore]
        public string DatabaseVersionString
        {
            get
            {
                // A version that was never set, or whose text failed to parse, yields null rather
                // than a string.
                if (this.databaseVersion != null)
                {
                    return this.databaseVersion.ToString();
                }
                return null;
            }
            set
            {
                // new Version throws on null or malformed text such as "1.x"; that exception is
                // logged and the previous value stays in place.
                try
                {
                    this.databaseVersion = new Version(value);
                }
                catch (Exception e)
                {
                    new Exception(e.Message + Environment.NewLine
                                        + "   value: " + value);
                    Logger.LogException(e);
                }
            }
        }

        /// <summary>
        /// Backing fields for the properties below; the IP fields are assigned directly by
        /// IPAddress.TryParse through out arguments.
        /// </summary>
        private Version databaseVersion;
        private TimeSpan maintenanceTimeSpan;
        private TimeSpan expirationTimeSpan;
        private string serverName;
        private IPAddress ipAddress;
        private IPAddress asIpAddress;
        private IPAddress aspClientIpAddress;
        private IPAddress guiIpAddress;

        [XmlIgnore]
        public TimeSpan MaintenanceTimeSpan
        {
            get { return this.maintenanceTimeSpan; }
            set
            {
                // Values under one minute, including zero and negative spans, are replaced by 24
                // hours; e.g. setting 30 seconds stores 1.00:00:00.
                if (this.maintenanceTimeSpan != value)
                {
                    this.maintenanceTimeSpan = value;
                    if (this.maintenanceTimeSpan.TotalMinutes < 1)
                    {
                        this.maintenanceTimeSpan = new TimeSpan(24, 0, 0);
                    }
                }
            }
        }

        [XmlIgnore]
        public string MaintenanceTimeSpanString
        {
            get { return this.maintenanceTimeSpan.ToString(); }
            set
            {
                TimeSpan tempTimeSpan;
                // A failed parse leaves tempTimeSpan at TimeSpan.Zero, which the
                // MaintenanceTimeSpan setter turns into 24 hours, so bad text like "abc" never
                // raises.
                TimeSpan.TryParse(value, out tempTimeSpan);
                this.MaintenanceTimeSpan = tempTimeSpan;
            }
        }


        [XmlIgnore]
        public TimeSpan ExpirationTimeSpan
        {
            get { return this.expirationTimeSpan; }
            set
            {
                if (this.expirationTimeSpan != value)
                {
                    this.expirationTimeSpan = value;
                    // Anything below one minute falls back to seven days; e.g. 0 or -5 minutes
                    // becomes 7.00:00:00.
                    if (this.expirationTimeSpan.TotalMinutes < 1)
                    {
                        this.expirationTimeSpan = new TimeSpan(7, 0, 0, 0);
                    }
                }
            }
        }

        [XmlIgnore]
        public string ExpirationTimeSpanString
        {
            get { return this.expirationTimeSpan.ToString(); }
            set
            {
                TimeSpan tempTimeSpan;
                // An unparsable string becomes TimeSpan.Zero and so ends up as the seven-day
                // fallback.
                TimeSpan.TryParse(value, out tempTimeSpan);
                this.ExpirationTimeSpan = tempTimeSpan;
            }
        }

        [XmlIgnore]
        public Version Version
        {
            get
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        [XmlElement(ElementName = "Version")]
        public string VersionString
        {
            get
            {
                return this.version.ToString();
            }
            set
            {
                // Same rule as DatabaseVersionString: unparsable text is logged and leaves the
                // current version unchanged.
                try
                {
                    this.version = new Version(value);
                }
                catch (Exception e)
                {
                    new Exception(e.Message + Environment.NewLine
                                        + "   value: " + value);
                    Logger.LogException(e);
                }
            }
        }

        public string InstallationPath
        {
            get; set;
        }

        public string ServerName
        {
            get { return this.serverName; }
            set
            {
                // Null or empty names are ignored, so the last non-empty name, initially the
                // machine name, is kept.
                if (!string.IsNullOrEmpty(value))
                {
                    if (this.serverName != value)
                    {
                        this.serverName = value;
                    }
                }
            }
        }
        //Ip address to communicate with the AseServer.
        [XmlIgnore]
        public IPAddress IpAddress
        {
            get { return this.ipAddress; }
            set
            {
                this.ipAddress = value;
            }
        }

        [XmlElement(ElementName = "IpAddress")]
        public string IpAddressString
        {
            get
            {
                // Returns an empty string instead of null so the XML writers always get a value;
                // reading that empty string back is ignored by the setter, which keeps the current
                // address.
                if (ipAddress != null)
                {
                    return ipAddress.ToString();
                }
                return string.Empty;
            }
            set
            {
                // Empty input changes nothing; a string that is not a valid address clears
                // ipAddress to null, which also makes IpEndPoint return null.
                if (!string.IsNullOrEmpty(value))
                {
                    if (!IPAddress.TryParse(value, out this.ipAddress))
                    {
                        Logger.LogError("Failed to Parse " + value + " as an ipAddress");
                        this.ipAddress = null;
                    }
                }
            }
        }

        //Port to communicate with the AseServer.
        public int Port
        {
            get; set;
        }

        [XmlIgnore]
        public IPEndPoint IpEndPoint
        {
            get
            {
                // A new IPEndPoint is built on every read from the current address and Port;
                // IPEndPoint rejects ports outside 0 to 65535 with an exception.
                if (ipAddress == null)
                {
                    return null;
                }
                return new IPEndPoint(this.ipAddress, Port);
            }
        }

        /// <summary>
        /// Not handled by XmlSerializer; SerializeObject embeds it as XML text inside an ASEServer
        /// element instead.
        /// </summary>
        [XmlIgnore]
        public AseServer AseServer
        {
            get; set;
        }

        [XmlIgnore]
        public IPAddress AsIpAddress
        {
            get { return this.asIpAddress; }
            set
            {
                this.asIpAddress = value;
            }
        }

        [XmlElement(ElementName = "AsIpAddress")]
        public string AsIpAddressString
        {
            get
            {
                if (asIpAddress == null)
                {
                    return string.Empty;
                }
                return asIpAddress.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // IPAddress.TryParse assigns null to asIpAddress when it fails, so an invalid
                    // string clears the stored address even without an explicit reset.
                    if (!IPAddress.TryParse(value, out this.asIpAddress))
                    {
                        Logger.LogError("Failed to Parse " + value + " as an ipAddress");
                    }
                }
            }
        }

        public int AsPort
        {
            get; set;
        }

        [XmlIgnore]
        public IPEndPoint AsIpEndPoint
        {
            get
            {
                // Null until an AS address is configured; the constructor leaves the address null
                // and AsPort at 0.
                if (asIpAddress == null)
                {
                    return null;
                }
                return new IPEndPoint(this.asIpAddress, AsPort);
            }
        }

        [XmlIgnore]
        public IPAddress AspClientIpAddress
        {
            get { return this.aspClientIpAddress; }
            set
            {
                this.aspClientIpAddress = value;
            }
        }

        [XmlElement(ElementName = "AspClientIpAddress")]
        public string AspClientIpAddressString
        {
            get
            {
                if (aspClientIpAddress == null)
                {
                    return string.Empty;
                }
                return aspClientIpAddress.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // As with AsIpAddressString, a failed parse leaves aspClientIpAddress null
                    // through the out argument.
                    if (!IPAddress.TryParse(value, out this.aspClientIpAddress))
                    {
                        Logger.LogError("Failed to Parse " + value + " as an ipAddress");
                    }
                }
            }
        }

        public int AspClientPort
        {
            get; set;
        }

        [XmlIgnore]
        public IPEndPoint AspClientIpEndPoint
        {
            get
            {
                // Null while no ASP client address is set, which is the constructor default.
                if (aspClientIpAddress == null)
                {
                    return null;
                }
                return new IPEndPoint(this.aspClientIpAddress, AspClientPort);
            }
        }





        [XmlIgnore]
        public IPAddress GuiIpAddress
        {
            get { return this.guiIpAddress; }
            set
            {
                this.guiIpAddress = value;
            }
        }

        [XmlElement(ElementName = "GuiIpAddress")]
        public string GuiIpAddressString
        {
            get
            {
                if (guiIpAddress == null)
                {
                    return string.Empty;
                }
                return guiIpAddress.ToString();
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // A failed parse clears guiIpAddress through the out argument and is logged.
                    if (!IPAddress.TryParse(value, out this.guiIpAddress))
                    {
                        Logger.LogError("Failed to Parse " + value + " as an ipAddress");
                    }
                }
            }
        }

        public int GuiPort
        {
            get; set;
        }

        [XmlIgnore]
        public IPEndPoint GuiIpEndPoint
        {
            get
            {
                if (guiIpAddress == null)
                {
                    return null;
                }
                return new IPEndPoint(this.guiIpAddress, GuiPort);
            }
        }
 

        public GlobalSettings()
        {
            MaintenanceTimeSpan = new TimeSpan(1, 0, 0, 0);
            ExpirationTimeSpan = new TimeSpan(7,0,0,0);
            IpAddressString = "127.0.0.1";
            Port = 13003;
            AsIpAddress = null;
            AsPort = 0;
            AspClientIpAddress = null;
            AspClientPort = 0;
            GuiIpAddress = null;
            GuiPort = 0;
            Version = Cylerio.ASE.CommonLibrary.Constants.CurrentVersion;
            ServerName = Environment.MachineName;
            // Built last because it uses ServerName, IpAddressString and Port set just above;
            // moving it earlier would hand it a null name, an empty address string and port 0.
            AseServer = new AseServer(-1, ServerName, IpAddressString, Port);
        }

        /// <summary>
        /// Writes one GlobalSettings element with a child per setting, taking values from the
        /// string properties so unset addresses become empty text. Exceptions are logged here and
        /// not passed to the caller.
        /// </summary>
        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement("GlobalSettings");
                // Element names must match the case labels in DeSerializeObject character for
                // character; for the AS, ASP client and GUI entries they differ in casing from the
                // XmlElement names on the properties, which only XmlSerializer uses.
                xmlWriter.WriteElementString("Version", this.VersionString);
                xmlWriter.WriteElementString("DatabaseVersion", this.DatabaseVersionString);
                xmlWriter.WriteElementString("MaintenanceTimeSpan", this.MaintenanceTimeSpanString);
                xmlWriter.WriteElementString("ExpirationTimeSpan", this.ExpirationTimeSpanString);
                xmlWriter.WriteElementString("ServerName", this.ServerName);
                xmlWriter.WriteElementString("InstallationPath", InstallationPath);
                xmlWriter.WriteElementString("IpAddress", this.IpAddressString);
                xmlWriter.WriteElementString("Port", this.Port.ToString());
                xmlWriter.WriteElementString("ASIPAddress", this.AsIpAddressString);
                xmlWriter.WriteElementString("ASPort", this.AsPort.ToString());
                xmlWriter.WriteElementString("ASPClientIPAddress", this.AspClientIpAddressString);
                xmlWriter.WriteElementString("ASPClientPort", this.AspClientPort.ToString());
                xmlWriter.WriteElementString("GuiIPAddress", this.GuiIpAddressString);
                xmlWriter.WriteElementString("GuiPort", this.GuiPort.ToString());
                if (AseServer != null)
                {
                    // AseServer serializes itself into a fresh XmlDocument; its OuterXml is
                    // written as element text, so the writer escapes it as characters rather than
                    // nesting elements, and DeSerializeObject parses that text back with LoadXml.
                    var xmlDoc = AseServer.SerializeObject(new XmlDocument());
                    var xmlString = xmlDoc.OuterXml;
                    xmlWriter.WriteElementString("ASEServer", xmlString);
                }
                xmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Scans every node to the end of the reader, remembering the name of the last element
        /// opened and assigning the next text or CDATA node to the matching setting. Starting from
        /// a freshly constructed object means missing elements keep their defaults, unknown names
        /// are ignored, and a repeated element overwrites the earlier value.
        /// </summary>
        public static GlobalSettings DeSerializeObject(XmlReader xmlReader)
        {
            var globalSettings = new GlobalSettings();
            var currentElement = "";
            try
            {
                while (xmlReader.Read())
                {
                    // Per-node guard: a value that throws, such as invalid XML inside ASEServer,
                    // is logged and reading moves on to the next node.
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Only the name is recorded here; the value arrives as a following
                                // text node, and end tags do not reset it.
                                currentElement = xmlReader.Name;
                                break;
                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                if (!string.IsNullOrEmpty(currentElement))
                                {
                                    
                                    switch (currentElement)
                                    {
                                        case "Version":
                                            globalSettings.VersionString = xmlReader.Value;
                                            break;
                                        case "DatabaseVersion":
                                            globalSettings.DatabaseVersionString = xmlReader.Value;
                                            break;
                                        case "MaintenanceTimeSpan":
                                            globalSettings.MaintenanceTimeSpanString = xmlReader.Value;
                                            break;
                                        case "ExpirationTimeSpan":
                                            globalSettings.ExpirationTimeSpanString = xmlReader.Value;
                                            break;
                                        case "ServerName":
                                            globalSettings.ServerName = xmlReader.Value;
                                            break;
                                        case "InstallationPath":
                                            globalSettings.InstallationPath = xmlReader.Value;
                                            break;
                                        case "IpAddress":
                                            globalSettings.IpAddressString = xmlReader.Value;
                                            break;
                                        case "Port":
                                            int port;
                                            // A non-numeric port is skipped, leaving the default;
                                            // e.g. <Port>abc</Port> keeps 13003.
                                            if (int.TryParse(xmlReader.Value, out port))
                                            {
                                                globalSettings.Port = port;
                                            }
                                            break;
                                        case "ASIPAddress":
                                            globalSettings.AsIpAddressString = xmlReader.Value;
                                            break;
                                        case "ASPort":
                                            int asPort;
                                            if (int.TryParse(xmlReader.Value, out asPort))
                                            {
                                                globalSettings.AsPort = asPort;
                                            }
                                            break;
                                        case "ASPClientIPAddress":
                                            globalSettings.AspClientIpAddressString = xmlReader.Value;
                                            break;
                                        case "ASPClientPort":
                                            int aspClientPort;
                                            if (int.TryParse(xmlReader.Value, out aspClientPort))
                                            {
                                                globalSettings.AspClientPort = aspClientPort;
                                            }
                                            break;
                                        case "GuiIPAddress":
                                            globalSettings.GuiIpAddressString = xmlReader.Value;
                                            break;
                                        case "GuiPort":
                                            int guiPort;
                                            if (int.TryParse(xmlReader.Value, out guiPort))
                                            {
                                                globalSettings.GuiPort = guiPort;
                                            }
                                            break;
                                        case "ASEServer":
                                            var xmlDoc = new XmlDocument();
                                            // The element text holds AseServer's own XML as
                                            // written by SerializeObject; if it fails to parse,
                                            // the error is logged and the constructor's AseServer
                                            // remains.
                                            xmlDoc.LoadXml(xmlReader.Value);
                                            globalSettings.AseServer = AseServer.DeSerializeObject(xmlDoc.DocumentElement);
                                            break;
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                return globalSettings;
            }
            catch (Exception ex)
            {
                // Reached when the reader itself fails, such as on malformed XML; the caller then
                // gets null instead of partly filled settings.
                Logger.LogException(ex);
            }
            return null;
        }
    }
}
