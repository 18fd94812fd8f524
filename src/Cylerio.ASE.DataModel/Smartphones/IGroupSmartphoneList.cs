/*
 * Registers a smartphone with its device, app, push and locale details. Coordinates and radius are
 * passed as object, and the target groups as an object array.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Smartphones
{
    [ComVisible(false)]
    public interface IGroupSmartphoneList
    {
        bool AddSmartphone(string description, string kind, string uniqueIdentifier, string deviceId, string deviceName, string appId, string appVersion, object oLatitude, object oLongitude, object oRadius, string locationDateTime, string pushId, string smartphoneUniqueAppName, object[] groupIdList, string countryCode, string languageCode);
    }
}
