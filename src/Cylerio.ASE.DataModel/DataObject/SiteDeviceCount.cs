using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Cylerio.ASE.DataModel.DataObject
{
    /// <summary>
    /// Counts for one site. Every field is readonly and set only by the constructor, so an instance
    /// never changes after it is built.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SiteDeviceCount
    {
        private readonly int _msSiteId;
        private readonly int _emailCount;
        private readonly int _smsCount;
        private readonly int _smartphoneCount;
        private readonly int _socialMediaAccountCount;

        /// <summary>
        /// Signalmonitor site Id
        /// </summary>
        public int MsSiteId
        {
            get { return _msSiteId; }
        }

        /// <summary>
        /// Number of emails
        /// </summary>
        public int EmailCount
        {
            get { return _emailCount; }
        }

        /// <summary>
        /// Number of sms's
        /// </summary>
        public int SmsCount
        {
            get { return _smsCount; }
        }

        /// <summary>
        /// Number of smartphones
        /// </summary>
        public int SmartphoneCount
        {
            get { return _smartphoneCount; }
        }

        /// <summary>
        /// Number of social media accounts
        /// </summary>
        public int SocialMediaAccountCount
        {
            get { return _socialMediaAccountCount; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="msSiteId"></param>
        /// <param name="emailCount"></param>
        /// <param name="smsCount"></param>
        /// <param name="smartphoneCount"></param>
        /// <param name="socialMediaAccountCount"></param>
        public SiteDeviceCount(int msSiteId, int emailCount, int smsCount, int smartphoneCount, int socialMediaAccountCount)
        {
            // Nothing is checked, so negative counts are stored as given. Callers must follow the
            // parameter order: site id, email, sms, smartphone, social media.
            this._msSiteId = msSiteId;
            this._socialMediaAccountCount = socialMediaAccountCount;
            this._emailCount = emailCount;
            this._smsCount = smsCount;
            this._smartphoneCount = smartphoneCount;
        }
    }
}
