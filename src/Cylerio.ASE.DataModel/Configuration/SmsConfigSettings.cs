/*
 * Holds SMS sending limits, an initial and a maximum sleep time in milliseconds, a retry count, a
 * message length cap and a confirmation switch, plus the list of SMS templates. Each numeric
 * setter replaces a value below 1 with its default. Clone builds a separate copy for editing.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cylerio.ASE.DataModel.Configuration
{
    public class SmsConfigSettings
    {
        /// <summary>
        /// The fields are internal, so code in the same assembly can assign them directly and skip
        /// the fallback in the setters.
        /// </summary>
        internal int initialSleepTime = 1000; //ms
        public int InitialSleepTime
        {
            get { return initialSleepTime; }
            set
            {
                if (initialSleepTime != value)
                {
                    initialSleepTime = value;
                    // Values below 1 fall back to the default, so setting 0 or -200 leaves 1000.
                    // The properties below apply the same fallback with their own defaults (60000,
                    // 10, 160).
                    if (initialSleepTime < 1)
                        initialSleepTime = 1000;
                }
            }
        }

        internal int maxSleepTime = 60000; // 60 s
        public int MaxSleepTime
        {
            get { return maxSleepTime; }
            set
            {
                if (maxSleepTime != value)
                {
                    maxSleepTime = value;
                    if (maxSleepTime < 1)
                        maxSleepTime = 60000;
                }
            }
        }

        internal int maxNumOfTries = 10;
        public int MaxNumOfTries
        {
            get { return maxNumOfTries; }
            set
            {
                if (maxNumOfTries != value)
                {
                    maxNumOfTries = value;
                    if (maxNumOfTries < 1)
                        maxNumOfTries = 10;
                }
            }
        }

        internal int maxCharsOfSmsMessage = 160;
        public int MaxCharsOfSmsMessage
        {
            get { return maxCharsOfSmsMessage; }
            set
            {
                if (maxCharsOfSmsMessage != value)
                {
                    maxCharsOfSmsMessage = value;
                    if (maxCharsOfSmsMessage < 1)
                        maxCharsOfSmsMessage = 160;
                }
            }
        }

        internal bool sendConfirmationSms;
        public bool SendConfirmationSms
        {
            get { return sendConfirmationSms; }
            set { sendConfirmationSms = value; }
        }

        List<Template> smsTemplateList = new List<Template>();
        public List<Template> SmsTemplateList
        {
            get { return smsTemplateList; }
            set { smsTemplateList = value; }
        }

        public Template GetTemplate(int templateId)
        {
            // Returns the first template with the given Id, or the default value when none
            // matches; duplicate ids resolve to the earliest entry.
            return SmsTemplateList.FirstOrDefault(template => template.Id == templateId);
        }

        public SmsConfigSettings Clone()
        {
            // The template list is copied into a new list, so adding or removing templates on the
            // clone leaves the original untouched. Both lists still share the same Template
            // objects.
            return new SmsConfigSettings
            {
                InitialSleepTime = InitialSleepTime,
                MaxSleepTime = MaxSleepTime,
                MaxNumOfTries = MaxNumOfTries,
                MaxCharsOfSmsMessage = MaxCharsOfSmsMessage,
                SendConfirmationSms = SendConfirmationSms,
                SmsTemplateList = new List<Template>(SmsTemplateList)
            };
        }
    }
}
