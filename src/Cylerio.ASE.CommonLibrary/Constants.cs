/*
 * Holds process-wide settings in public static fields: a fixed version number, flags that switch
 * on simulated sending and logging of email, SMS, smartphone and social-media output, default
 * domain values, and default template paths built on an installation-path placeholder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public class Constants
    {
        public Constants()
        {
        }
        // specify current version of aC!
        public readonly static Version CurrentVersion = new Version(3, 8, 0, 0);

        public static Boolean SimulateEmailSending = false;

        public static Boolean SimulateSmsSending = false;

        public static Boolean SimulateSmartphoneSending = false;

        public static Boolean SimulateSocialMediaSending = false;

        public static bool IsDebug = true;

        public static string DefaultDomainName = "Default";

        public static int DefaultDomainId = 1;

        public static Boolean LogSms = false;

        public static Boolean LogEmail = false;

        public static Boolean LogXmlMessages = false;

        /// <summary>
        /// Static fields initialize in textual order, so this placeholder is set before the three
        /// template paths below use it as the prefix of their relative paths.
        /// </summary>
        public static string InstallationPathKeyword = "[InstallationPath]";

        public static string WorkFolderPath = "";

        public static string DefaultAlertTemplatePath =
                Path.Combine(Constants.InstallationPathKeyword, @"Data\Templates\Email\template.html");

        public static string DefaultEmailTemplatePath =
                Path.Combine(Constants.InstallationPathKeyword, @"Data\Templates\Email\emailTemplate.html");

        public static string DefaultNewsletterTemplatePath =
                Constants.InstallationPathKeyword + @"\Data\Templates\Email\newsletterTemplate.html";
    }
}
