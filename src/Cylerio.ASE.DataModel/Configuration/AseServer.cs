#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Cylerio.ASE.DataModel.Interfaces;

using Cylerio.CommonLibrary.Logging;

#endregion

namespace Cylerio.ASE.DataModel.Configuration
{
    #region Class AseServer

    /// <summary>
    /// Defines AseServer object for AseConfigurationManger.
    /// </summary>
    [ComVisible(false)]
    public class AseServer : IAseServer, IId_Object
    {
        #region Private Members

        /// <summary>
        /// -1 marks an id that was not set. DeSerializeObject keeps -1 when Id is missing or
        /// unparseable.
        /// </summary>
        private int _id = -1;
        private string _serverName = "AseServer";
        private string _ipString = "127.0.0.1";
        /// <summary>
        /// DeSerializeObject uses the same 13003 default when Port is missing or invalid. Keep the
        /// two in step.
        /// </summary>
        private int _serverPort = 13003;
        private IList<int> _templates = new List<int>();
        private IDictionary<int, int> _backupAseServers = new Dictionary<int, int>();

        #endregion

        #region Public Members
        #region Properties

        #region IID

        /// <summary>
        /// Gets or sets database id for this object.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets readonly text of object
        /// </summary>
        public string Text
        {
            get { return ServerName; }
        }

        #endregion

