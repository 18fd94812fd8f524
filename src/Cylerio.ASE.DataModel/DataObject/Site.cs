/*
 * Holds a site: its local id and name, its optional message server id, its domain, three default
 * group ids, flags for email, SMS, smartphone and social media output, and a list of group ids.
 * SerializeObject writes these to a Site element, optionally without the group list, and
 * DeSerializeObject reads that element back. SerializeMsSiteObject hands the server id, name and
 * domain to MessageServerSite instead. Sync copies the site's own fields from another Site without
 * raising notifications for them. SerializeObject and DeSerializeObject log any exception and
 * return null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class Site : IdNameObject, ISite
    {
        /// <summary>
        /// Nullable; SerializeMsSiteObject sends -1 in place of null, the same value
        /// DeSerializeObject starts from.
        /// </summary>
        private int? _msSiteId;
        private int _domainId;
        private int _defaultGroupId;
        private int _defaultGroupMsId;
        private int _defaultGroupAsId;
        private bool _hasEmail;
        private bool _hasSms;
        private bool _hasSmartphone;
        private bool _hasSocialMedia;
        private List<int> _groupList = new List<int>();

        public int? MSSiteId
        {
            get { return _msSiteId; }
            // Unlike Domain.MsgServerDomainId, these setters raise a change notification on every
            // assignment, even when the value is unchanged.
            set { _msSiteId = value; NotifyPropertyChanged("MSSiteId"); }
        }

        public int DomainId
        {
            get { return _domainId; }
            set { _domainId = value; NotifyPropertyChanged("DomainId"); }
        }

        /// <summary>
        /// The three default group ids have no public setter; only the constructor, Sync and
        /// DeSerializeObject set them.
        /// </summary>
        public int DefaultGroupId
        {
            get { return _defaultGroupId; }
        }

        public int DefaultGroupMsId
        {
            get { return _defaultGroupMsId; }
        }

        public int DefaultGroupAsId
        {
            get { return _defaultGroupAsId; }
        }

        public bool HasEmail
        {
            get { return _hasEmail; }
            set { _hasEmail = value; NotifyPropertyChanged("HasEmail"); }
        }

        public bool HasSms
        {
            get { return _hasSms; }
            set { _hasSms = value; NotifyPropertyChanged("HasSms"); }
        }

        public bool HasSmartphone
        {
            get { return _hasSmartphone; }
            set { _hasSmartphone = value; NotifyPropertyChanged("HasSmartphone"); }
        }

        public bool HasSocialMedia
        {
            get { return _hasSocialMedia; }
            set { _hasSocialMedia = value; NotifyPropertyChanged("HasSocialMedia"); }
        }

        public IList<int> GroupList
        {
            get { return _groupList; }
        }

        /// <summary>
        /// The parameter order differs from the field order: msSiteId comes second, after id, and
        /// domainId follows the three default group ids.
        /// </summary>
        public Site(int id, int msSiteId, string name, int defaultGroupId, int defaultGroupMsId, int defaultGroupAsId,
                    int domainId, bool hasEmail, bool hasSms, bool hasSmartphone, bool hasSocialMedia)
            : base(id, name)
        {
            _msSiteId = msSiteId;
            _defaultGroupId = defaultGroupId;
            _defaultGroupMsId = defaultGroupMsId;
            _defaultGroupAsId = defaultGroupAsId;
            _domainId = domainId;
            _hasEmail = hasEmail;
            _hasSms = hasSms;
            _hasSmartphone = hasSmartphone;
            _hasSocialMedia = hasSocialMedia;
        }

        public override void Sync(IId_Object idObject)
        {
            // The base sync runs first. The site's own fields are copied only when the object is a
            // Site, and they go straight into the fields, so no change notifications fire for
            // them.
            base.Sync(idObject);

            Site site = idObject as Site;
            if (site != null)
            {
                _msSiteId = site._msSiteId;
                _domainId = site._domainId;
                _defaultGroupId = site._defaultGroupId;
                _defaultGroupMsId = site._defaultGroupMsId;
                _defaultGroupAsId = site._defaultGroupAsId;
                _hasEmail = site._hasEmail;
                _hasSms = site._hasSms;
                _hasSmartphone = site._hasSmartphone;
                _hasSocialMedia = site._hasSocialMedia;
                // Assigns the other site's list object itself, so from then on both sites share
                // one group list, and a change made through either GroupList shows in both.
                _groupList = site._groupList;
            }
        }

        public XmlElement SerializeObject(XmlDocument document, bool excludeGroupList)
        {
            try
            {
                XmlElement element = document.CreateElement(TagLibrary.SiteTag);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.IdTag, Id);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.MSSiteIdTag, _msSiteId);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.NameTag, Name);
                // These three tags are literals, not TagLibrary constants, and must stay identical
                // to the case labels in DeSerializeObject.
                XmlSerializerHelper.SerializeObject(element, "DefaultGroupId", _defaultGroupId);
                XmlSerializerHelper.SerializeObject(element, "DefaultGroupMsId", _defaultGroupMsId);
                XmlSerializerHelper.SerializeObject(element, "DefaultGroupAsId", _defaultGroupAsId);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.DomainIdTag, _domainId);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.HasEmailTag, _hasEmail);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.HasSmsTag, _hasSms);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.HasSmartphoneTag, _hasSmartphone);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.HasSocialMediaTag, _hasSocialMedia);
                // With excludeGroupList false, a GroupList child holds one GroupId element for
                // each id, in list order. An empty list still writes an empty GroupList element.
                if (!excludeGroupList)
                {
                    XmlElement groupListElement = document.CreateElement(TagLibrary.GroupListTag);
                    element.AppendChild(groupListElement);
                    foreach (int groupId in _groupList)
                    {
                        XmlSerializerHelper.SerializeObject(groupListElement, TagLibrary.GroupIdTag, groupId);
                    }
                }
                return element;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Serializes the site the way the message server knows it (see MessageServerSite)
        /// </summary>
        public XmlElement SerializeMsSiteObject(XmlDocument document)
        {
            // A missing server id is sent as -1; for example, a site whose MSSiteId is null goes
            // out with id -1, its name and its domain id.
            return new MessageServerSite(_msSiteId ?? -1, Name, _domainId).SerializeObject(document, false);
        }

        public static Site DeSerializeObject(XmlElement element)
        {
            try
            {
                if (element != null && element.Name == TagLibrary.SiteTag)
                {
                    // Defaults for any missing child: id 0, server id -1, no name, group ids 0,
                    // the default domain from Constants and no outputs.
                    var site = new Site(0, -1, null, 0, 0, 0, Constants.DefaultDomainId, false, false, false, false);
                    foreach (XmlElement childElement in element)
                    {
                        // Every child's text is parsed as a bool up front, but only the four Has
                        // cases use the result. TryParse accepts only true or false, ignoring
                        // case, so a flag whose text is 1 reads as false.
                        bool boolValue;
                        bool.TryParse(childElement.InnerText, out boolValue);
                        switch (childElement.Name)
                        {
                            case TagLibrary.IdTag:
                                site.Id = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                            case TagLibrary.MSSiteIdTag:
                                site._msSiteId = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                            case TagLibrary.NameTag:
                                site.Name = childElement.InnerText;
                                break;
                            case "DefaultGroupId":
                                site._defaultGroupId = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                            case "DefaultGroupMsId":
                                site._defaultGroupMsId = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                            case "DefaultGroupAsId":
                                site._defaultGroupAsId = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                            case TagLibrary.DomainIdTag:
                                site._domainId = XmlSerializerHelper.DeserializeObject(childElement);
                                break;
                            case TagLibrary.HasEmailTag:
                                site._hasEmail = boolValue;
                                break;
                            case TagLibrary.HasSmsTag:
                                site._hasSms = boolValue;
                                break;
                            case TagLibrary.HasSmartphoneTag:
                                site._hasSmartphone = boolValue;
                                break;
                            case TagLibrary.HasSocialMediaTag:
                                site._hasSocialMedia = boolValue;
                                break;
                            // Every child of GroupList is read as a group id, whatever its name,
                            // and appended to the list the constructor created. A second GroupList
                            // element adds its ids after the first one's.
                            case TagLibrary.GroupListTag:
                                foreach (XmlElement groupIdElement in childElement)
                                {
                                    site._groupList.Add(XmlSerializerHelper.DeserializeObject(groupIdElement));
                                }
                                break;
                        }
                    }
                    return site;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading logs the exception and discards the partly built site,
                // so the caller gets null.
                Logger.LogException(ex);
            }
            return null;
        }
    }
}
