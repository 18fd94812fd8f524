/*
 * Pairs a server name id with a backup server name id and an index, and converts the three values
 * to and from a BackupASEServer XML element with one child per value. Every value starts at -1,
 * which also stands for a value missing or unreadable in the XML. Serialization only creates the
 * element; the caller appends it to the document.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class BackupAseServer
{
        private int serverNameId;
        private int backupServerNameId;
        private int index;

        public int ServerNameId
        {
            get { return serverNameId; }
            set { serverNameId = value; }
        }

        public int BackupServerNameId
        {
            get { return backupServerNameId; }
            set { backupServerNameId = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// -1 in all three fields marks them as unset.
        /// </summary>
        public BackupAseServer()
        {
            serverNameId = -1;
            backupServerNameId = -1;
            index = -1;
        }

        public BackupAseServer(int serverNameId, int backupServerNameId, int index)
        {
            this.serverNameId = serverNameId;
            this.backupServerNameId = backupServerNameId;
            this.index = index;
        }

        /// <summary>
        /// The document serves only to create elements, so the returned element is not yet part of
        /// it; on any exception the error is logged and null returned.
        /// </summary>
        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                var backupAseServerElement = document.CreateElement("BackupASEServer");

                var serverNameIdElement = document.CreateElement("ServerNameId");
                // Numbers are written with ToString and read back with int.Parse, both in the
                // current culture.
                serverNameIdElement.InnerText = ServerNameId.ToString();
                backupAseServerElement.AppendChild(serverNameIdElement);

                serverNameIdElement = document.CreateElement("BackupServerNameId");
                serverNameIdElement.InnerText = BackupServerNameId.ToString();
                backupAseServerElement.AppendChild(serverNameIdElement);

                serverNameIdElement = document.CreateElement("Index");
                serverNameIdElement.InnerText = Index.ToString();
                backupAseServerElement.AppendChild(serverNameIdElement);

                return backupAseServerElement;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null element or one with another name. Children with other names are
        /// ignored, a missing child keeps -1, and text that int.Parse rejects is logged and also
        /// keeps -1, so a partly broken element still yields an object. A repeated child overwrites
        /// the earlier value.
        /// </summary>
        public static BackupAseServer DeSerializeObject(XmlElement element)
        {
            if (element == null || element.Name != "BackupASEServer")
            {
                return null;
            }
            var serverNameId = -1;
            var backupServerNameId = -1;
            var index = -1;
            foreach (XmlElement node in element)
            {
                switch (node.Name)
                {
                    case "ServerNameId":
                        try
                        {
                            serverNameId = int.Parse(node.InnerText);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                        break;
                    case "BackupServerNameId":
                        try
                        {
                            backupServerNameId = int.Parse(node.InnerText);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                        break;
                    case "Index":
                        try
                        {
                            index = int.Parse(node.InnerText);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                        break;
                }
            }
            return new BackupAseServer(serverNameId, backupServerNameId, index);
        }
}
}
