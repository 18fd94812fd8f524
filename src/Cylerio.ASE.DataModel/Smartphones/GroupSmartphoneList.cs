/*
 * Collects Smartphone objects built from loosely typed raw values, for example values received
 * from another system. AddSmartphone trims the text fields and converts the object-typed
 * coordinates to nullable doubles. It maps the kind string to an enum, parses the optional
 * location time and turns the group id array into a list. It then builds a Smartphone and appends
 * it to the list that SmartphoneList exposes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Cylerio.ASE.CommonLibrary;

namespace Cylerio.ASE.DataModel.Smartphones
{
	[System.Runtime.InteropServices.ComVisible(false)]
    public class GroupSmartphoneList : IGroupSmartphoneList
	{
	    public List<Smartphone> SmartphoneList { get { return _smartphoneList; } }

		private readonly List<Smartphone> _smartphoneList = new List<Smartphone>();

	    /// <summary>
	    /// No duplicate check is made, so the same device added twice appears twice. Conversion
	    /// errors are not caught and reach the caller; true is returned only when the add
	    /// completes. countryCode, languageCode and kind are not trimmed.
	    /// </summary>
	    public bool AddSmartphone(string description, string kind, string uniqueIdentifier, string deviceId, string deviceName, string appId, string appVersion, object oLatitude, object oLongitude, object oRadius,
		                          string locationDateTime, string pushId, string smartphoneUniqueAppName,
		                          object[] groupIdList, string countryCode, string languageCode)
		{
            // trim special PHP-utf8 and C#-utf8 spaces
            description = Convertor.TrimPhpDotNetUtf8(description);
            uniqueIdentifier = Convertor.TrimPhpDotNetUtf8(uniqueIdentifier);

            deviceId = Convertor.TrimPhpDotNetUtf8(deviceId);
            deviceName = Convertor.TrimPhpDotNetUtf8(deviceName);

            appId = Convertor.TrimPhpDotNetUtf8(appId);
            appVersion = Convertor.TrimPhpDotNetUtf8(appVersion);
            pushId = Convertor.TrimPhpDotNetUtf8(pushId);
            smartphoneUniqueAppName = Convertor.TrimPhpDotNetUtf8(smartphoneUniqueAppName);


            var latitude = Convertor.GetNullableDouble(oLatitude);
            var longitude = Convertor.GetNullableDouble(oLongitude);
            var radius = Convertor.GetNullableDouble(oRadius);

            var smartphoneKind = SmartphoneKindConvertor.ToEnum(kind);

            // An empty or null locationDateTime leaves DateTime.MinValue. A malformed value makes
            // XmlConvert throw, and nothing is added.
            DateTime locationDateTimeOffset = DateTime.MinValue;

            if(!string.IsNullOrEmpty(locationDateTime))
            {
                locationDateTimeOffset = XmlConvert.ToDateTime(locationDateTime,XmlDateTimeSerializationMode.Utc);
            }

		    var groups = Convertor.CastObjectArrayToIntList(groupIdList);

            Smartphone smartphone = new Smartphone(-1, latitude,longitude,radius,description,countryCode,languageCode,
                smartphoneKind,uniqueIdentifier,deviceId,deviceName,appId,appVersion,pushId, DateTime.MinValue, 
                locationDateTimeOffset,DateTime.MinValue, 0,  smartphoneUniqueAppName);
            // The group ids are assigned after construction because the constructor takes no group
            // list.
            smartphone.GroupIdList = groups;

            _smartphoneList.Add(smartphone);

			return true;
		}
	}
}
