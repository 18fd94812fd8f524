/*
 * Kinds of message content: e-mail with or without body, newsletter, smartphone, SMS, social
 * media.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts
{
    [ComVisible(false)]
    public enum MessageType
    {
        Email,
        EmailWithBody,
        Newsletter,
        Smartphone,
        Sms,
        SocialMedia
    }
}
