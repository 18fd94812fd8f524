namespace Cylerio.ASE.DataModel.Configuration
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Xml;

    using Cylerio.ASE.DataModel.Interfaces;
    using Cylerio.CommonLibrary.Logging;

    /// <summary>
    /// Class represents the configuration of a ASE server
    /// </summary>
    [ComVisible(false)]
    public class MsServer : IMsServer, IId_Object
    {
        #region fields
        private int id;
        private string name;
        private string url;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the ID of an IId_Object class.
        /// </summary>
        public int Id
        {
            set { id = value; }
            get { return id; }
        }

        /// <summary>
        /// Display text is the Name, so a null Name gives null text.
        /// </summary>
        public string Text { get { return Name; } }

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public string Url
        {
            set { url = value; }
            get { return url; }
        }

        #endregion

        #region contructors
        /// <summary>
        /// Initializes a new instance of the MsServer class.
        /// </summary>
        public MsServer() : this(-1, "MS1", "http://127.0.0.1/Cylerio/alertserver/asinterface.php")
        {
        }

        /// <param name="id">The id of the Server.</param>
        /// <param name="name">The name of the Server.</param>
        /// <param name="url">The url of the Server.</param>
        /// <summary>
        /// Initializes a new instance of the MsServer class.
        /// </summary>
        public MsServer(int id, string name, string url)
        {
            this.id = id;
            this.name = name;
            this.url = url;
        }

        #endregion

        #region Methods


        /// <summary>
        /// Element names must match those read by DeSerializeObject. Any exception is logged and
        /// null is returned in place of a partial element.
        /// </summary>
        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                XmlElement rootElement = document.CreateElement("MSServer");

                // MsServer ID                        
                XmlElement idElement = document.CreateElement("Id");
                idElement.InnerText = Id.ToString();
                rootElement.AppendChild(idElement);

                // MsServer Name                
                idElement = document.CreateElement("Name");
                idElement.InnerText = Name;
                rootElement.AppendChild(idElement);

                // MsServer Url                
                idElement = document.CreateElement("Url");
                idElement.InnerText = Url;
                rootElement.AppendChild(idElement);

                return rootElement;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }


        public static MsServer DeSerializeObject(XmlElement element)
        {

            // A null element or one with another name gives null, not an exception.
            if (element == null || element.Name != "MSServer") return null;
            
            // Defaults for missing children. A missing Id gives 0, not the -1 of the parameterless
            // constructor.
            int id = 0;
            var name = "";
            var url = "http://127.0.0.1/Cylerio/alertserver/asinterface.php";

            foreach (XmlElement child in element)
            {
                // Unknown children are ignored. A repeated child overwrites the value read before
                // it.
                switch (child.Name)
                {
                    case "Id":                    
                        try
                        {
                            // Text that cannot be parsed is logged, and id keeps its previous
                            // value.
                            id = int.Parse(child.InnerText);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                        break;

                    case "Name":
                        name = child.InnerText;
                        break;

                    case "Url":
                        url = child.InnerText;
                        break;
                }
            }

            return new MsServer(id, name, url);                        
        }

        #region IId_Object Members
        /// <summary>
        /// Synchronizes the configuration of a Server with another Server object. 
        /// </summary>
        /// <param name="idObject">The Server to synchronize with.</param>
        public void Sync(IId_Object idObject)
        {
            // Only name and url are copied. The id is kept, and objects that are not an MsServer
            // are ignored.
            MsServer msServer = idObject as MsServer;

            if (msServer == null)
                return;

            name = msServer.name;
            url = msServer.url;
        }

        #endregion
    
        /// <returns>A string that represents the current Server.</returns>
        public override string ToString()
        {
            // The comparer orders servers by this text, so changing the format changes the sort
            // order.
            StringBuilder text = new StringBuilder();
            text.Append("ASEServer::Id:");
            text.Append(id);
            text.Append(";Name:");
            text.Append(name);
            text.Append(";Url:");
            text.Append(url);
            text.Append(";");
            return text.ToString();
        }

        #endregion
    }
}
