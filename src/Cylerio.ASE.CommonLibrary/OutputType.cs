/*
 * Channels a message can go out on: e-mail, SMS, several smartphone kinds and social media
 * accounts.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public enum OutputType
    {
        Email,
        Sms,
        Smartphone,
        Android,
        Iphone,
        WindowsApp,
        WindowsPhone,
        SocialMediaAccount
    }
}
