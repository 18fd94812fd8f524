/*
 * SMS job: a Job over ISms recipients that adds the message text to be sent to all of them.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.DataObject;

namespace Cylerio.ASE.DataModel.Sms
{
    [ComVisible(false)]
    public class SmsJob : Job<ISms>
    {
        /// <summary>
        /// Readonly, so every batch taken from this job shares one text.
        /// </summary>
        private readonly string message;
    
        public string Message
        {
            get { return message; }
        }

        public SmsJob(string message, int id, IEnumerable<ISms> list, int maxNumOfTries)
            : base(id, list, maxNumOfTries)

        {
            this.message = message;
        }
    }
}
