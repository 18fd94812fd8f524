/*
 * Holds the per-language content of one alert and turns it into SMS, smartphone and e-mail output.
 * A Common body is the fallback for the E-mail, Sms and Smartphone bodies. BuildSmsMessage and
 * BuildSmartphoneMessage pick a body through their Get...AlertMessage helper and then format it,
 * and GetBody and GetSubject do the same for e-mail. Each helper uses an inline body (IsISource)
 * or loads one from its ESource file. Raw smartphone payloads stored with AddSmartphonePayload
 * take precedence over generated smartphone text. Bodies are set through CreateAlertBody and
 * SetAlertBody or by Deserialize, and SerializeProperties writes them back under the same element
 * names.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Content
{
    [ComVisible(false)]
    public class AlertLanguageItem : LanguageItemBase, IAlertLanguageItemExternal
    {
        /// <summary>
        /// The Common body is the fallback that every channel-specific lookup turns to when the
        /// channel's own body is missing or cannot be loaded; _email and _sms are the E-mail and
        /// Sms slots.
        /// </summary>
        private AlertBody _commonAlertBody;
        private AlertBody _email;
        private AlertBody _sms;

        public AlertBody CommonAlertBody
        {
            get { return _commonAlertBody; }
            set { _commonAlertBody = value; }
        }

        public AlertBody EmailAlertBody
        {
            get { return _email; }
            set { _email = value; }
        }

        public AlertBody SmsAlertBody
        {
            get { return _sms; }
            set { _sms = value; }
        }

        /// <summary>
        /// Besides acting as the alert body for the Smartphone channel, this object holds the raw
        /// payloads per SmartphoneKind, which BuildSmartphoneMessage prefers over generated text.
        /// </summary>
        public SmartphoneAlertBody SmartphoneAlertBody { get; set; }

        public SocialMediaAlertBody SocialMedia { get; set; }

        /// <summary>
        /// Only a SocialMedia body with a non-empty TwitterId yields a value. Otherwise, including
        /// before SetTwitterId is called or a SocialMedia element is read, the getter throws
        /// ApplicationException instead of returning null.
        /// </summary>
        public override string TweetId
        {
            get
            {
                if (SocialMedia != null && !String.IsNullOrEmpty(SocialMedia.TwitterId))
                    return SocialMedia.TwitterId;
                throw new ApplicationException("No valid tweetid found");
            }
        }

        /// <summary>
        /// Builds a body from cleaned-up strings but stores nothing; the result has to be handed to
        /// SetAlertBody to take effect. Every argument, including eSource, passes through
        /// Convertor.TrimPhpDotNetUtf8 before the MessageBodyItem and AlertBody are constructed.
        /// </summary>
        public IAlertBody CreateAlertBody(string title, string link, string description, string eSource)
        {
            title = Convertor.TrimPhpDotNetUtf8(title);
            link = Convertor.TrimPhpDotNetUtf8(link);
            description = Convertor.TrimPhpDotNetUtf8(description);
            eSource = Convertor.TrimPhpDotNetUtf8(eSource);

            MessageBodyItem messageBodyItem = new MessageBodyItem(title, link, description, DateTime.MinValue, null);
            return new AlertBody(eSource, messageBodyItem);
        }

        /// <summary>
        /// kind must match one of the case-sensitive names that Deserialize and SerializeProperties
        /// use as XML element names. Any other value, including "SocialMedia", leaves every slot
        /// untouched and returns false.
        /// </summary>
        public bool SetAlertBody(IAlertBody alertBody, string kind)
        {
            switch (kind)
            {
                case "Common":
                    // The as cast turns null, or a body of another IAlertBody type, into null, so
                    // such a call clears the slot rather than failing.
                    _commonAlertBody = alertBody as AlertBody;
                    break;
                case "E-mail":
                    _email = alertBody as AlertBody;
                    break;
                case "Sms":
                    _sms = alertBody as AlertBody;
                    break;
                case "Smartphone":
                    var body = alertBody as AlertBody;
                    // A SmartphoneAlertBody is kept as is, while a plain AlertBody is rewrapped
                    // from its ESource, IsISource and SourceMessageBodyItem. Either way the
                    // property now refers to a different object, so payloads stored on the
                    // previous one through AddSmartphonePayload are not kept; set the Smartphone
                    // body before adding payloads.
                    SmartphoneAlertBody = alertBody as SmartphoneAlertBody ?? (body == null ? null : new SmartphoneAlertBody(body.ESource, body.IsISource, body.SourceMessageBodyItem));
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces any existing SocialMedia body, so TweetId afterwards returns this id if it is
        /// non-empty; the result is always true.
        /// </summary>
        public bool SetTwitterId(string tweetId)
        {
            SocialMedia = new SocialMediaAlertBody(tweetId);
            return true;
        }

        /// <summary>
        /// Reports its outcome as the XmlMessage of a StandardAnswerMessage instead of throwing.
        /// Success gives a plain answer; failure in parsing the kind, the length check or storing
        /// gives an NOk answer carrying the exception message.
        /// </summary>
        public string AddSmartphonePayload(string payload, string kind)
        {
            try
            {
                payload = Convertor.TrimPhpDotNetUtf8(payload);

                // The kind is converted before any length check, so the limit applied depends on
                // the parsed SmartphoneKind. Kinds outside the four listed cases are stored with
                // no length limit.
                SmartphoneKind smartphoneKind = SmartphoneKindConvertor.ToEnum(kind);
                switch (smartphoneKind)
                {
                    case SmartphoneKind.Iphone:
                        // Limits are checked on string Length, which counts UTF-16 characters
                        // rather than encoded bytes. For example, a 300-character payload for
                        // SmartphoneKind.Iphone throws here, ends in the NOk answer and leaves
                        // SmartphoneAlertBody as it was.
                        if (payload.Length > 256)
                            throw new ArgumentException("Length of payload is greater than 256");
                        break;
                    case SmartphoneKind.Android:
                        if (payload.Length > 4096) // < 4 kb
                            throw new ArgumentException("Length of payload is greater than 4 kb");
                        break;
                    case SmartphoneKind.WindowsPhone:
                    case SmartphoneKind.WindowsApp:
                        if (payload.Length > 3072)
                            throw new ArgumentException("Length of payload is greater than 3 kb");
                        break;
                }
                // Created on first use, so payloads can be added without a Smartphone body having
                // been set.
                if (SmartphoneAlertBody == null)
                    SmartphoneAlertBody = new SmartphoneAlertBody();
                // The indexer overwrites any payload already stored for the same kind, so the
                // latest call wins.
                SmartphoneAlertBody.SmartphonePayLoads[smartphoneKind] = payload;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                // Each answer gets the machine name and a fresh Guid as transaction id; the id is
                // not kept on this object.
                string machineName = Environment.MachineName;
                Guid transactionId = Guid.NewGuid();
                return new StandardAnswerMessage(machineName, transactionId.ToString(), "AddSmartphonePayload",
                                                 AnswerResult.NOk, new List<string> {e.Message}).XmlMessage;
            }
            return new StandardAnswerMessage(Environment.MachineName, Guid.NewGuid().ToString(), "AddSmartphonePayload").XmlMessage;
        }

        /// <summary>
        /// Picks the body through GetSmsAlertMessage, formats it as title, description and link,
        /// and on success stores the text in OutputSms before returning it. A null or empty result
        /// throws ApplicationException whose text carries the reasons collected by the lookup.
        /// Those reasons are empty when a body was found but formatting failed.
        /// </summary>
        public override string BuildSmsMessage()
        {
            string result = null;
            string failure;
            AlertBody alertBody = GetSmsAlertMessage(out failure);
            if (alertBody != null)
                result = CreateSmsMessage(alertBody);
            if (String.IsNullOrEmpty(result))
                throw new ApplicationException("Message could not be created: " + failure);
            OutputSms = result;
            return result;
        }

        /// <summary>
        /// A non-empty payload stored for this kind is returned verbatim and recorded in the
        /// matching Output property, without looking at any alert body. Only when no such payload
        /// exists is text generated from the Smartphone or Common body through
        /// GetSmartphoneAlertMessage and CreateSmartphoneMessage.
        /// </summary>
        public override string BuildSmartphoneMessage(SmartphoneKind kind, SmartphoneConfigSettings smartphoneConfigSettings)
        {
            string result = null;
            if (SmartphoneAlertBody != null)
            {
                string payload;
                // TryGetValue leaves payload null when nothing was added for the kind, which sends
                // control to the generated-text path below.
                SmartphoneAlertBody.SmartphonePayLoads.TryGetValue(kind, out payload);
                if (!String.IsNullOrEmpty(payload))
                {
                    switch (kind)
                    {
                        case SmartphoneKind.Iphone:
                            OutputIphone = payload;
                            break;
                        case SmartphoneKind.Android:
                            OutputAndroid = payload;
                            break;
                        case SmartphoneKind.WindowsPhone:
                            OutputWindowsPhone = payload;
                            break;
                        case SmartphoneKind.WindowsApp:
                            OutputWindowsApp = payload;
                            break;
                    }
                    return payload;
                }
            }

            string failure;
            AlertBody alertBody = GetSmartphoneAlertMessage(out failure);
            if (alertBody != null)
                result = CreateSmartphoneMessage(alertBody, kind, smartphoneConfigSettings);
            // The Output property is set for any non-null result, so an empty string is still
            // recorded there before the check below throws.
            if (result != null)
                switch (kind)
                {
                    case SmartphoneKind.Iphone:
                        OutputIphone = result;
                        break;
                    case SmartphoneKind.Android:
                        OutputAndroid = result;
                        break;
                    case SmartphoneKind.WindowsPhone:
                        OutputWindowsPhone = result;
                        break;
                    case SmartphoneKind.WindowsApp:
                        OutputWindowsApp = result;
                        break;
                }
            // Throws ApplicationException when no body could be found or the generated text is
            // empty; failure holds the reasons gathered by GetSmartphoneAlertMessage.
            if (String.IsNullOrEmpty(result))
                throw new ApplicationException("Message could not be created: " + failure);
            return result;
        }

        /// <summary>
        /// Reads until the reader is exhausted, so the caller should pass a reader scoped to this
        /// item. Each child element is handed as a subtree to the matching body deserializer. A
        /// null result keeps the current value, so a missing or unreadable element does not erase a
        /// body set earlier.
        /// </summary>
        public override void Deserialize(XmlReader xmlReader)
        {
            string currentTag = null;

            while (xmlReader.Read())
            {
                try
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        currentTag = xmlReader.Name;
                        switch (currentTag)
                        {
                            case "Common":
                                AlertBody commonAlertBody = AlertBody.Deserialize(xmlReader.ReadSubtree());
                                if (commonAlertBody != null)
                                    CommonAlertBody = commonAlertBody;
                                break;
                            case "E-mail":
                                AlertBody emailAlertBody = AlertBody.Deserialize(xmlReader.ReadSubtree());
                                if (emailAlertBody != null)
                                    EmailAlertBody = emailAlertBody;
                                break;
                            case "Sms":
                                AlertBody smsAlertBody = AlertBody.Deserialize(xmlReader.ReadSubtree());
                                if (smsAlertBody != null)
                                    SmsAlertBody = smsAlertBody;
                                break;
                            case "Smartphone":
                                SmartphoneAlertBody smartphoneAlertBody = SmartphoneAlertBody.DeserializeSmartphoneAlertBody(xmlReader.ReadSubtree());
                                if (smartphoneAlertBody != null)
                                    SmartphoneAlertBody = smartphoneAlertBody;
                                break;
                            case "SocialMedia":
                                SocialMediaAlertBody socialMedia = SocialMediaAlertBody.Deserialize(xmlReader.ReadSubtree());
                                if (socialMedia != null)
                                    SocialMedia = socialMedia;
                                break;
                        }
                    }
                    else if (xmlReader.NodeType == XmlNodeType.CDATA || xmlReader.NodeType == XmlNodeType.Text)
                    {
                        // Text and CDATA are attributed to the most recently opened element, which
                        // is how the inherited CountryCode and LanguageCode are filled; text under
                        // any other tag is ignored.
                        switch (currentTag)
                        {
                            case "CountryCode":
                                CountryCode = xmlReader.Value;
                                break;
                            case "LanguageCode":
                                LanguageCode = xmlReader.Value;
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one node is logged and reading continues with the next node, so
                    // a bad child leaves its slot unchanged instead of aborting the whole item.
                    Logger.LogException(e);
                }
            }
        }

        /// <summary>
        /// Chooses the mail settings in two passes. The first takes the entry whose CountryCode and
        /// LanguageCode both equal this item's; the second takes the entry whose Id equals
        /// defaultDomainEmailSettingsId. The chosen template path is resolved through
        /// configurationSettings and passed with the subject prefix to GetEmailMessage.
        /// </summary>
        public MailMessage BuildEmailMessage(List<DomainEmailSettings> domainEmailSettings, int? defaultDomainEmailSettingsId, ConfigurationSettings configurationSettings)
        {
            // A null list throws, whereas an empty list, or one with no matching entry, returns
            // null.
            if (domainEmailSettings == null)
                throw new ApplicationException("No DomainEmailSettings found.");

            foreach (DomainEmailSettings domainEmailSetting in domainEmailSettings)
            {
                // String == compares ordinally, so codes that differ only in case do not match and
                // fall through to the default pass.
                if (domainEmailSetting.CountryCode == CountryCode && domainEmailSetting.LanguageCode == LanguageCode)
                {
                    string fullPath = configurationSettings.GetFullPath(domainEmailSetting.AlertEmailSettings.Template);
                    string subjectPrefix = domainEmailSetting.AlertEmailSettings.SubjectPrefix;
                    return GetEmailMessage(fullPath, subjectPrefix, MessageType.Email);
                }
            }
            // Skipped when no default id is given; the first entry with that Id wins.
            if (defaultDomainEmailSettingsId.HasValue)
                foreach (DomainEmailSettings domainEmailSetting in domainEmailSettings)
                {
                    if (domainEmailSetting.Id == defaultDomainEmailSettingsId &&
                        defaultDomainEmailSettingsId.HasValue)
                    {
                        string fullPath = configurationSettings.GetFullPath(domainEmailSetting.AlertEmailSettings.Template);
                        string subjectPrefix = domainEmailSetting.AlertEmailSettings.SubjectPrefix;
                        return GetEmailMessage(fullPath, subjectPrefix, MessageType.Email);
                    }
                }
            return null;
        }

        /// <summary>
        /// Text produced by the base class wins. Only when it is null or empty is the body built
        /// from the E-mail body, or its Common fallback, as a single MessageBodyItem. If no body
        /// can be found either, the base result is returned unchanged.
        /// </summary>
        protected override string GetBody(string template)
        {
            string bodyString = base.GetBody(template);
            if (String.IsNullOrEmpty(bodyString))
            {
                string failure;
                AlertBody alertBody = GetEmailAlertMessage(out failure);
                if (alertBody != null)
                    return CreateEmailBody(template, new List<MessageBodyItem> { alertBody.SourceMessageBodyItem });
            }
            return bodyString;
        }

        /// <summary>
        /// Joins prefix and the chosen body's title with a space and trims the result, so an empty
        /// prefix gives just the title. For example, prefix "" and title "Flood" give " Flood",
        /// which is trimmed to "Flood". Returns null when neither the E-mail nor the Common body is
        /// available.
        /// </summary>
        protected override string GetSubject(string prefix, MessageType kind)
        {
            string failure;
            AlertBody alertBody = GetEmailAlertMessage(out failure);
            if (alertBody != null)
            {
                string subject = prefix + " " + alertBody.SourceMessageBodyItem.Title;
                return subject.Trim();
            }
            return null;
        }

        /// <summary>
        /// Writes each non-null body in its own element, using the same names that Deserialize
        /// dispatches on and SetAlertBody accepts, so a written item reads back into the same
        /// slots. Null bodies produce no element.
        /// </summary>
        protected override void SerializeProperties(XmlWriter xmlWriter)
        {
            if (_commonAlertBody != null)
            {
                xmlWriter.WriteStartElement("Common");
                _commonAlertBody.Serialize(ref xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (_email != null)
            {
                xmlWriter.WriteStartElement("E-mail");
                _email.Serialize(ref xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (_sms != null)
            {
                xmlWriter.WriteStartElement("Sms");
                _sms.Serialize(ref xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (SmartphoneAlertBody != null)
            {
                xmlWriter.WriteStartElement("Smartphone");
                SmartphoneAlertBody.Serialize(ref xmlWriter);
                xmlWriter.WriteEndElement();
            }

            if (SocialMedia != null)
            {
                xmlWriter.WriteStartElement("SocialMedia");
                SocialMedia.Serialize(ref xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Resolves the SMS body. An Sms body with IsISource is used directly; otherwise a
        /// non-empty ESource is loaded from file, and only a successful load is used. In every
        /// other case the Common body is tried by the same two rules. errorMessage stays null when
        /// a body is found and otherwise collects a space-prefixed reason about Common; a failure
        /// of the Sms body itself is not recorded.
        /// </summary>
        private AlertBody GetSmsAlertMessage(out string errorMessage)
        {
            AlertBody result = null;
            errorMessage = null;
            bool useCommonAlert = true;
            if (SmsAlertBody != null)
            {
                if (SmsAlertBody.IsISource)
                {
                    result = SmsAlertBody;
                    useCommonAlert = false;
                }
                else if (!String.IsNullOrEmpty(SmsAlertBody.ESource))
                {
                    // A null load leaves useCommonAlert true, so an unreadable Sms ESource falls
                    // back to Common rather than failing.
                    result = CreateMessageFromESource(SmsAlertBody.ESource);
                    if (result != null)
                        useCommonAlert = false;
                }
            }
            if (useCommonAlert)
            {
                if (CommonAlertBody != null)
                {
                    if (CommonAlertBody.IsISource)
                        result = CommonAlertBody;
                    else if (!String.IsNullOrEmpty(CommonAlertBody.ESource))
                    {
                        result = CreateMessageFromESource(CommonAlertBody.ESource);
                        if (result == null)
                            errorMessage += " ESource information not available in Common";
                    }
                    else
                        errorMessage += " No ISource and ESource defined in Common";
                }
                else
                    errorMessage += " No Common defined";
            }
            return result;
        }

        /// <summary>
        /// Same selection as GetSmsAlertMessage, applied to the E-mail body with Common as
        /// fallback. GetBody and GetSubject each call it, so any ESource file is loaded separately
        /// for each.
        /// </summary>
        private AlertBody GetEmailAlertMessage(out string errorMessage)
        {
            AlertBody result = null;
            errorMessage = null;
            bool useCommonAlert = true;
            if (EmailAlertBody != null)
            {
                if (EmailAlertBody.IsISource)
                {
                    result = EmailAlertBody;
                    useCommonAlert = false;
                }
                else if (!String.IsNullOrEmpty(EmailAlertBody.ESource))
                {
                    result = CreateMessageFromESource(EmailAlertBody.ESource);
                    if (result != null)
                        useCommonAlert = false;
                }
            }
            if (useCommonAlert)
            {
                if (CommonAlertBody != null)
                {
                    if (CommonAlertBody.IsISource)
                        result = CommonAlertBody;
                    else if (!String.IsNullOrEmpty(CommonAlertBody.ESource))
                    {
                        result = CreateMessageFromESource(CommonAlertBody.ESource);
                        if (result == null)
                            errorMessage += " ESource information not available in Common";
                    }
                    else
                        errorMessage += " No ISource and ESource defined in Common";
                }
                else
                    errorMessage += " No Common defined";
            }
            return result;
        }

        /// <summary>
        /// Same selection as GetSmsAlertMessage for the Smartphone body. Because
        /// SmartphoneAlertBody is itself an AlertBody, it can serve as the inline body while also
        /// holding per-kind payloads.
        /// </summary>
        private AlertBody GetSmartphoneAlertMessage(out string errorMessage)
        {
            AlertBody result = null;
            errorMessage = null;
            bool useCommonAlert = true;
            if (SmartphoneAlertBody != null)
            {
                if (SmartphoneAlertBody.IsISource)
                {
                    result = SmartphoneAlertBody;
                    useCommonAlert = false;
                }
                else if (!String.IsNullOrEmpty(SmartphoneAlertBody.ESource))
                {
                    result = CreateMessageFromESource(SmartphoneAlertBody.ESource);
                    if (result != null)
                        useCommonAlert = false;
                }
            }
            if (useCommonAlert)
            {
                if (CommonAlertBody != null)
                {
                    if (CommonAlertBody.IsISource)
                        result = CommonAlertBody;
                    else if (!String.IsNullOrEmpty(CommonAlertBody.ESource))
                    {
                        result = CreateMessageFromESource(CommonAlertBody.ESource);
                        if (result == null)
                            errorMessage += " ESource information not available in Common";
                    }
                    else
                        errorMessage += " No ISource and ESource defined in Common";
                }
                else
                    errorMessage += " No Common defined";
            }
            return result;
        }

        /// <summary>
        /// fileName is given to XmlReader.Create, so the ESource is read as the path or URI of an
        /// XML document holding a serialized AlertBody. Any exception, such as a missing file or
        /// malformed XML, is logged and turned into null, which the callers treat as not available.
        /// </summary>
        private static AlertBody CreateMessageFromESource(string fileName)
        {
            try
            {
                using (XmlReader eSourceReader = XmlReader.Create(fileName))
                {
                    return AlertBody.Deserialize(eSourceReader);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Joins title, description and link with single spaces and trims only the ends. For
        /// example, title "Storm", description "" and link "x" give "Storm  x" with two inner
        /// spaces. An exception, such as a null SourceMessageBodyItem, is logged and yields null,
        /// which BuildSmsMessage reports as a failure.
        /// </summary>
        private static string CreateSmsMessage(AlertBody alertBody)
        {
            try
            {
                string result = alertBody.SourceMessageBodyItem.Title + " " + alertBody.SourceMessageBodyItem.Description + " " + alertBody.SourceMessageBodyItem.Link;
                result = result.Trim();
                return result;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Uses only title and description, untrimmed and without the link, and passes that text
        /// with kind and the settings to the string overload of CreateSmartphoneMessage.
        /// </summary>
        private static string CreateSmartphoneMessage(AlertBody alertBody, Smartphones.SmartphoneKind kind, SmartphoneConfigSettings smartphoneConfigSettings)
        {
            string result;
            string body = alertBody.SourceMessageBodyItem.Title + " " + alertBody.SourceMessageBodyItem.Description;
            result = CreateSmartphoneMessage(body, kind, smartphoneConfigSettings);
            return result;
        }
    }
}
