/*
 * Gathers element names as string constants, so the code that writes an XML message and the code
 * that reads it match children on the same text. Matching is by exact, case-sensitive comparison,
 * as in the switch statements of Site and Domain. Because the values are const, C# compiles them
 * into every assembly that uses them, so a changed value takes effect there only after that
 * assembly is rebuilt.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel
{
    /// <summary>
    /// The element names of the XML messages
    /// </summary>
    [ComVisible(false)]
    public static class TagLibrary
    {
        public const string AddressListTag = "AddressList";
        public const string AlertIdTag = "AlertId";
        public const string AliasTag = "Alias";
        public const string CountTag = "Count";
        public const string CountryCodeTag = "CountryCode";
        public const string CurrentStatusTag = "CurrentStatus";
        public const string DateTimeEndedTag = "DateTimeEnded";
        public const string DateTimeStartedTag = "DateTimeStarted";
        /// <summary>
        /// In a Site element DomainId names the domain the site belongs to, while in Domain's
        /// message server form it holds the server's domain id, so its meaning depends on the
        /// parent element.
        /// </summary>
        public const string DomainIdTag = "DomainId";
        public const string EmailTemplateIdTag = "EmailTemplateId";
        public const string ErrorAndroidTag = "ErrorAndroid";
        public const string ErrorEmailTag = "ErrorEmail";
        public const string ErrorIphoneTag = "ErrorIphone";
        public const string ErrorSmsTag = "ErrorSms";
        public const string ErrorSocialMediaTag = "ErrorSocialMedia";
        public const string ErrorWindowsAppTag = "ErrorWindowsApp";
        public const string ErrorWindowsPhoneTag = "ErrorWindowsPhone";
        public const string EventTag = "Event";
        public const string FromTag = "From";
        public const string GisInformationTag = "GisInformation";
        public const string GroupAliasListTag = "GroupAliasList";
        public const string GroupIdListTag = "GroupIdList";
        /// <summary>
        /// Site writes each id in its GroupList under GroupId, although Site reads GroupList
        /// children without checking their names.
        /// </summary>
        public const string GroupIdTag = "GroupId";
        public const string GroupListTag = "GroupList";
        public const string GuidTag = "Guid";
        /// <summary>
        /// The Has tags hold bool text; Site reads them with bool.TryParse, so any other text
        /// counts as false.
        /// </summary>
        public const string HasEmailTag = "HasEmail";
        /// <summary>
        /// These two are spelled HasMSnewsletter and HasMsEmail, with a different capitalization
        /// from each other, and a reader must match exactly this spelling.
        /// </summary>
        public const string HasMSnewsletterTag = "HasMSnewsletter";
        public const string HasMsEmailTag = "HasMsEmail";
        public const string HasSmartphoneTag = "HasSmartphone";
        public const string HasSmsTag = "HasSms";
        public const string HasSocialMediaTag = "HasSocialMedia";
        /// <summary>
        /// Template, Domain and Site all key their id and name children on Id and Name.
        /// </summary>
        public const string IdTag = "Id";
        public const string IncludeNoGisTag = "IncludeNoGis";
        public const string InfoTag = "Info";
        public const string KindIdsTag = "KindIds";
        public const string LanguageCodeTag = "LanguageCode";
        public const string LanguageItemTag = "LanguageItem";
        public const string LanguageItemsTag = "LanguageItems";
        /// <summary>
        /// Carries a site's message server id in Site's full form; it is spelled with uppercase MS,
        /// unlike HasMsEmail.
        /// </summary>
        public const string MSSiteIdTag = "MSSiteId";
        public const string MaximumNumberOfSmsTag = "MaximumNumberOfSms";
        public const string MessageServerSiteTag = "MessageServerSite";
        public const string MessageTag = "Message";
        public const string NameTag = "Name";
        public const string OutputTag = "Output";
        public const string ParametersTag = "Parameters";
        public const string PasswordTag = "Password";
        public const string ProgramTypeTag = "ProgramType";
        public const string ProviderTag = "Provider";
        public const string SendAndroidTag = "SendAndroid";
        public const string SendEmailTag = "SendEmail";
        public const string SendIphoneTag = "SendIphone";
        public const string SendSmsTag = "SendSms";
        public const string SendSocialMediaTag = "SendSocialMedia";
        public const string SendTag = "Send";
        public const string SendWindowsAppTag = "SendWindowsApp";
        public const string SendWindowsPhoneTag = "SendWindowsPhone";
        public const string SiteIdTag = "SiteId";
        /// <summary>
        /// Site.DeSerializeObject requires this as the element's own name and returns null for any
        /// other.
        /// </summary>
        public const string SiteTag = "Site";
        public const string SmartphoneAppTag = "SmartphoneApp";
        public const string SmartphoneIdTag = "SmartphoneId";
        public const string SmartphoneTag = "Smartphone";
        public const string SmsAccountIdTag = "SmsAccountId";
        public const string SmsAccountTag = "SmsAccount";
        public const string SmtpServerTag = "SmtpServer";
        public const string SocialMediaAppTag = "SocialMediaApp";
        public const string StartIndexTag = "StartIndex";
        public const string SubjectTag = "Subject";
        public const string TotalAndroidTag = "TotalAndroid";
        public const string TotalEmailTag = "TotalEmail";
        public const string TotalIphoneTag = "TotalIphone";
        public const string TotalSmsTag = "TotalSms";
        public const string TotalSocialMediaTag = "TotalSocialMedia";
        public const string TotalWindowsAppTag = "TotalWindowsApp";
        public const string TotalWindowsPhoneTag = "TotalWindowsPhone";
        public const string UniqueIdentifierTag = "UniqueIdentifier";
        public const string UserNameTag = "UserName";
    }
}
