/*
 * Collects e-mail recipients added one at a time, normalizing each input and keeping only the
 * first entry for any given address.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cylerio.ASE.CommonLibrary;

namespace Cylerio.ASE.DataModel.Emails
{
    [ComVisible(false)]
    public class EmailList : IEmailList
    {
        private readonly List<Email> _emailList = new List<Email>();
        public List<Email> EmailList1
        {
            get { return _emailList; }
        }

        /// <summary>
        /// Strings pass through Convertor.TrimPhpDotNetUtf8 and the coordinates through
        /// GetNullableDouble before the Email is made. An address already in the list, compared
        /// with exact case-sensitive equality, is skipped, yet the method still returns true, so
        /// the result does not tell whether anything was added.
        /// </summary>
        public bool AddEmail(string description, string emailAddress, object oLatitude, object oLongitude, string countryCode, string languageCode)
        {
            description = Convertor.TrimPhpDotNetUtf8(description);
            emailAddress = Convertor.TrimPhpDotNetUtf8(emailAddress);
            double? latitude = Convertor.GetNullableDouble(oLatitude);
            double? longitude = Convertor.GetNullableDouble(oLongitude);
            countryCode = Convertor.TrimPhpDotNetUtf8(countryCode);
            languageCode = Convertor.TrimPhpDotNetUtf8(languageCode);
            Email email = new Email(0, latitude, longitude, null, description, countryCode, languageCode, -1, null, emailAddress, null);
            bool keep = false;
            foreach (Email emailX in _emailList)
            {
                if (emailX.EmailAddress == email.EmailAddress)
                {
                    keep = true;
                }
            }
            if (!keep) _emailList.Add(email);

            return true;
        }
    }
}