        /// <summary>
        /// Gets or sets server name.
        /// </summary>
        public string ServerName
        {
            get
            {
                return _serverName;
            }

            set
            {
                // Null or empty values are ignored here. The constructors and Sync assign the
                // field directly, so DeSerializeObject can still pass an empty name through.
                if (!String.IsNullOrEmpty(value))
                {
                    _serverName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets ip address.
        /// </summary>
        public string IpAddress
        {
            get
            {
                return _ipString;
            }

            // Not validated. IPEndPoint returns null for anything that does not parse as an
            // address.
            set
            {
                _ipString = value;
            }
        }

        /// <summary>
        /// Gets or sets server port.
        /// </summary>
        public int ServerPort
        {
            get
            {
                return _serverPort;
            }

            set
            {
                _serverPort = value;
            }
        }

        /// <summary>
        /// Gets or sets belonged templates.
        /// Is a list of template ids belonged to this ase server.
        /// </summary>
        public IList<int> Templates
        {
            get
            {
                return _templates;
            }

            // Keep this non-null. HasTemplates tolerates null, but SerializeObject iterates the
            // list and returns null after the exception.
            set
            {
                _templates = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether has templates or not.
        /// </summary>
        public bool HasTemplates
        {
            get
            {
                return (_templates != null && _templates.Count > 0);
            }
        }

        /// <summary>
        /// Gets or sets backup ase servers.
        /// Is a list of backup ase server ids as key and priority as value.
        /// </summary>
        public IDictionary<int, int> BackupAseServers
        {
            get
            {
                return _backupAseServers;
            }

            // Keep this non-null for the same reason as Templates. Keys are backup server ids and
            // values are their priorities.
            set
            {
                _backupAseServers = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether has backup aseServers or not.
        /// </summary>
        public bool HasBackupAseServers
        {
            get
            {
                return (_backupAseServers != null && _backupAseServers.Count > 0);
            }
        }

        /// <summary>
        /// Gets an ip end point generated from ip address and server port.
        /// </summary>
        [XmlIgnore]
        public IPEndPoint IPEndPoint
        {
            get
            {
                IPAddress ipAddress;

                return IPAddress.TryParse(_ipString ?? "", out ipAddress) ? new IPEndPoint(ipAddress, ServerPort) : null;
            }
        }
        
        /// <summary>
        /// Gets or sets connected msServers.
        /// The Int value is the order of itration.
        /// </summary>
        [XmlIgnore]
        public Dictionary<MsServer, int> MsServers
        {
            // Keyed by MsServer instance, with the order as value. The lookups below scan by Id
            // instead of using the dictionary key.
            get; set;
        }

        /// <summary>
        /// Gets a value indicating whether ase serves is connected to any msServers.
        /// </summary>
        public bool HasMsServers
        {
            get
            {
                if (MsServers != null && MsServers.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }


        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AseServer"/> class.
        /// </summary>
        public AseServer()
        {
            // Instantiating empty ms servers.
            MsServers = new Dictionary<MsServer, int>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AseServer"/> class.
        /// </summary>
        /// <param name="id">Adefinded id for ase server from database.</param>
        /// <param name="serverName">Name of server.</param>
        /// <param name="ipAddress">Ip address as string to connect to.</param>
        /// <param name="serverPort">Server port to connect to.</param>
        public AseServer(int id, string serverName, string ipAddress, int serverPort)
            : this()
        {
            _id = id;
            _serverName = serverName;
            _ipString = ipAddress;
            _serverPort = serverPort;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AseServer"/> class.
        /// </summary>
        /// <param name="id">Adefinded id for ase server from database.</param>
        /// <param name="serverName">Name of server.</param>
        /// <param name="ipAddress">Ip address as string to connect to.</param>
        /// <param name="serverPort">Server port to connect to.</param>
        /// <param name="templates">Belonged templates.</param>
        /// <param name="backupAseServers">Backup ase servers.</param>
        /// <param name="msServers">Connected MS Servers.</param>
        public AseServer(int id, string serverName, string ipAddress, int serverPort, IList<int> templates, IDictionary<int, int> backupAseServers, Dictionary<MsServer, int> msServers)
            : this(id, serverName, ipAddress, serverPort)
        {
            _templates = templates;
            _backupAseServers = backupAseServers;
            MsServers = msServers;
        }
        #endregion

        #region overall member functions

        /// <summary>
        /// Linear scan by Id that returns the first match in enumeration order, or null. It throws
        /// if MsServers has been set to null.
        /// </summary>
        public MsServer GetMsServer(int msServerId)
        {
            foreach (var entry in MsServers)
            {
                if (entry.Key.Id == msServerId)
                {
                    return entry.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored order value, or -1 when no server has that id.
        /// </summary>
        public int GetMsServerIndex(int serverId)
        {
            foreach (var entry in MsServers)
            {
                if (entry.Key.Id == serverId)
                {
                    return entry.Value;
                }
            }

            return -1;
        }

        #endregion

        #region serialize and deserialize

        /// <summary>
        /// Sterializes ASE Server object properties to a xml element.
        /// </summary>
        /// <param name="document">Xml document for preparing a new element.</param>
        /// <returns>Serialized ASE Sever xml element.
        /// Null if can not serialize property.</returns>
        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                // Children are written as Id, ServerName, IpAddress, Port, Templates,
                // BackupASEServers, MSServers. DeSerializeObject matches them by name, so their
                // order does not matter when reading.
                XmlElement mainElement = document.CreateElement("ASEServer");

                XmlElement idelement = document.CreateElement("Id");
                idelement.InnerText = Id.ToString();
                mainElement.AppendChild(idelement);

                XmlElement serverNameElement = document.CreateElement("ServerName");
                serverNameElement.InnerText = ServerName;
                mainElement.AppendChild(serverNameElement);

                XmlElement ipaddEelement = document.CreateElement("IpAddress");
                ipaddEelement.InnerText = IpAddress;
                mainElement.AppendChild(ipaddEelement);

                XmlElement portelement = document.CreateElement("Port");
                portelement.InnerText = ServerPort.ToString();
                mainElement.AppendChild(portelement);

                // Templates and BackupASEServers are always written, even when empty. MSServers is
                // written only when it has entries.
                XmlElement templatesElement = document.CreateElement("Templates");
                mainElement.AppendChild(templatesElement);
                foreach (int templateId in Templates)
                {
                    XmlElement templateElement = document.CreateElement("Template");
                    var templateIdAttr = document.CreateAttribute("TemplateId");
                    templateIdAttr.Value = templateId.ToString();
                    templateElement.Attributes.Append(templateIdAttr);
                    templatesElement.AppendChild(templateElement);
                }

                XmlElement backupServersElement = document.CreateElement("BackupASEServers");
                mainElement.AppendChild(backupServersElement);
                foreach (var backupAseServerIndex in BackupAseServers)
                {
                    XmlElement backupServerElement = document.CreateElement("BackupASEServer");

                    XmlAttribute backupServerNameIdAttr = document.CreateAttribute("BackupServerNameId");
                    backupServerNameIdAttr.Value = backupAseServerIndex.Key.ToString();
                    backupServerElement.Attributes.Append(backupServerNameIdAttr);

                    // Index holds the backup priority, which is the dictionary value.
                    XmlAttribute indexAttr = document.CreateAttribute("Index");
                    indexAttr.Value = backupAseServerIndex.Value.ToString();
                    backupServerElement.Attributes.Append(indexAttr);

                    backupServersElement.AppendChild(backupServerElement);
                }

                if (MsServers != null && MsServers.Count > 0)
                {
                    XmlElement msServersElement = document.CreateElement("MSServers");
                    mainElement.AppendChild(msServersElement);
                    foreach (var entry in MsServers)
                    {
                        XmlElement msServerOrderElement = document.CreateElement("MsServerOrder");
                        msServersElement.AppendChild(msServerOrderElement);

                        // Each MsServerOrder element holds the order value followed by the
                        // server's own element. DeSerializeMsServerOrder expects this pair.
                        XmlElement indexElement = document.CreateElement("Index");
                        indexElement.InnerText = entry.Value.ToString();
                        msServerOrderElement.AppendChild(indexElement);

                        indexElement = entry.Key.SerializeObject(document);
                        msServerOrderElement.AppendChild(indexElement);
                    }
                }

                return mainElement;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            // Any exception gives null, so callers must check the result.
            return null;
        }

        /// <summary>
        /// Deserilize element to the object.
        /// </summary>
        /// <param name="element">Element to be deserilized.</param>
        /// <returns>An AseServer object.
        /// Null if can not be deserilized.</returns>
        public static AseServer DeSerializeObject(XmlElement element)
        {
            // Defaults used when an element is missing: id -1, empty name and address, port 13003,
            // and empty collections.
            var id = -1;
            var serverName = "";
            var ipAddress = "";
            var serverPort = 13003;
            var templates = new List<int>();
            var backupAseServers = new Dictionary<int, int>();
            var msServers = new Dictionary<MsServer, int>();

            // The root element must be named exactly ASEServer, otherwise the result is null.
            if (element == null || element.Name != "ASEServer")
            {
                return null;
            }

            foreach (XmlElement child in element)
            {
                switch (child.Name)
                {
                    #region id
                    case "Id":
                        try
                        {
                            // On a parse failure the error is logged and id stays -1.
                            id = Int32.Parse(child.InnerText);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                        break;
                    #endregion
                    #region ServerName
                    case "ServerName":
                        {
                            // An empty element yields "". That reaches the constructor unchanged
                            // and bypasses the ServerName setter's rule.
                            serverName = child.InnerText ?? "";
                        }
                        break;
                    #endregion
                    #region ipAddress
                    case "IpAddress":
                        {
                            ipAddress = child.InnerText ?? "";
                        }
                        break;
                    #endregion
                    #region serverPort
                    case "Port":
                        try
                        {
                            serverPort = Int32.Parse(child.InnerText);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                        break;
                    #endregion
                    #region templates
                    case "Templates":
                        {
                            // A later Templates element replaces an earlier one. Non-numeric
                            // TemplateId values are skipped without logging.
                            templates = new List<int>();

                            foreach (var templateItem in child.Cast<XmlElement>().Where(innerChild => innerChild.Name == "Template" && innerChild.HasAttribute("TemplateId")))
                            {
                                int templateId;

                                if (Int32.TryParse(templateItem.GetAttribute("TemplateId"), out templateId))
                                {
                                    templates.Add(templateId);
                                }
                            }
                        }
                        break;
                    #endregion
                    #region backupAseServers
                    case "BackupASEServers":
                        {
                            // Entries from several BackupASEServers elements accumulate, unlike
                            // Templates, which is reset.
                            foreach (var backupAseServerItems in child.Cast<XmlElement>().Where(innerChild => innerChild.Name == "BackupASEServer" && innerChild.HasAttribute("BackupServerNameId") && innerChild.HasAttribute("Index")))
                            {
                                try
                                {
                                    int serverNameId;
                                    int index;

                                    var hasServerNameAttribute = Int32.TryParse(backupAseServerItems.GetAttribute("BackupServerNameId"), out serverNameId);
                                    var hasIndexAttribure = Int32.TryParse(backupAseServerItems.GetAttribute("Index"), out index);

                                    if (hasServerNameAttribute && hasIndexAttribure)
                                    {
                                        // Add throws on a duplicate BackupServerNameId. The catch
                                        // logs it, so the first occurrence wins.
                                        backupAseServers.Add(serverNameId, index);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogException(ex);
                                    continue;
                                }
                            }
                        }
                        break;
                    #endregion
                    #region msServers
                    case "MSServers":
                        {
                            foreach (XmlElement msServerOrderElement in child)
                            {
                                var kvp = DeSerializeMsServerOrder(msServerOrderElement);
                                // A pair without an MSServer element has a null key and is
                                // dropped.
                                if (kvp.Key != null)
                                {
                                    msServers.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }
                        break;
                    #endregion
                    default:
                        break;
                }
            }

            var aseServer = new AseServer(id, serverName, ipAddress, serverPort, templates, backupAseServers, msServers);
            
            return aseServer;
        }

        public static KeyValuePair<MsServer, int> DeSerializeMsServerOrder(XmlElement element)
        {
            // Index defaults to 0. An invalid Index stops the loop, so an MSServer element after
            // it is not read and the caller drops the pair.
            var index = 0;
            MsServer msServer = null;

            try
            {
                foreach (XmlElement child in element)
                {
                    switch (child.Name)
                    {
                        case "Index":
                            index = XmlConvert.ToInt32(child.InnerText);
                            break;
                        case "MSServer":

                            msServer = MsServer.DeSerializeObject(child);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            var msServerOrder = new KeyValuePair<MsServer, int>(msServer, index);

            return msServerOrder;
        }
        #endregion

        #region Overrided Functions

        /// <summary>
        /// Syncs this object with desired id Object
        /// </summary>
        /// <param name="idObject">source id object to sync with this object</param>
        public void Sync(IId_Object idObject)
        {
            // Anything that is not an AseServer is ignored. Id and MsServers are not copied, and
            // the two collections are shared by reference rather than cloned.
            var idObjectAseServer = idObject as AseServer;

            if (idObjectAseServer == null)
            {
                return;
            }

            _serverName = idObjectAseServer._serverName;
            _ipString = idObjectAseServer._ipString;
            _serverPort = idObjectAseServer._serverPort;
            _templates = idObjectAseServer._templates;
            _backupAseServers = idObjectAseServer._backupAseServers;
        }

        /// <summary>
        /// Converts server definition to string.
        /// </summary>
        /// <returns>Server string.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("ASEServer::Id:");
            sb.Append(_id);
            sb.Append(";ServerName:");
            sb.Append(_serverName);
            sb.Append(";IpAddress:");
            sb.Append(_ipString);
            sb.Append(";ServerPort:");
            sb.Append(_serverPort);
            sb.Append(";");
            return sb.ToString();
        }

        #endregion
        #endregion
    }

    #endregion




    #region AseServerComparer class

    /// <summary>
    /// Null sorts first, and other servers sort by the text of ToString. Because the id is compared
    /// as text, Id 10 sorts before Id 9. CompareTo also uses the current culture.
    /// </summary>
    [ComVisible(false)]
    public class AseServerComparer : IComparer<AseServer>
    {
        #region IComparer<AseServer> Members

        public int Compare(AseServer x, AseServer y)
        {
            // return zero if both objects are null.
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;   // return negative value if first is smaller than second
            }
            if (y == null)
            {
                return 1;   //return positive value if second is smaller than first.
            }

            // compare concatenated strings of object
            // it is not possible to ensure that object strings are not equal.
            return x.ToString().CompareTo(y.ToString());
        }

        #endregion
    }

    #endregion
}
