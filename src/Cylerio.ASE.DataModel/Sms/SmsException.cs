/*
 * Exception for SMS failures that pairs the message with an SmsErrorCode, fixed at construction,
 * so handlers can branch on the code.
 */
using System;

namespace Cylerio.ASE.DataModel.Sms
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SmsException : Exception
    {
        private readonly SmsErrorCode _smsErrorCode;

        public SmsErrorCode SmsErrorCode
        {
            get { return _smsErrorCode; }
        }

        public SmsException(string message, SmsErrorCode smsErrorCode) : base(message)
        {
            _smsErrorCode = smsErrorCode;
        }
    }
}
