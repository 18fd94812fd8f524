/*
 * Maps OutputType values to lowercase text names and back, for example OutputType.Sms to "sms".
 * Each value listed in the first method has a matching case in the second, so those values
 * round-trip.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public class OutputTypeConverter
    {
        public static string OutputTypeToString(OutputType outputType)
        {
            // Any enum value without a case below, including an undefined integer cast to
            // OutputType, is written as "e-mail".
            var returnString = "e-mail";
            switch (outputType)
            {
                case OutputType.Email:
                    returnString = "e-mail";
                    break;
                case OutputType.Sms:
                    returnString = "sms";
                    break;
                case OutputType.Smartphone:
                    returnString = "smartphone";
                    break;
                case OutputType.Android:
                    returnString = "android";
                    break;
                case OutputType.Iphone:
                    returnString = "iphone";
                    break;
                case OutputType.WindowsApp:
                    returnString = "windowsapp";
                    break;
                case OutputType.WindowsPhone:
                    returnString = "windowsphone";
                    break;
                case OutputType.SocialMediaAccount:
                    returnString = "socialmediaaccount";
                    break;
            }
            return returnString;
        }

        public static OutputType StringToOutputType(string input)
        {
            // Matching is exact and case-sensitive. "SMS", a null string or any unknown text
            // matches no case, does not throw, and yields OutputType.Email.
            var returnOutputType = OutputType.Email;
            switch (input)
            {
                case "e-mail":
                    returnOutputType = OutputType.Email;
                    break;
                case "sms":
                    returnOutputType = OutputType.Sms;
                    break;
                case "smartphone":
                    returnOutputType = OutputType.Smartphone;
                    break;
                case "android":
                    returnOutputType = OutputType.Android;
                    break;
                case "iphone":
                    returnOutputType = OutputType.Iphone;
                    break;
                case "windowsphone":
                    returnOutputType = OutputType.WindowsPhone;
                    break;
                case "windowsapp":
                    returnOutputType = OutputType.WindowsApp;
                    break;
                case "socialmediaaccount":
                    returnOutputType = OutputType.SocialMediaAccount;
                    break;
            }

            return returnOutputType;
        }
    }
}
