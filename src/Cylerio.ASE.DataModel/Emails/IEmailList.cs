/*
 * Adds an email from its description and address, untyped latitude and longitude, and country and
 * language codes, and returns a bool.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Emails
{
    [ComVisible(false)]
    public interface IEmailList
    {
        bool AddEmail(string description, string emailAddress, object oLatitude, object oLongitude, string countryCode, string languageCode);
    }
}
