/*
 * Holds one language variant of an alert, keyed by country and language codes, and turns it into
 * outgoing e-mail, SMS and smartphone push texts. Subclasses supply the SMS and smartphone text,
 * the e-mail body and subject, and their own XML properties. The base class wraps these in a
 * LanguageItem element and in a MailMessage. E-mail bodies come from a template file whose
 * ##keyword## markers CreateEmailBody and ReplaceKeywords fill for each MessageBodyItem, with
 * optional begin/end markers that drop a section when its value is empty. Push payloads are built
 * per platform, escaped for JSON or XML, and shortened once when over a fixed length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.CommonLibrary.DataObjects;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Content
{
    [ComVisible(false)]
    public abstract class LanguageItemBase : NotifyPropertyChangedObject
    {
        /// <summary>
        /// Keyword prefixes matched with StartsWith against the text between two ## markers, so a
        /// template may write ##title##, ##description:120## or ##image2##; the same words after
        /// begin_ and end_ mark an optional section.
        /// </summary>
        protected const string Title = "title";
        protected const string Link = "link";
        protected const string Description = "description";
        protected const string Image = "image";
        protected const string Date = "date";

        /// <summary>
        /// Markers splitting a template into a header written once, a block repeated for each body
        /// item, and a footer written once.
        /// </summary>
        protected const string BeginBlock = "##begin_block##";
        protected const string EndBlock = "##end_block##";

        public const string LanguageItemTag = "LanguageItem";

        public string CountryCode { get; set; }

        public string LanguageCode { get; set; }

        public string OutputSms { get; set; }

        public string OutputEmail { get; set; }

        public string SubjectEmail { get; set; }

        public string OutputIphone { get; set; }

        public string OutputWindowsPhone { get; set; }

        public string OutputWindowsApp { get; set; }

        public string OutputAndroid { get; set; }

        /// <summary>
        /// True only when both codes are null or empty; a single code is enough to make the item
        /// non-empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(LanguageCode) && string.IsNullOrEmpty(CountryCode); }
        }

        public abstract string TweetId { get; }

        /// <summary>
        /// Writes a LanguageItem element holding each non-empty code, then whatever
        /// SerializeProperties adds, so subclasses write only their own fields and Deserialize must
        /// read that same layout.
        /// </summary>
        public void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement(LanguageItemTag);
            if (!string.IsNullOrEmpty(LanguageCode))
            {
                writer.WriteElementString("LanguageCode", LanguageCode);
            }
            if (!string.IsNullOrEmpty(CountryCode))
            {
                writer.WriteElementString("CountryCode", CountryCode);
            }
            SerializeProperties(writer);
            writer.WriteEndElement();
        }

        public abstract string BuildSmsMessage();


        public abstract string BuildSmartphoneMessage(SmartphoneKind kind, SmartphoneConfigSettings smartphoneConfigSettings);



        /// <summary>
        /// Takes the body from GetBody and the subject from GetSubject. In this class GetBody
        /// ignores the template and returns OutputEmail, and GetSubject returns the prefix
        /// unchanged, so subclasses override them to use the template. An empty body makes
        /// CreateEmailMessage throw ArgumentException. On success the body and subject are stored
        /// in OutputEmail and SubjectEmail.
        /// </summary>
        public virtual MailMessage GetEmailMessage(string emailTemplate, string subjectPrefix, MessageType kind)
        {
            string body = GetBody(emailTemplate);
            string subject = GetSubject(subjectPrefix, kind);

            MailMessage messageEmail = CreateEmailMessage(body, subject);
            if (messageEmail == null)
            {
                throw new ApplicationException("Email message is empty");
            }
            OutputEmail = messageEmail.Body;
            SubjectEmail = subject;
            return messageEmail;
        }


        /// <summary>
        /// Builds the e-mail with the template and subject prefix of the matching domain e-mail settings: the newsletter settings for a newsletter, otherwise the mail settings
        /// </summary>
        public MailMessage BuildEmailMessage(List<DomainEmailSettings> domainEmailSettings, int? defaultDomainEmailSettingsId, ConfigurationSettings configurationSettings, MessageType kind)
        {
            if (domainEmailSettings == null)
                throw new ApplicationException("No DomainEmailSettings found.");

            // Settings with this item's exact country and language codes win; otherwise the entry
            // whose Id equals defaultDomainEmailSettingsId is used, and a null default id matches
            // nothing, so the method returns null.
            DomainEmailSettings settings = domainEmailSettings.Find(s => s.CountryCode == CountryCode && s.LanguageCode == LanguageCode) ??
                                           domainEmailSettings.Find(s => defaultDomainEmailSettingsId.HasValue && s.Id == defaultDomainEmailSettingsId);
            if (settings == null)
                return null;

            EmailSettings emailSettings = kind == MessageType.Newsletter ? settings.NewsletterEmailSettings : settings.MailEmailSettings;
            // The template setting passes through configurationSettings.GetFullPath before
            // GetEmailMessage receives it.
            return GetEmailMessage(configurationSettings.GetFullPath(emailSettings.Template), emailSettings.SubjectPrefix, kind);
        }

        /// <summary>
        /// Returns an HTML mail with only subject and body set; recipients and sender are left for
        /// the caller.
        /// </summary>
        public static MailMessage CreateEmailMessage(string body, string subject)
        {
            MailMessage mailMessage;
            if (!string.IsNullOrEmpty(body))
            {
                mailMessage = new MailMessage { Subject = subject, IsBodyHtml = true, Body = body };
            }
            else
            {
                throw new ArgumentException("Body is empty");
            }
            return mailMessage;
        }

        /// <summary>
        /// Thin wrapper over CreateEmailBody for subclasses that build the body from a template.
        /// </summary>
        protected string CreateBodyFromTemplate(string template, List<MessageBodyItem> bodyItems)
        {
            return CreateEmailBody(template, bodyItems);
        }

        public abstract void Deserialize(XmlReader reader);

        /// <summary>
        /// Reads the template file and builds the HTML body. With both markers present, the text
        /// before ##begin_block## is emitted once, the text between the markers is copied and
        /// filled for each item, and the text after ##end_block## is appended last. Without them
        /// the whole template is repeated for each item. A missing file throws
        /// FileNotFoundException and an empty one ArgumentException. With markers and an empty
        /// itemList the result is just the header and footer.
        /// </summary>
        protected string CreateEmailBody(string emailTemplate, List<MessageBodyItem> itemList)
        {
            string emailContent = null;
            if (File.Exists(emailTemplate))
            {
                string template;
                using (StreamReader streamReader = new StreamReader(emailTemplate))
                {
                    template = streamReader.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(template))
                {
                    int startBlock = template.IndexOf(BeginBlock);
                    int endBlock = template.IndexOf(EndBlock);
                    string block;
                    if ((startBlock >= 0) && (endBlock > 0))
                    {
                        emailContent += template.Substring(0, startBlock);
                        block = template.Substring(startBlock + BeginBlock.Length, endBlock - (startBlock + BeginBlock.Length));
                    }
                    else
                    {
                        block = template;
                    }
                    foreach (MessageBodyItem item in itemList)
                    {
                        // Every ## position in this item's copy of the block is recorded; the
                        // search resumes two characters after each hit, so #### yields positions 0
                        // and 2 and overlapping markers are not counted twice.
                        List<int> positionList = new List<int>();

                        string content = block;

                        // Starting at -2 makes the first search begin at index 0.
                        int index = -2;

                        while (true)
                        {
                            index = content.IndexOf("##", index + 2);

                            if (index < 0)
                            {
                                break;
                            }
                            positionList.Add(index);
                        }

                        // Each pair of neighbouring positions is read as a keyword, walking from
                        // the end so that replacing a later keyword does not move the offsets of
                        // earlier ones. Text between two keywords is also read as a pair but
                        // matches no prefix and is left alone. Example: in
                        // ##begin_title##<h1>##title##</h1>##end_title## the positions are 0, 13,
                        // 19, 26, 33, 44, and the pair (19, 26) gives title.
                        for (int i = positionList.Count - 1; i > 0; i--)
                        {
                            int index1 = positionList[i - 1];
                            int index2 = positionList[i];
                            string keyword = content.Substring(index1 + 2, index2 - (index1 + 2));

                            int endKeywordIndex1 = 0;
                            int endKeywordIndex2 = 0;
                            string endKeyword = null;
                            int beginKeywordIndex1 = 0;
                            int beginKeywordIndex2 = 0;
                            string beginKeyword = null;

                            // The keyword two markers further on, in the example the pair (33, 44)
                            // giving end_title, is the candidate closing marker of an optional
                            // section.
                            if (i + 2 < positionList.Count)
                            {
                                endKeywordIndex1 = positionList[i + 1];
                                endKeywordIndex2 = positionList[i + 2];
                                endKeyword = content.Substring(endKeywordIndex1 + 2, endKeywordIndex2 - endKeywordIndex1 - 2);
                            }
                            // Likewise the pair ending one marker before the keyword, in the
                            // example (0, 13) giving begin_title, is the candidate opening marker.
                            if (i - 3 >= 0)
                            {
                                beginKeywordIndex1 = positionList[i - 3];
                                beginKeywordIndex2 = positionList[i - 2];
                                beginKeyword = content.Substring(beginKeywordIndex1 + 2, beginKeywordIndex2 - beginKeywordIndex1 - 2);
                            }
                            // Each prefix is tried in turn; ReplaceKeywords leaves content
                            // unchanged when the keyword does not start with that prefix.
                            content = ReplaceKeywords(Title, content, item, keyword, index1, index2, beginKeyword, beginKeywordIndex1, beginKeywordIndex2, endKeyword, endKeywordIndex1, endKeywordIndex2);
                            content = ReplaceKeywords(Description, content, item, keyword, index1, index2, beginKeyword, beginKeywordIndex1, beginKeywordIndex2, endKeyword, endKeywordIndex1, endKeywordIndex2);
                            content = ReplaceKeywords(Link, content, item, keyword, index1, index2, beginKeyword, beginKeywordIndex1, beginKeywordIndex2, endKeyword, endKeywordIndex1, endKeywordIndex2);
                            content = ReplaceKeywords(Date, content, item, keyword, index1, index2, beginKeyword, beginKeywordIndex1, beginKeywordIndex2, endKeyword, endKeywordIndex1, endKeywordIndex2);
                            content = ReplaceKeywords(Image, content, item, keyword, index1, index2, beginKeyword, beginKeywordIndex1, beginKeywordIndex2, endKeyword, endKeywordIndex1, endKeywordIndex2);
                        }
                        emailContent += content;
                    }
                    if (endBlock > 0)
                    {
                        emailContent += template.Substring(endBlock + EndBlock.Length);
                    }
                }
                else
                {
                    throw new ArgumentException("Template Is Empty", template);
                }
            }
            else
            {
                throw new FileNotFoundException("No Template Found", emailTemplate);
            }
            return emailContent;
        }

        /// <summary>
        /// Base versions: the body ignores the template and the subject is the bare prefix, with
        /// kind unused.
        /// </summary>
        protected virtual string GetBody(string template)
        {
            return OutputEmail;
        }

        protected virtual string GetSubject(string prefix, MessageType kind)
        {
            return prefix;
        }

        /// <summary>
        /// Replaces CRLF first so a Windows line break becomes one &lt;br&gt; rather than two, then
        /// lone LF and CR.
        /// </summary>
        protected static string ConvertTextToHtml(string text)
        {
            string textHtml = text;
            textHtml = Regex.Replace(textHtml, "\r\n", "<br>");
            textHtml = Regex.Replace(textHtml, "\n", "<br>");
            textHtml = Regex.Replace(textHtml, "\r", "<br>");
            return textHtml;
        }

        /// <summary>
        /// Fills one keyword if it starts with searchKeyword. A non-empty value replaces the whole
        /// ##keyword## marker, and surrounding begin_/end_ markers for the same prefix are removed
        /// while their content stays. An empty or missing value leaves the marker in place unless
        /// both section markers are present; then everything from the opening marker through the
        /// closing one is removed. In the example above a title News gives
        /// &lt;h1&gt;News&lt;/h1&gt;, while an empty title removes all 46 characters.
        /// </summary>
        protected static string ReplaceKeywords(string searchKeyword, string content, MessageBodyItem messageBodyItem, string keyword, int index1, int index2, string beginKeyword, int beginKeywordIndex1, int beginKeywordIndex2, string endKeyword, int endKeywordIndex1, int endKeywordIndex2)
        {
            if (keyword.StartsWith(searchKeyword))
            {
                string replaceWord = null;
                if (searchKeyword == Title)
                {
                    replaceWord = messageBodyItem.Title;
                }
                else if (searchKeyword == Link)
                {
                    replaceWord = messageBodyItem.Link;
                }
                else if (searchKeyword == Description)
                {
                    if (messageBodyItem.Description != null)
                    {
                        string descriptionHtml = ConvertTextToHtml(messageBodyItem.Description);

                        replaceWord = descriptionHtml;

                        // An optional :N suffix limits the length of the converted HTML: the text
                        // is cut to N characters and then back to its last space. Example: The
                        // quick brown fox with ##description:12## becomes The quick br and then
                        // The quick. A missing, non-numeric or non-positive N, or an N not shorter
                        // than the text, leaves it whole.
                        int maxLengthPosition = keyword.IndexOf(':') + 1;

                        int maxLength;

                        if ((maxLengthPosition > 0) && (int.TryParse(keyword.Substring(maxLengthPosition), out maxLength)) && (maxLength > 0) && (maxLength < replaceWord.Length))
                        {
                            replaceWord = descriptionHtml.Remove(maxLength);
                            int space = replaceWord.LastIndexOf(' ');
                            if (space > 0)
                            {
                                replaceWord = replaceWord.Remove(space);
                            }
                        }
                    }
                }
                else if (searchKeyword == Date)
                {
                    // DateTime.MinValue counts as no date, so the value stays empty.
                    if (messageBodyItem.Date != DateTime.MinValue)
                    {
                        // Text after the colon is used as a composite format string and needs a
                        // placeholder such as {0:yyyy-MM-dd}; without a colon the date uses its
                        // default ToString.
                        int formatPosition = keyword.IndexOf(':') + 1;
                        string format = null;
                        if (formatPosition > 0)
                        {
                            format = keyword.Substring(formatPosition, keyword.Length - formatPosition);
                        }
                        replaceWord = string.IsNullOrEmpty(format) ? messageBodyItem.Date.ToString() : string.Format(format, messageBodyItem.Date);
                    }
                }
                else if (searchKeyword == Image)
                {
                    // The digits after image select the AlertImage with that Id, so ##image2##
                    // takes the source of image 2; when several images share the Id the last one
                    // wins, and zero, negative or non-numeric numbers give no value.
                    string indexText = keyword.Substring(Image.Length);
                    int imageNumber;
                    if (int.TryParse(indexText, out imageNumber) && (imageNumber > 0))
                    {
                        foreach (AlertImage image in messageBodyItem.ImageList)
                        {
                            if (image.Id == imageNumber)
                            {
                                replaceWord = image.Source;
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(replaceWord))
                {
                    // Removals run from the highest offset down: the closing marker, then the
                    // keyword, then the opening marker, so each uses offsets that earlier removals
                    // have not shifted. The length index2 - index1 + 2 covers the text and both ##
                    // pairs.
                    if ((endKeyword != null) && endKeyword.StartsWith("end_" + searchKeyword))
                    {
                        content = content.Remove(endKeywordIndex1, endKeywordIndex2 - endKeywordIndex1 + 2);
                    }
                    content = content.Remove(index1, index2 - index1 + 2);
                    content = content.Insert(index1, replaceWord);
                    if ((beginKeyword != null) && beginKeyword.StartsWith("begin_" + searchKeyword))
                    {
                        content = content.Remove(beginKeywordIndex1, beginKeywordIndex2 - beginKeywordIndex1 + 2);
                    }
                }
                else if ((beginKeyword != null) && (endKeyword != null) && beginKeyword.StartsWith("begin_" + searchKeyword) && endKeyword.StartsWith("end_" + searchKeyword))
                {
                    content = content.Remove(beginKeywordIndex1, endKeywordIndex2 - beginKeywordIndex1 + 2);
                }
            }

            return content;
        }

        /// <summary>
        /// Trims the text and wraps it in the payload format for the platform: JSON with an aps
        /// alert for Iphone, a JSON data body for Android, and an XML toast for the Windows kinds.
        /// Each payload has a character cap of 256, 4096 or 3072. When the cap is exceeded, the
        /// message is shortened by the surplus and the payload is built once more. Any exception is
        /// logged and null returned; a kind not listed also returns null.
        /// </summary>
        protected static string CreateSmartphoneMessage(string content, SmartphoneKind kind, SmartphoneConfigSettings smartphoneConfigSettings)
        {
            try
            {
                string smartphoneMessage = content;
                smartphoneMessage = smartphoneMessage.Trim();
                string streamString = null;

                switch (kind)
                {
                    case SmartphoneKind.Iphone:
                        streamString = CreateIphonePayload(smartphoneMessage, smartphoneConfigSettings);
                        if (streamString.Length > 256)
                        {
                            // Example: a 300-character payload is 44 over, so 44 characters are
                            // cut from the end of the message; when the surplus is larger than the
                            // message, Remove throws and the catch returns null.
                            smartphoneMessage = smartphoneMessage.Remove(smartphoneMessage.Length - (streamString.Length - 256));
                            streamString = CreateIphonePayload(smartphoneMessage, smartphoneConfigSettings);
                        }
                        break;
                    case SmartphoneKind.Android:
                        streamString = "{\"data\":{\"body\":\"" + EscapeJsonString(smartphoneMessage) + "\"}}";
                        if (streamString.Length > 4096)
                        {
                            smartphoneMessage = smartphoneMessage.Remove(smartphoneMessage.Length - (streamString.Length - 4096));
                            streamString = "{\"data\":{\"body\":\"" + EscapeJsonString(smartphoneMessage) + "\"}}";
                        }
                        break;
                    case SmartphoneKind.WindowsApp:
                    case SmartphoneKind.WindowsPhone:
                        // Ampersands are escaped first so that the ampersands of the later
                        // entities are not escaped again.
                        smartphoneMessage = smartphoneMessage.Replace("&", "&amp;");
                        smartphoneMessage = smartphoneMessage.Replace("<", "&lt;");
                        smartphoneMessage = smartphoneMessage.Replace(">", "&gt;");
                        smartphoneMessage = smartphoneMessage.Replace("'", "&apos;");
                        smartphoneMessage = smartphoneMessage.Replace("\"", "&quot;");

                        streamString = string.Format(CultureInfo.InvariantCulture, "<?xml version=\"1.0\" encoding=\"utf-8\"?><wp:Notification xmlns:wp=\"WPNotification\"><wp:Toast><wp:Text1>{0}</wp:Text1></wp:Toast></wp:Notification>", smartphoneMessage);
                        if (streamString.Length > 3072)
                        {
                            smartphoneMessage = smartphoneMessage.Remove(smartphoneMessage.Length - (streamString.Length - 3072));
                            // This cut runs on already escaped text, so a trailing & with no later
                            // ; marks a partial entity, which is dropped together with everything
                            // after it.
                            if (smartphoneMessage.LastIndexOf('&') > smartphoneMessage.LastIndexOf(';'))
                                smartphoneMessage = smartphoneMessage.Remove(smartphoneMessage.LastIndexOf('&')); // no entity cut in half
                            streamString = string.Format(CultureInfo.InvariantCulture, "<?xml version=\"1.0\" encoding=\"utf-8\"?><wp:Notification xmlns:wp=\"WPNotification\"><wp:Toast><wp:Text1>{0}</wp:Text1></wp:Toast></wp:Notification>", smartphoneMessage);
                        }
                        break;
                }
                return streamString;
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds the aps JSON around the escaped alert text, adding badge 1 and the default sound
        /// only when the settings enable them.
        /// </summary>
        private static string CreateIphonePayload(string smartphoneMessage, SmartphoneConfigSettings smartphoneConfigSettings)
        {
            string stream = "{\"aps\":{\"alert\":\"" + EscapeJsonString(smartphoneMessage) + "\"";
            if (smartphoneConfigSettings.DefaultBadgeEnabled) stream += ",\"badge\":1";
            if (smartphoneConfigSettings.DefaultSoundEnabled) stream += ",\"sound\":\"default\"";
            stream += "}}";
            return stream;
        }

        private static string EscapeJsonString(string value)
        {
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Called inside the open LanguageItem element, after the codes.
        /// </summary>
        protected abstract void SerializeProperties(XmlWriter writer);
    }
}
