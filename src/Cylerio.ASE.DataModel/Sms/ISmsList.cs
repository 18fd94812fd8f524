/*
 * Three ways to add an SMS entry: with no group, with a group id and full details, or with only a
 * group id and phone number. Coordinates are passed as object.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Sms
{
    [ComVisible(false)]
    public interface ISmsList
    {
        bool AddSms(string description, string phoneNumber, object oLatitude, object oLongitude, string countryCode, string languageCode);
        bool AddSmsWithGroupId(int groupId, string description, string phoneNumber, object oLatitude, object oLongitude, string countryCode, string languageCode);
        bool AddSms_GroupId_PhoneNumber(int groupId, string phoneNumber);
    }
}
