/*
 * Models one registered phone as an output target. Besides the location and language fields
 * inherited from OutputBaseObject, it holds device, app, push and timing data plus a list of
 * device-group ids. SerializeObject writes it as a Smartphone element, and the static Deserialize
 * rebuilds one from a reader. Both pass the inherited fields to the base helpers
 * WriteXmlOutputBaseObjectProperties and ReadXmlOutputBaseObjectProperties. Clone,
 * CloneAsSmartphone and Sync copy values between instances and give the target its own copy of
 * GroupIdList, so the copy does not share a list with its source. The public properties pass
 * straight through to private fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Smartphones
{
    /// <summary>
    /// Represents a Smartphone
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Smartphone : OutputBaseObject 
    {
        /// <summary>
        /// Get or sets kind of phone
        /// </summary>
        public SmartphoneKind Kind
        {
            get
            {
                return _kind;
            }
            set
            {
                _kind = value;
            }
        }
        /// <summary>
        /// Gets or sets unique identifier 
        /// </summary>
        public string UniqueIdentifier
        {
            get
            {
                return _uniqueIdentifier;
            }
            set
            {
                _uniqueIdentifier = value;
            }
        }
        /// <summary>
        /// Sets or gets Device Id
        /// </summary>
        public string DeviceId
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }
        /// <summary>
        /// Sets or gets Device name
        /// </summary>
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }
        /// <summary>
        /// Sets or gets application id
        /// </summary>
        public string AppId
        {
            get
            {
                return _appId;
            }
            set
            {
                _appId = value;
            }
        }
        /// <summary>
        /// Sets or gets application version
        /// </summary>
        public string AppVersion
        {
            get
            {
                return _appVersion;
            }
            set
            {
                _appVersion = value;
            }
        }
        /// <summary>
        /// Sets or gets creation date and time
        /// </summary>
        public DateTime CreationDateTime
        {
            get
            {
                return _creationDateTime;
            }
            set
            {
                _creationDateTime = value;
            }
        }
        /// <summary>
        /// Sets or gets location date and time
        /// </summary>
        public DateTime LocationDateTime
        {
            get
            {
                return _locationDateTime;
            }
            set
            {
                _locationDateTime = value;
            }
        }
        /// <summary>
        /// Sets or gets push id
        /// </summary>
        public string PushId
        {
            get
            {
                return _pushId;
            }
            set
            {
                _pushId = value;
            }
        }
        /// <summary>
        /// Sets or gets last time updated date and time
        /// </summary>
        public DateTime LastTimeUpdated 
        { 
            get
            {
                return _lastTimeUpdated;
            }
            set
            {
                _lastTimeUpdated = value;
            }
        
        }

        /// <summary>
        /// Sets or gets number of failes
        /// </summary>
        public int NumberOfFails
        {
            get
            {
                return _numberOfFails;
            }
            set
            {
                _numberOfFails = value;
            }
        }

        /// <summary>
        /// Sets or gets smartphone app name
        /// </summary>
        public string SmartphoneAppName
        {
            get
            {
                return _smartphoneAppName;
            }
            set
            {
                _smartphoneAppName = value;
            }
        }
		
		/// <summary>
        /// List of the group id (DeviceGroup.GroupId)
        /// </summary>
		public List<int> GroupIdList { get; set; }
        /// <summary>
        /// Gets Text
        /// </summary>
        public string Text
        {
            // Text has no field of its own; it returns the unique identifier, so it changes
            // whenever UniqueIdentifier is set.
            get
            {
                return _uniqueIdentifier;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Smartphone()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="uniqueIdentifier"></param>
        /// <param name="deviceId"></param>
        /// <param name="deviceName"></param>
        /// <param name="appId"></param>
        /// <param name="appVersion"></param>
        /// <param name="creationDateTime"></param>
        public Smartphone(SmartphoneKind kind, string uniqueIdentifier, string deviceId, string deviceName, string appId, string appVersion,
                          DateTime creationDateTime)
        {
            // Uses the base default constructor, so the inherited location and language fields
            // keep their defaults. PushId, SmartphoneAppName and GroupIdList stay null,
            // LocationDateTime and LastTimeUpdated stay DateTime.MinValue, and NumberOfFails stays
            // 0.
            _kind = kind;
            _uniqueIdentifier = uniqueIdentifier;
            _deviceId = deviceId;
            _deviceName = deviceName;
            _appId = appId;
            _appVersion = appVersion;
            _creationDateTime = creationDateTime;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="radius"></param>
        /// <param name="description"></param>
        /// <param name="countryCode"></param>
        /// <param name="languageCode"></param>
        /// <param name="kind"></param>
        /// <param name="uniqueIdentifier"></param>
        /// <param name="deviceId"></param>
        /// <param name="deviceName"></param>
        /// <param name="appId"></param>
        /// <param name="appVersion"></param>
        /// <param name="pushId"></param>
        /// <param name="creationDateTime"></param>
        /// <param name="locationDateTime"></param>
        /// <param name="lastTimeUpdated"></param>
        /// <param name="numberOfFails"></param>
        /// <param name="smartphoneAppName"></param>
        public Smartphone(int id, double? latitude, double? longitude, double? radius, string description,
                          string countryCode, string languageCode, SmartphoneKind kind, string uniqueIdentifier,
                          string deviceId, string deviceName, string appId, string appVersion, string pushId,
                          DateTime creationDateTime, DateTime locationDateTime, DateTime lastTimeUpdated, int numberOfFails,
                          string smartphoneAppName)
            : base(id, latitude, longitude, radius, description, countryCode, languageCode)
        {
            // The inherited values go to the base constructor. Clone and CloneAsSmartphone use
            // this constructor to carry over every field except GroupIdList, which they copy
            // separately.
            _kind = kind;
            _uniqueIdentifier = uniqueIdentifier;
            _deviceId = deviceId;
            _deviceName = deviceName;
            _appId = appId;
            _appVersion = appVersion;
            _pushId = pushId;
            _creationDateTime = creationDateTime;
            _locationDateTime = locationDateTime;
            _lastTimeUpdated = lastTimeUpdated;
            _numberOfFails = numberOfFails;
            _smartphoneAppName = smartphoneAppName;
        }


        /// <summary>
        /// Serializes object
        /// </summary>
        /// <param name="xmlWriter"></param>
        public void SerializeObject(XmlWriter xmlWriter)
        {
            // Any exception from the writer is logged and swallowed, so the caller gets no signal
            // and the output may stop inside an unclosed Smartphone element.
            try
            {
                xmlWriter.WriteStartElement("Smartphone");
                // The base helper writes the inherited fields first. Deserialize matches text by
                // tag name, so the order of the child elements does not matter when reading.
                WriteXmlOutputBaseObjectProperties(xmlWriter, true);
                // Kind is written through SmartphoneKindConvertor.ToString and read back through
                // SmartphoneKindConvertor.ToEnum, so both conversions must agree on the text for
                // each kind.
                xmlWriter.WriteElementString("Kind", SmartphoneKindConvertor.ToString(_kind));
                xmlWriter.WriteElementString("DeviceId", _deviceId);
                xmlWriter.WriteElementString("DeviceName", _deviceName);
                xmlWriter.WriteElementString("AppId", _appId);
                xmlWriter.WriteElementString("AppVersion", _appVersion);
                // Read back with XmlConvert.ToInt32, so "3" round-trips as 3, while altered text
                // such as "x" would be logged and skipped on read.
                xmlWriter.WriteElementString("NumberOfFails", _numberOfFails.ToString());
                xmlWriter.WriteElementString("PushId", _pushId);
                xmlWriter.WriteElementString("SmartphoneAppName", _smartphoneAppName);
                // The three dates are written and read in Utc mode. A Local value is converted to
                // UTC when written, and Deserialize returns UTC values.
                xmlWriter.WriteElementString("CreationDateTime",
                                             XmlConvert.ToString(_creationDateTime, XmlDateTimeSerializationMode.Utc));
                xmlWriter.WriteElementString("LocationDateTime",
                                             XmlConvert.ToString(_locationDateTime, XmlDateTimeSerializationMode.Utc));
                xmlWriter.WriteElementString("LastTimeUpdated",
                                             XmlConvert.ToString(_lastTimeUpdated, XmlDateTimeSerializationMode.Utc));
                xmlWriter.WriteElementString("UniqueIdentifier", _uniqueIdentifier);
                // Write Group Id tags
                if (GroupIdList != null && GroupIdList.Count > 0)
                {
                    // The wrapper is written only for a non-empty list, so null and an empty list
                    // both produce no element. After a round trip an empty list therefore comes
                    // back as null, while [4, 7] comes back as [4, 7].
                    xmlWriter.WriteStartElement(Cylerio.ASE.DataModel.TagLibrary.GroupIdListTag);
                    foreach (var groupId in GroupIdList)
                        xmlWriter.WriteElementString("GroupId", groupId.ToString());
                    xmlWriter.WriteEndElement();
                }
                // Closes the Smartphone element opened at the start of this method.
                xmlWriter.WriteEndElement();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Deserializes object
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <returns></returns>

        public static Smartphone Deserialize(XmlReader xmlReader)
        {
            // A new instance is returned even when nothing could be read, and any field missing
            // from the XML keeps its constructor default.
            Smartphone smartphone = new Smartphone();
            try
            {
                // Holds the name of the most recently started element. Every text node is matched
                // against it, and it is not reset at end tags.
                string tag = null;
                // Reads until the reader is exhausted, so the reader should cover a single
                // Smartphone element. A later element with one of these tag names would overwrite
                // values already read.
                while (xmlReader.Read())
                {
                    // A value that fails to convert, such as NumberOfFails text "x", throws inside
                    // this inner try. The error is logged, the field stays unchanged and the loop
                    // moves on to the next node.
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Only the name is recorded. The group-id wrapper element
                                // therefore just passes through, and an empty element yields no
                                // text node, leaving its field at its default.
                                tag = xmlReader.Name;
                                break;

                            case XmlNodeType.Text:
                            case XmlNodeType.CDATA:
                                // Each text node goes first to the base helper for the inherited
                                // fields, then to the switch below for this class's own tags.
                                ReadXmlOutputBaseObjectProperties(xmlReader, tag, smartphone);
                                switch (tag)
                                {
                                    case "Kind":
                                        smartphone.Kind = SmartphoneKindConvertor.ToEnum(xmlReader.Value);
                                        break;
                                    case "DeviceId":
                                        smartphone.DeviceId = xmlReader.Value;
                                        break;
                                    case "DeviceName":
                                        smartphone.DeviceName = xmlReader.Value;
                                        break;
                                    case "AppId":
                                        smartphone.AppId = xmlReader.Value;
                                        break;
                                    case "AppVersion":
                                        smartphone.AppVersion = xmlReader.Value;
                                        break;
                                    case "CreationDateTime":
                                        // Parsed in Utc mode to match SerializeObject, so the
                                        // result is a UTC value.
                                        smartphone.CreationDateTime = XmlConvert.ToDateTime(xmlReader.Value,
                                                                                            XmlDateTimeSerializationMode
                                                                                                .Utc);
                                        break;
                                    case "LocationDateTime":
                                        smartphone.LocationDateTime = XmlConvert.ToDateTime(xmlReader.Value,
                                                                                            XmlDateTimeSerializationMode
                                                                                                .Utc);
                                        break;
                                    case "NumberOfFails":
                                        smartphone.NumberOfFails = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
                                    case "LastTimeUpdated":
                                        smartphone.LastTimeUpdated = XmlConvert.ToDateTime(xmlReader.Value,
                                                                                           XmlDateTimeSerializationMode.
                                                                                               Utc);
                                        break;
                                    case "PushId":
                                        smartphone.PushId = xmlReader.Value;
                                        break;
                                    case "SmartphoneAppName":
                                        smartphone.SmartphoneAppName = xmlReader.Value;
                                        break;
                                    case "UniqueIdentifier":
                                        smartphone.UniqueIdentifier = xmlReader.Value;
                                        break;
                                    // Read Group Id Tag
                                    case "GroupId":
                                        // The list is created on the first GroupId and each id is
                                        // appended in document order, so the elements 4 then 7
                                        // give [4, 7]. A document with no GroupId leaves the list
                                        // null.
                                        if (smartphone.GroupIdList == null)
                                            smartphone.GroupIdList = new List<int>();
                                        smartphone.GroupIdList.Add(XmlConvert.ToInt32(xmlReader.Value));
                                        break;
                                }
                                break;
                        }
                    }
                    catch(Exception exception)
                    {
                        Logger.LogException(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception from Read itself, for example on malformed XML, ends the loop here.
                // It is logged and the partly filled object is still returned.
                Logger.LogException(exception);
            }
            return smartphone;
        }

        /// <summary>
        /// Clones object
        /// </summary>
        /// <returns></returns>
        public override OutputBaseObject Clone()
        {
            // Override typed as the base class. It builds the copy through the full constructor
            // and then copies GroupIdList into a new list, so changing the clone's list leaves the
            // original's list untouched.
            Smartphone smartphone = new Smartphone(Id, Latitude, Longitude, Radius, Description, CountryCode, LanguageCode,
                                                   Kind, UniqueIdentifier, DeviceId, DeviceName, AppId, AppVersion, PushId,
                                                    CreationDateTime, LocationDateTime, LastTimeUpdated, NumberOfFails, SmartphoneAppName);
            smartphone.GroupIdList = GroupIdList == null ? null : new List<int>(GroupIdList);
            return smartphone;
        }
        /// <summary>
        /// Clones object
        /// </summary>
        /// <returns></returns>
        public Smartphone CloneAsSmartphone()
        {
            // The same copy as Clone, typed as Smartphone so callers need no cast.
            Smartphone smartphone = new Smartphone(Id, Latitude, Longitude, Radius, Description, CountryCode, LanguageCode,
                                                   Kind, UniqueIdentifier, DeviceId, DeviceName, AppId, AppVersion, PushId,
                                                    CreationDateTime, LocationDateTime, LastTimeUpdated, NumberOfFails, SmartphoneAppName);
            smartphone.GroupIdList = GroupIdList == null ? null : new List<int>(GroupIdList);
            return smartphone;
        }
        /// <summary>
        /// Synchronizes object with id object 
        /// </summary>
        /// <param name="idObject"></param>
        public override void Sync(IId_Object idObject)
        {
            Smartphone phone;
            
                // A null or non-Smartphone argument makes the cast yield null, and the method
                // returns without changing anything.
                phone  = idObject as Smartphone;
            if (phone == null)
                return;
            // The base helper syncs the inherited fields first. The assignments below copy this
            // class's fields except UniqueIdentifier, so this object keeps its own identifier.
            SyncOutputBaseObject(phone);
            DeviceId = phone.DeviceId;
            DeviceName = phone.DeviceName;
            AppId = phone.AppId;
            AppVersion = phone.AppVersion;
            CreationDateTime = phone.CreationDateTime;
            LocationDateTime = phone.LocationDateTime;
            NumberOfFails = phone.NumberOfFails;
            LastTimeUpdated = phone.LastTimeUpdated;
            PushId = phone.PushId;
            SmartphoneAppName = phone.SmartphoneAppName;
            Kind = phone.Kind;
            // Copied into a new list, or set to null when the source has none, so the two objects
            // do not share one list.
            GroupIdList = phone.GroupIdList == null ? null : new List<int>(phone.GroupIdList);
            

        }


        #region Private
        /// <summary>
        /// Has no initializer, so the parameterless constructor leaves it at the enum's default
        /// value until set.
        /// </summary>
        private SmartphoneKind _kind;
        /// <summary>
        /// Unique identifier, this can be: phone number,sim card identefier or email address, for smsreceiver1-3
        /// </summary>
        private string _uniqueIdentifier;
        /// <summary>
        /// Device id, for broker it's phone number, for smartphone its device id
        /// </summary>
        private string _deviceId;
        /// <summary>
        /// Device name it's phone model, for smartphone it can be iPhone, Android, WindowsMobile, etc.
        /// </summary>
        private string _deviceName;
        private string _appId;
        private string _appVersion;
        private string _pushId;
        /// <summary>
        /// Time and date, when it was recorded to database
        /// </summary>
        private DateTime _creationDateTime;
        /// <summary>
        /// Last location date and time
        /// </summary>
        private DateTime _locationDateTime;
        /// <summary>
        /// Last time updated
        /// </summary>
        private DateTime _lastTimeUpdated;
        /// <summary>
        /// Number of fails send to smartphone
        /// </summary>
        private int _numberOfFails;
        /// <summary>
        /// Application name
        /// </summary>
        private string _smartphoneAppName;
        #endregion
    }
}
