/*
 * EmailConfigSettings holds the limits for sending email, the default template paths and a list of
 * templates, each starting from a built-in default. The numeric setters fall back to a default
 * when given a value below their floor. GetTemplate looks a template up by id, and Clone builds a
 * new instance through the same setters.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cylerio.ASE.CommonLibrary;

namespace Cylerio.ASE.DataModel.Configuration
{
    /// <summary>
    /// Email Config Settings - xml element
    /// </summary>
    [ComVisible(false)]
    public class EmailConfigSettings
    {
        #region fields
        /// <summary>
        /// Setters map out-of-range values to these defaults: sleep times below 100 become 1000 and
        /// 60000, counts below 1 go back to their default, so MaxNumOfTries = 0 becomes 10 and
        /// MaxNumOfRecipients = -5 becomes 1. Code in this assembly can write the internal fields
        /// directly, which skips that check.
        /// </summary>
        internal int _initialSleepTime = 1000;
        internal int _maxSleepTime = 60000;
        internal int _maxNumOfTries = 10;
        internal int _maxNumOfSmtpExceptions = 3;
        internal int _maxNumOfRecipients = 1;
        internal int _maxNumOfRecipientsInQueue = 100;
        /// <summary>
        /// Template paths start from the Constants defaults; their setters accept any value,
        /// including null.
        /// </summary>
        string _defaultAlertTemplatePath = Constants.DefaultAlertTemplatePath;
        string _defaultEmailTemplatePath = Constants.DefaultEmailTemplatePath;
        string _defaultNewsletterTemplatePath = Constants.DefaultNewsletterTemplatePath;
        /// <summary>
        /// The list can be edited in place or replaced through EmailTemplateList.
        /// </summary>
        List<Template> _emailTemplateList = new List<Template>();
        #endregion

        #region properties
        /// <summary>
        /// initial sleep time
        /// </summary>
        public int InitialSleepTime { get { return _initialSleepTime; } set { if (_initialSleepTime != value) { _initialSleepTime = value; if (_initialSleepTime < 100) _initialSleepTime = 1000;} } }

        /// <summary>
        /// max sleep time
        /// </summary>
        public int MaxSleepTime { get { return _maxSleepTime; } set { if (_maxSleepTime != value) { _maxSleepTime = value; if (_maxSleepTime < 100) _maxSleepTime = 60000;} } }

        /// <summary>
        /// max num of tries for one email
        /// </summary>
        public int MaxNumOfTries { get { return _maxNumOfTries; } set { if (_maxNumOfTries != value) { _maxNumOfTries = value; if (_maxNumOfTries < 1) _maxNumOfTries = 10;} } }

        /// <summary>
        /// max number of SMTP exceptions for one email
        /// </summary>
        public int MaxNumOfSmtpExceptions { get { return _maxNumOfSmtpExceptions; } set { if (_maxNumOfSmtpExceptions != value) { _maxNumOfSmtpExceptions = value; if (_maxNumOfSmtpExceptions < 1) _maxNumOfSmtpExceptions = 3;} } }

        /// <summary>
        /// max number of recipients
        /// </summary>
        public int MaxNumOfRecipients { get { return _maxNumOfRecipients; } set { if (_maxNumOfRecipients != value) { _maxNumOfRecipients = value; if (_maxNumOfRecipients < 1) _maxNumOfRecipients = 1;} } }

        /// <summary>
        /// max number of recipients in queue
        /// </summary>
        public int MaxNumOfRecipientsInQueue { get { return _maxNumOfRecipientsInQueue; } set { if (_maxNumOfRecipientsInQueue != value) { _maxNumOfRecipientsInQueue = value; if (_maxNumOfRecipientsInQueue < 1) _maxNumOfRecipientsInQueue = 100;} } }

        /// <summary>
        /// default alert template path
        /// </summary>
        public string DefaultAlertTemplatePath { get { return _defaultAlertTemplatePath; } set { _defaultAlertTemplatePath = value; } }

        /// <summary>
        /// default email template path
        /// </summary>
        public string DefaultEmailTemplatePath { get { return _defaultEmailTemplatePath; } set { _defaultEmailTemplatePath = value; } }

        /// <summary>
        /// default newsletter template path
        /// </summary>
        public string DefaultNewsletterTemplatePath { get { return _defaultNewsletterTemplatePath; } set { _defaultNewsletterTemplatePath = value; } }

        /// <summary>
        /// email template list
        /// </summary>
        public List<Template> EmailTemplateList { get { return _emailTemplateList; } set { _emailTemplateList = value; } }
        #endregion

        #region GetTemplate
        /// <summary>
        /// get template
        /// </summary>
        /// <param name="templateId">id of the template</param>
        /// <returns>Template</returns>
        public Template GetTemplate(int templateId)
        {
            // Linear search: with duplicate ids the first template wins, and null is returned when
            // none matches.
            foreach (var template in EmailTemplateList)
            {
                if (template.Id == templateId)
                {
                    return template;
                }
            }
            return null;
        }
        #endregion

        #region Clone
        /// <summary>
        /// Clone object
        /// </summary>
        /// <returns>EmailConfigSettings</returns>
        public EmailConfigSettings Clone()
        {
            // Values pass through the setters again; a field set directly below its floor comes
            // out as the default, e.g. _maxNumOfTries = 0 gives a clone with 10. The template list
            // is new, but it holds the same Template objects, so editing a template shows in both
            // instances.
            return new EmailConfigSettings
                {
                    InitialSleepTime = InitialSleepTime,
                    MaxSleepTime = MaxSleepTime,
                    MaxNumOfTries = MaxNumOfTries,
                    MaxNumOfSmtpExceptions = MaxNumOfSmtpExceptions,
                    MaxNumOfRecipients = MaxNumOfRecipients,
                    MaxNumOfRecipientsInQueue = MaxNumOfRecipientsInQueue,
                    DefaultAlertTemplatePath = DefaultAlertTemplatePath,
                    DefaultEmailTemplatePath = DefaultEmailTemplatePath,
                    DefaultNewsletterTemplatePath = DefaultNewsletterTemplatePath,
                    EmailTemplateList = new List<Template>(EmailTemplateList)
                };
        }
        #endregion
    }
}
