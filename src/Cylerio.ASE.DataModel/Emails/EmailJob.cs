/*
 * Email job that carries the one MailMessage to be sent to every address in the job's list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Errors;

namespace Cylerio.ASE.DataModel.Emails
{
    [ComVisible(false)]
    public class EmailJob : Job<IEmail>
    {
        private readonly MailMessage mailMessage;

        public MailMessage MailMessage
        {
            get { return mailMessage; }
        }
        
        public EmailJob(MailMessage message, int id, IEnumerable<IEmail> emailList, int maxNumOfTries) 
            : base(id, emailList, maxNumOfTries)
        {
            mailMessage = message;
        }

        /// <summary>
        /// After counting the batch, removes each delivered address from every EmailError, so those
        /// errors list only addresses that have not yet succeeded. An error whose address list
        /// becomes empty stays in the error list.
        /// </summary>
        public override void AddSuccessfulItems(IList<IEmail> items)
        {
            base.AddSuccessfulItems(items);
            foreach (EmailError error in errorList.OfType<EmailError>())
            {
                
                foreach (IEmail email in items)
                {
                    if (error.AddressList.Contains(email.EmailAddress))
                    {
                        error.AddressList.Remove(email.EmailAddress);
                    }
                }
            }
        }
     
    }
}
