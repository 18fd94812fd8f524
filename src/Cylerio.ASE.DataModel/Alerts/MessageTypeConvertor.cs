/*
 * Maps each MessageType value to a fixed lowercase text key and back, so the two switches must
 * stay in step: a key added to one needs its match in the other. For example, Email becomes
 * "e-mail", and ToEnum("E-Mail") lowercases its input to "e-mail" and returns Email.
 */
namespace Cylerio.ASE.DataModel.Alerts
{
    #region Using Directives
    using System;
    using System.Runtime.InteropServices;
    #endregion

    [ComVisible(false)]
    public class MessageTypeConvertor
    {
        /// <summary>
        /// Any enum value not listed here falls through and returns null, so callers must handle a
        /// null key.
        /// </summary>
        public static string ToString(MessageType type)
        {
            switch (type)
            {
                case MessageType.Email:
                    return "e-mail";
                case MessageType.EmailWithBody:
                    return "emailwithbody";
                case MessageType.Newsletter:
                    return "newsletter";
                case MessageType.Smartphone:
                    return "smartphone";
                case MessageType.Sms:
                    return "sms";
                case MessageType.SocialMedia:
                    return "socialmedia";
            }
            return null;
        }

        public static MessageType ToEnum(string type)
        {
            // Matching ignores case because the input is lowercased first. A null argument fails
            // here before any case is tried, and an unknown key reaches the ArgumentException
            // below.
            switch (type.ToLower())
            {
                case "sms":
                    return MessageType.Sms;
                case "newsletter":
                    return MessageType.Newsletter;
                case "e-mail":
                    return MessageType.Email;
                case "emailwithbody":
                    return MessageType.EmailWithBody;
                case "smartphone":
                    return MessageType.Smartphone;
                case "socialmedia":
                    return MessageType.SocialMedia;
            }
            throw new ArgumentException(String.Format("Type is invalid: {0}", type), "type");
        }
    }
}
