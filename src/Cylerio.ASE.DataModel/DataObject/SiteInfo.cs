/*
 * Carries a message server site's id and flags for its outputs; besides Site's four flags it also
 * flags message server email and newsletter.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.DataObject
{
    /// <summary>
    /// What outputs a message server site has
    /// </summary>
    [ComVisible(false)]
    public class SiteInfo
    {
        public int MsSiteId { get; set; }
        public bool HasEmail { get; set; }
        public bool HasMSEmail { get; set; }
        public bool HasMSNewsletter { get; set; }
        public bool HasSms { get; set; }
        public bool HasSmartphone { get; set; }
        public bool HasSocialMedia { get; set; }
    }
}
