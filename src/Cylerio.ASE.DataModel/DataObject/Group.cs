/*
 * Holds a group's descriptive data, program type, optional domain ids, four per-channel counts and
 * two lists of site ids, and converts it to and from an XML Group element. SerializeObject writes
 * each value as a child element, and DeSerializeObject reads the same element names back in any
 * order. It then builds the object through the constructor and sets the four counts afterwards,
 * because the constructor does not take them. Sync overwrites this instance from another Group,
 * and AddSite and AddMsSite grow the site lists without duplicates. Failures in either XML method
 * are logged and give a null result.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;
using System.Linq;

namespace Cylerio.ASE.DataModel.DataObject
{
    /// <summary>
    /// Represents the Group class 
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Group : Id_Alias_Object, IGroup
    {
        private string _description;
        private bool _isDefaultGroup;
        /// <summary>
        /// SiteList exposes this list itself, so callers can change it directly. Sync swaps in a
        /// new list, after which references obtained earlier no longer belong to this group.
        /// </summary>
        private List<int> _siteList = new List<int>();
        private List<int> _msSiteList = new List<int>();

        private int? _domainId;
        private int? _msDomainId;
        private ProgramType _programType;

        /// <summary>
        /// The four counts raise no change notification when set. They are written to XML under
        /// element names ending in List, although each holds a single number.
        /// </summary>
        public int SmsCount
        {
            get { return _smsCount; }
            set { _smsCount = value; }
        }
        
        public int EmailCount
        {
            get { return _emailCount; }
            set { _emailCount = value; }
        }

        public int SmartphoneCount
        {
            get { return _smartphoneCount; }
            set { _smartphoneCount = value; }
        }

        public int SocialMediaAccountsCount
        {
            get { return _socialMediaAccountsCount; }
            set { _socialMediaAccountsCount = value; }
        }

        private int _smsCount;
        private int _emailCount;
        private int _smartphoneCount;
        private int _socialMediaAccountsCount;

        public string Description
        {
            get { return _description; }
            set
            {
                // Only a real change raises NotifyPropertyChanged, so assigning the same value
                // again produces no further notification.
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public bool IsDefaultGroup
        {
            get { return _isDefaultGroup; }
            set
            {
                if (_isDefaultGroup != value)
                {
                    _isDefaultGroup = value;
                    NotifyPropertyChanged("IsDefaultGroup");
                }
            }
        }

        /// <summary>
        /// Returns the backing list rather than a copy, so adding through it skips the duplicate
        /// check that AddSite performs.
        /// </summary>
        public IList<int> SiteList
        {
            get { return _siteList; }
        }

        public IList<int> MsSiteList
        {
            get { return _msSiteList; }
        }

        public int? DomainId
        {
            get
            {
                return _domainId;
            }
            set
            {
                if (_domainId != value)
                {
                    _domainId = value;
                    NotifyPropertyChanged("DomainId");
                }
            }
        }

        /// <summary>
        /// Unlike DomainId, setting this raises no change notification; the same holds for
        /// ProgramType below.
        /// </summary>
        public int? MsDomainId
        {
            get
            {
                return _msDomainId;
            }
            set
            {
                _msDomainId = value;
            }
        }

        public ProgramType ProgramType
        {
            get
            {
                return _programType;
            }
            set
            {
                _programType = value;
            }
        }

        /// <summary>
        /// Only id, alias and groupName go to the base. The site sequences are copied element by
        /// element, so later changes to the caller's sequences do not affect the group, and any
        /// duplicates in them are kept. A null sequence leaves its list empty, and all counts start
        /// at zero.
        /// </summary>
        public Group(int id, string groupName, string description, int? alias = null, 
            ProgramType programType = ProgramType.All, int? domainId = null,  int? msDomainId = null, bool isDefaultGroup = false,
            IEnumerable<int> siteList = null, IEnumerable<int> msSiteList = null)
            : base(id, alias, groupName)
        {
            _description = description;
            _domainId = domainId;
            _msDomainId = msDomainId;
            _programType = programType;
            _isDefaultGroup = isDefaultGroup;
            if (siteList != null)
            {
                foreach (var siteId in siteList)
                {
                    _siteList.Add(siteId);
                }
            }
            if (msSiteList != null)
            {
                foreach (var msSiteId in msSiteList)
                {
                    _msSiteList.Add(msSiteId);
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The linear Contains check keeps ids unique: with [3], AddSite(5) gives [3, 5] and a
        /// further AddSite(3) changes nothing.
        /// </summary>
        public void AddSite(int siteId)
        {
            if (!_siteList.Contains(siteId))
            {
                _siteList.Add(siteId);
            }
        }

        public void AddMsSite(int msSiteId)
        {
            if (!_msSiteList.Contains(msSiteId))
            {
                _msSiteList.Add(msSiteId);
            }
        }

        /// <summary>
        /// Builds a Group element owned by document but not yet attached; the caller must append
        /// it. Id, Name, Description, ProgramType, IsDefaultGroup, the counts and both site lists
        /// are always written, while Alias, DomainId and MsDomainId are written only when set. Any
        /// exception is logged and null is returned.
        /// </summary>
        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                XmlElement element = document.CreateElement("Group");

                XmlElement childElement = document.CreateElement("Id");
                childElement.InnerText = Id.ToString();
                element.AppendChild(childElement);

                childElement = document.CreateElement("Name");
                childElement.InnerText = Name;
                element.AppendChild(childElement);

                childElement = document.CreateElement("Description");
                childElement.InnerText = _description;
                element.AppendChild(childElement);

                if(Alias != null)
                {
                    childElement = document.CreateElement("Alias");
                    childElement.InnerText = Alias.ToString();
                    element.AppendChild(childElement);
                }

                if (_domainId.HasValue)
                {
                    childElement = document.CreateElement("DomainId");
                    childElement.InnerText = _domainId.ToString();
                    element.AppendChild(childElement);
                }

                if (_msDomainId.HasValue)
                {
                    childElement = document.CreateElement("MsDomainId");
                    childElement.InnerText = _msDomainId.ToString();
                    element.AppendChild(childElement);
                }

                childElement = document.CreateElement("ProgramType");
                // ProgramTypeConvertor turns the enum into the text that
                // ProgramTypeConvertor.ToEnum reads back in DeSerializeObject.
                childElement.InnerText = ProgramTypeConvertor.ToString(ProgramType);
                element.AppendChild(childElement);

                childElement = document.CreateElement("IsDefaultGroup");
                // bool.ToString gives True or False, which bool.TryParse accepts on the way back.
                childElement.InnerText = IsDefaultGroup.ToString();
                element.AppendChild(childElement);

                // These four elements carry counts, not lists, and DeSerializeObject reads them
                // back as integers.
                childElement = document.CreateElement("EmailList");
                childElement.InnerText = _emailCount.ToString();
                element.AppendChild(childElement);

                childElement = document.CreateElement("SmsList");
                childElement.InnerText = _smsCount.ToString();
                element.AppendChild(childElement);

                childElement = document.CreateElement("SmartphoneList");
                childElement.InnerText = _smartphoneCount.ToString();
                element.AppendChild(childElement);

                childElement = document.CreateElement("SocialMediaAccountList");
                childElement.InnerText = _socialMediaAccountsCount.ToString();
                element.AppendChild(childElement);

                childElement = document.CreateElement("SiteList");
                element.AppendChild(childElement);

                // Each id becomes a SiteId child of SiteList; an empty list still yields an empty
                // SiteList element.
                foreach (int siteId in _siteList)
                {
                    XmlElement siteId_element = document.CreateElement("SiteId");

                    siteId_element.InnerText = siteId.ToString();

                    childElement.AppendChild(siteId_element);
                }

                childElement = document.CreateElement("MsSiteList");
                element.AppendChild(childElement);

                // MS site ids are written as MSSiteId children, but the reader accepts any child
                // element name inside MsSiteList.
                foreach (int msSiteId in MsSiteList)
                {
                    var msSiteIdElement = document.CreateElement("MSSiteId");
                    msSiteIdElement.InnerText = msSiteId.ToString();
                    childElement.AppendChild(msSiteIdElement);
                }

                return element;
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            return null;
        }

        /// <summary>
        /// Returns null when element is null or not named Group, and also after logging when any
        /// step throws. Children may come in any order, unknown names are ignored, and a later
        /// duplicate element overwrites an earlier one.
        /// </summary>
        public static Group DeSerializeObject(XmlElement element)
        {
            try
            {
                if (element != null && element.Name == "Group")
                {
                    // Defaults used when an element is absent: id and counts 0, empty strings, not
                    // default, ProgramType.All, and no alias or domain ids.
                    int id = 0;
                    int? alias = null;
                    int? domainId = null;
                    int? msDomainId = null;
                    int emailCount = 0;
                    int smsCount = 0;
                    int smartphoneCount = 0;
                    int socialMediaAccountsCount = 0;
                    string name = String.Empty;
                    string description = String.Empty;
                    bool isDefaultGroup = false;
                    var siteList = new List<int>();
                    var msSiteList = new List<int>();
                    ProgramType programType = ProgramType.All;
                    // The XmlElement loop variable casts every child node. A comment or text node
                    // among the children therefore throws, and the whole call returns null.
                    foreach (XmlElement childElement in element)
                    {
                        var childElementName = childElement.Name;
                        switch (childElementName)
                        {
                            case "Id":
                                // TryParse sets id to 0 on failure, so an unreadable Id becomes 0.
                                // The same applies to IsDefaultGroup, which becomes false, and to
                                // the counts below.
                                int.TryParse(childElement.InnerText, out id);
                                break;
                            case "Name":
                                name = childElement.InnerText;
                                break;
                            case "Description":
                                description = childElement.InnerText;
                                break;
                            case "Alias":
                                int alias_;
                                // The nullable values are assigned only when parsing succeeds, so
                                // an unreadable Alias, DomainId or MsDomainId stays null.
                                if (int.TryParse(childElement.InnerText, out alias_))
                                {
                                    alias = alias_;
                                }
                                break;
                            case "DomainId":
                                int domainId_;
                                if (int.TryParse(childElement.InnerText, out domainId_))
                                {
                                    domainId = domainId_;
                                }
                                break;
                            case "MsDomainId":
                                int msDomainId_;
                                if (int.TryParse(childElement.InnerText, out msDomainId_))
                                {
                                    msDomainId = msDomainId_;
                                }
                                break;
                            case "ProgramType":
                                programType = ProgramTypeConvertor.ToEnum(childElement.InnerText);
                                break;
                            case "IsDefaultGroup":
                                bool.TryParse(childElement.InnerText, out isDefaultGroup);
                                break;
                            case "SiteList":
                                // Child names inside the list are not checked. Ids that fail to
                                // parse are skipped and duplicates are kept, so children 3, x, 3
                                // give [3, 3].
                                foreach (XmlElement siteIdElement in childElement)
                                {
                                    var siteId = 0;
                                    if (int.TryParse(siteIdElement.InnerText, out siteId))
                                        siteList.Add(siteId);
                                }
                                break;
                            case "MsSiteList":
                                foreach (XmlElement msSiteIdElement in childElement)
                                {
                                    var msSiteId = 0;
                                    if (int.TryParse(msSiteIdElement.InnerText, out msSiteId))
                                        msSiteList.Add(msSiteId);
                                }
                                break;
                            case "EmailList":
                                int.TryParse(childElement.InnerText, out emailCount);
                                break;
                            case "SmsList":
                                int.TryParse(childElement.InnerText, out smsCount);
                                break;
                            case "SmartphoneList":
                                int.TryParse(childElement.InnerText, out smartphoneCount);
                                break;
                            case "SocialMediaAccountList":
                                int.TryParse(childElement.InnerText, out socialMediaAccountsCount);
                                break;
                        }
                    }
                    // The constructor has no count parameters, so the counts are set afterwards
                    // through their properties.
                    Group group = new Group(id, name, description, alias, programType, domainId, msDomainId, isDefaultGroup, siteList, msSiteList);
                    group.SmsCount = smsCount;
                    group.EmailCount = emailCount;
                    group.SmartphoneCount = smartphoneCount;
                    group.SocialMediaAccountsCount = socialMediaAccountsCount;
                    return group;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            return null;
        }
        /// <summary>
        /// Get a Group object from a <code>IEnumerable&lt;Group&gt; </code> by id
        /// </summary>
        public static Group GetGroup(int id, IEnumerable<Group> groupList)
        {
            // Returns the first group with a matching Id, or null when none matches. A null
            // groupList makes FirstOrDefault throw ArgumentNullException.
            return groupList.FirstOrDefault(group => (group.Id == id));
        }


        /// <summary>
        /// Makes this group a copy of idObject when it is a Group, and does nothing otherwise.
        /// </summary>
        public override void Sync(IId_Object idObject)
        {
            Group group = idObject as Group;
            if (group == null)
            {
                return;
            }
            // Name and Alias go through base properties. Every other value is written straight to
            // its field, so this class's setter notifications do not run for them.
            Name = group.Name;
            _description = group._description;
            _isDefaultGroup = group._isDefaultGroup;
            // Fresh copies keep the two groups' lists independent after the sync.
            _siteList = new List<int>(group._siteList);
            _msSiteList = new List<int>(group._msSiteList);
            _emailCount = group._emailCount;
            _smsCount = group._smsCount;
            _smartphoneCount = group._smartphoneCount;
            _socialMediaAccountsCount = group._socialMediaAccountsCount;
            Alias = group.Alias;
            _domainId = group._domainId;
            _msDomainId = group._msDomainId;
            _programType = group._programType;
        }
    }
}
