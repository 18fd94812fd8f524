/*
 * Holds the settings needed to reach a database and turns them into a connection string whose form
 * depends on the database type. Every property setter raises PropertyChanged with the property's
 * name, while DeSerializeObject fills the backing fields directly, so loading raises no events.
 * SerializeObject writes one DatabaseConnectionSettings element with a child per setting, and
 * DeSerializeObject reads the same layout back, converting the type through DatabaseTypeConvertor.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.CommonLibrary.Database
{
    [ComVisible(false)]
    public class DatabaseConnectionSettings : IDatabaseConnectionSettings
    {
        public const string DatabaseConnectionSettingsTag = "DatabaseConnectionSettings";

        public event PropertyChangedEventHandler PropertyChanged;

        private DatabaseType databaseType;
        private string serverName;
        private string databaseName;
        private string userName;
        private string password;

        public DatabaseType DatabaseType
        {
            get { return databaseType; }
            // Each setter here raises the event even when the new value equals the old one.
            set { databaseType = value; NotifyPropertyChanged("DatabaseType"); }
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; NotifyPropertyChanged("ServerName"); }
        }

        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; NotifyPropertyChanged("DatabaseName"); }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; NotifyPropertyChanged("UserName"); }
        }

        public string Password
        {
            get { return password; }
            set { password = value; NotifyPropertyChanged("Password"); }
        }

        public string ConnectionString
        {
            get
            {
                // Both Access types put DatabaseName in Data Source and ignore ServerName; MSSQL
                // uses server and catalog keys; MySQL and any other value fall to the
                // Server/Database/Uid/Pwd form. Example: MSSQL with server db1 and database Ase
                // starts "Data Source=db1;Initial Catalog=Ase;", followed by the user id and
                // password.
                switch (databaseType)
                {
                    case DatabaseType.Access:
                        return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + databaseName + ";User Id=" + userName + ";Password=" + password + ";";
                    case DatabaseType.Access2007:
                        return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + databaseName + ";User Id=" + userName + ";Password=" + password + ";";
                    case DatabaseType.MSSQL:
                        return "Data Source=" + serverName + ";Initial Catalog=" + databaseName + ";User Id=" + userName + ";Password=" + password + ";";
                    default:
                        return "Server=" + serverName + ";Database=" + databaseName + ";Uid=" + userName + ";Pwd=" + password + ";";
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while no handler is attached, so the event is raised only
            // when someone listens.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(DatabaseConnectionSettingsTag);
            // A type that ToString does not name writes null, which gives an empty element; on
            // reading, an empty element has no text node and leaves the field at its default.
            xmlWriter.WriteElementString("DatabaseType", DatabaseTypeConvertor.ToString(databaseType));
            xmlWriter.WriteElementString("ServerName", serverName);
            xmlWriter.WriteElementString("DatabaseName", databaseName);
            xmlWriter.WriteElementString("UserName", userName);
            xmlWriter.WriteElementString("Password", password);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads the settings from the first DatabaseConnectionSettings element the reader reaches
        /// </summary>
        public static DatabaseConnectionSettings DeSerializeObject(XmlReader xmlReader)
        {
            try
            {
                // ReadToFollowing skips forward to the next start element with this name anywhere
                // later in the stream, not only at the current level; if there is none, or the
                // reader is null, the result is null.
                if (xmlReader != null && xmlReader.ReadToFollowing(DatabaseConnectionSettingsTag))
                {
                    var settings = new DatabaseConnectionSettings();
                    // The subtree reader stops at this element's end, so nothing after it is read
                    // into the settings.
                    var subtree = xmlReader.ReadSubtree();
                    string lastElement = null;
                    while (subtree.Read())
                    {
                        if (subtree.NodeType == XmlNodeType.Element)
                        {
                            lastElement = subtree.Name;
                        }
                        else if (subtree.NodeType == XmlNodeType.Text || subtree.NodeType == XmlNodeType.CDATA)
                        {
                            // Only text that follows a start tag is used, and lastElement is not
                            // reset at end tags; unknown names are ignored, and missing ones leave
                            // their field unset.
                            switch (lastElement)
                            {
                                case "DatabaseType":
                                    // Text that ToEnum does not recognise becomes Access.
                                    settings.databaseType = DatabaseTypeConvertor.ToEnum(subtree.Value);
                                    break;
                                case "ServerName":
                                    settings.serverName = subtree.Value;
                                    break;
                                case "DatabaseName":
                                    settings.databaseName = subtree.Value;
                                    break;
                                case "UserName":
                                    settings.userName = subtree.Value;
                                    break;
                                case "Password":
                                    settings.password = subtree.Value;
                                    break;
                            }
                        }
                    }
                    return settings;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading is logged and gives null, never a half-filled object.
                Logger.LogException(ex);
            }
            return null;
        }
    }
}
