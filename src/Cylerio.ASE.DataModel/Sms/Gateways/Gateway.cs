/*
 * Base for SMS gateway clients. Subclasses send an SmsJob batch through DoSmsJob, build request
 * parameters in CreateParametersString, and parse their configuration string in ReadParameters.
 * The shared helpers build an optional web proxy with credentials from ProxySettings, turn
 * SmsErrorCode values into readable text, and cut messages to the length given at construction.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Configuration;

namespace Cylerio.ASE.DataModel.Sms.Gateways
{
    [ComVisible(false)]
    public abstract class Gateway
    {
        protected string gateway;
        protected string parameters;
        /// <summary>
        /// Character limit applied by TrimMessage; set once by the constructor.
        /// </summary>
        protected int maxCharsOfSmsMessage;
        protected NetworkSettings _networkSettings;                
        
        public abstract string DoSmsJob(SmsJob job, IList<ISms> smsJobList, string userName, string password, string from); 

        protected abstract string CreateParametersString(string message, IList<ISms> numbers, string userName, string password, string from);

        protected abstract void ReadParameters();

        /// <summary>
        /// ReadParameters runs only when the stored string actually changes, so assigning the same
        /// value again does not parse it again.
        /// </summary>
        public string Parameters
        {
            get { return parameters; }
            set
            {
                if (parameters != value)
                {
                    parameters = value;
                    ReadParameters();
                }
            }
        }

        public NetworkSettings NetworkSettings
        {
            set { _networkSettings = value; }
            get { return _networkSettings; }
        }

        protected Gateway(int maxCharsOfSmsMessage)
        {            
            this.maxCharsOfSmsMessage = maxCharsOfSmsMessage;
        }

        /// <summary>
        /// Returns null when the settings are missing or disabled. An empty or null FullAddress
        /// selects WebRequest.DefaultWebProxy; otherwise a WebProxy is built for that address.
        /// Credentials are attached only when proxy authentication is enabled.
        /// </summary>
        protected IWebProxy CreateProxy(ProxySettings proxySettings)
        {
            IWebProxy proxy = null;
            if ((proxySettings != null) && (proxySettings.ProxyEnabled))
            {
                if (String.IsNullOrEmpty(proxySettings.FullAddress))
                {
                    // DefaultWebProxy may be null; the check below then skips credentials.
                    proxy = WebRequest.DefaultWebProxy;                   
                }
                else               
                {
                    proxy = new WebProxy(proxySettings.FullAddress);
                }
                if ((proxy != null) && (proxySettings.AuthenticationSettings.Enabled))
                {
                    proxy.Credentials = CreateCredentials(proxySettings.AuthenticationSettings);
                }
            } 
            return proxy;
        }

        /// <summary>
        /// Explicit credentials are used only when both user name and password are non-null, and
        /// empty strings still count. Otherwise, when authentication is enabled, the process's
        /// default credentials are used; the result is null when authentication is disabled or
        /// missing.
        /// </summary>
        protected static ICredentials CreateCredentials(AuthenticationSettings authenticationSettings)
        {
            ICredentials credentials = null;
            if ((authenticationSettings != null) && (authenticationSettings.Enabled))
            {
                if ((authenticationSettings.UserName != null) && (authenticationSettings.Password != null))
                {
                    credentials = new NetworkCredential(authenticationSettings.UserName, authenticationSettings.Password);
                }
                else
                {
                    credentials = CredentialCache.DefaultCredentials;
                }
            }
            return credentials;
        }

        /// <summary>
        /// Maps each listed code to display text; a code not listed yields null, so callers must
        /// handle a null result.
        /// </summary>
        protected static string TranslateErrorCode(SmsErrorCode code)
        {

switch (code)
        {
            case SmsErrorCode.Insufficient_Credits:
                return "Insufficient Credits";
            case SmsErrorCode.No_Message:
                return "No Message";
            case SmsErrorCode.No_Originator:
                return "No Originator";
            case SmsErrorCode.No_Password:
                return "No Password";
            case SmsErrorCode.No_Recipients:
                return "No Recipients";
            case SmsErrorCode.No_Username:
                return "No Username";
            case SmsErrorCode.Success:
                return "Success";
            case SmsErrorCode.Unknown_Error:
                return "Unknown Error";
            case SmsErrorCode.Unreachable_Gateway:
                return "Unreachable gateway";
            case SmsErrorCode.Wrong_Message:
                return "Wrong Message";
            case SmsErrorCode.Wrong_Originator:
                return "Wrong Originator";
            case SmsErrorCode.Wrong_Parameter:
                return "Wrong Parameter";
            case SmsErrorCode.Wrong_Recipients:
                return "Wrong Recipients";
            case SmsErrorCode.Wrong_Username_Password:
                return "Wrong Username or Password";
            case SmsErrorCode.Invalid_Timestamp:
                return "Invalid Timestamp";
            case SmsErrorCode.Invalid_Timestamp_Notation:
                return "Invalid Timestamp Notation";
            case SmsErrorCode.Timestamp_Expired:
                return "Timestamp Expired";
            case SmsErrorCode.Message_Too_Long:
                return "Message Is Too Long";
            case SmsErrorCode.IpAddress_Not_Allowed:
                return "IpAddress Not Allowed";
           
        }

        return null;
        }

   

        /// <summary>
        /// Keeps the first maxCharsOfSmsMessage characters. Example: with a limit of 160, a
        /// 200-character text gives its first 160 characters, and a 100-character text is returned
        /// as is. A null message throws NullReferenceException.
        /// </summary>
        protected string TrimMessage(string originalMessage)
        {
            if (originalMessage.Length > maxCharsOfSmsMessage)
            {
                return originalMessage.Remove(maxCharsOfSmsMessage);
            }

            return originalMessage;
        }

        
    }
}
