/*
 * Represents a domain with a local id, a name and the id the message server gives it, and writes
 * it to XML in two forms. The full form (Id, Name, MsgServerDomainId) is the one DeSerializeObject
 * reads back; the message server form carries only the server's id, under DomainId, and the name.
 * Sync copies another domain in, and it raises a notification for the server id only when that id
 * changes. Each XML method logs any exception and returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class Domain : IdNameObject
    {
        public const string DomainTag = "Domain";

        /// <summary>
        /// Written directly by the constructor and the deserializer, which bypass the setter and so
        /// raise no change notification.
        /// </summary>
        private int _msgServerDomainId;

        /// <summary>
        /// The id of this domain on the message server
        /// </summary>
        public int MsgServerDomainId
        {
            get { return _msgServerDomainId; }
            set
            {
                // The comparison stops a sync or assignment with an unchanged value from raising a
                // change notification.
                if (_msgServerDomainId != value)
                {
                    _msgServerDomainId = value;
                    NotifyPropertyChanged("MsgServerDomainId");
                }
            }
        }

        public Domain(int id, string name, int msgServerDomainId)
            : base(id, name)
        {
            _msgServerDomainId = msgServerDomainId;
        }

        public override void Sync(IId_Object idObject)
        {
            base.Sync(idObject);

            // An object that is not a Domain gets only the base sync, and MsgServerDomainId keeps
            // its value.
            Domain domain = idObject as Domain;
            if (domain != null)
            {
                MsgServerDomainId = domain.MsgServerDomainId;
            }
        }

        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                XmlElement element = document.CreateElement(DomainTag);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.IdTag, Id);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.NameTag, Name);
                // This tag is a literal, not a TagLibrary constant, and must stay identical to the
                // case label in DeSerializeObject, or the value is dropped on a round trip.
                XmlSerializerHelper.SerializeObject(element, "MsgServerDomainId", _msgServerDomainId);
                return element;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Serializes the domain the way the message server knows it: its id there and its name
        /// </summary>
        public XmlElement SerializeObjectForMessageServer(XmlDocument document)
        {
            try
            {
                XmlElement element = document.CreateElement(DomainTag);
                // The local Id is left out here. Reading this form back with DeSerializeObject
                // ignores the DomainId child and keeps only the name, so Id and MsgServerDomainId
                // both stay 0.
                XmlSerializerHelper.SerializeObject(element, TagLibrary.DomainIdTag, _msgServerDomainId);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.NameTag, Name);
                return element;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        public static Domain DeSerializeObject(XmlElement element)
        {
            try
            {
                if (element != null && element.Name == DomainTag)
                {
                    // Id 0, no name and server id 0 remain for any child tag that is missing;
                    // unknown child tags are skipped.
                    var domain = new Domain(0, null, 0);
                    foreach (XmlElement childElement in element)
                    {
                        switch (childElement.Name)
                        {
                            case TagLibrary.IdTag:
                                domain.Id = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                            case TagLibrary.NameTag:
                                domain.Name = childElement.InnerText;
                                break;
                            case "MsgServerDomainId":
                                domain._msgServerDomainId = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                        }
                    }
                    return domain;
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
