/*
 * Social media platforms. Twitter is the only member and has value zero.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.SocialMedia
{
    [ComVisible(false)]
    public enum SocialMediaKind
    {
        Twitter
    }
}
