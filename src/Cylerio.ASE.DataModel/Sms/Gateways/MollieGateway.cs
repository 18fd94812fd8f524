/*
 * Sends an SMS batch to an HTTP gateway as a GET request with every field in the query string, and
 * reads an XML reply. ReadParameters loads optional settings from the inherited parameters XML,
 * including a replacement gateway address. CreateParametersString builds the query from those
 * settings plus the credentials, recipients and trimmed message. DoSmsJob sends it and passes the
 * reply to InterpreteResult, whose code GetErrorCode maps into SmsErrorCode. A null return means
 * success or a simulated send; otherwise the translated error text is returned, and no failure
 * code is thrown.
 */
namespace Cylerio.ASE.DataModel.Sms.Gateways
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Cylerio.ASE.CommonLibrary;
    using Cylerio.CommonLibrary.Logging;    
    #endregion

    [ComVisible(false)]
    public class MollieGateway : Gateway
    {
        /// <summary>
        /// An empty root element, meaning no optional settings, so the constructor's address and
        /// the plain password are used.
        /// </summary>
        public static string DefaultParameters
        {
            get
            {
                return "<XML></XML>";
            }
        }

        public MollieGateway(int maxCharsOfSmsMessage) : base(maxCharsOfSmsMessage)
        {
            gateway = "https://www.mollie.nl/xml/sms/";
        }

        /// <summary>
        /// Unlike a POST body, every field here, username and password included, travels in the
        /// URL, so the URL grows with the recipient list and the message.
        /// </summary>
        public override string DoSmsJob(SmsJob job, IList<ISms> smsJobList, string userName, string password, string from)
        {
            // result ends up null both on success and when sending is simulated, so callers cannot
            // tell these apart from the return value.
            string result = null;
            string parameterString = CreateParametersString(job.Message, smsJobList, userName, password, from);
            if (Constants.LogSms)
            {
                string extraString = "";
                if (_networkSettings.AuthenticationSettings != null)
                {
                    extraString += " " + _networkSettings.AuthenticationSettings;
                }
                if (_networkSettings.ProxySettings != null)
                {
                    extraString += " " + _networkSettings.ProxySettings;
                }
                Logger.LogInformation("Gateway: " + gateway + extraString);
            }

            if (!Constants.SimulateSmsSending)
            {
                // gateway may already have been replaced by the url setting from ReadParameters.
                // The parameters are joined with a single "?", so the address must not already
                // carry a query string.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(gateway + "?" + parameterString);
                httpWebRequest.Method = "GET";
                httpWebRequest.Credentials = CreateCredentials(_networkSettings.AuthenticationSettings);
                httpWebRequest.Proxy = CreateProxy(_networkSettings.ProxySettings);

                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    result = Convert.ToString(streamReader.ReadToEnd());
                    if (Constants.LogSms)
                    {
                        Logger.LogInformation("Result From Gateway: " + result);
                    }

                    int numberOfRecipients;
                    SmsErrorCode resultCode;
                    // For example, a reply whose sms item has resultcode 10 gives Success and a
                    // null result. Resultcode 25 gives Wrong_Recipients, and its translated text
                    // is returned rather than thrown. An unparseable reply keeps Unknown.
                    InterpreteResult(result, out numberOfRecipients, out resultCode);
                    result = resultCode == SmsErrorCode.Success ? null : TranslateErrorCode(resultCode);
                    streamReader.Close();
                    response.Close();
                }
            }
            else
            {
                Logger.LogInformation("Simulating sending sms.");
            }
            return result;
        }

        //Additional gateway parameters
        private string md5_password;
        /// <summary>
        /// Optional settings filled by ReadParameters; each one left null or empty is omitted from
        /// the query.
        /// </summary>
        private string reference;
        private string dlrurl;
        private string deliverydate;
        private string charset;
        private string type;
        private string udh;
        private string returnString;
        private string cut;
        private string replace_illegal_chars;
        private string gatewayId;

        /// <summary>
        /// Each recognised child element of the root sets one field, and a repeated element keeps
        /// its last value. The XML name gateway fills gatewayId, url replaces the request address
        /// itself, and return fills returnString. Malformed XML, or a child that is not an element
        /// failing the loop's cast, is logged and keeps whatever was read so far.
        /// </summary>
        protected override void ReadParameters()
        {
            try
            {
                if (!String.IsNullOrEmpty(parameters))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(parameters);
                    XmlElement xelRoot = doc.DocumentElement;
                    if (xelRoot != null)
                    {
                        foreach (XmlElement xel in xelRoot)
                        {
                            // Overrides the address set in the constructor for every later send by
                            // this instance.
                            if (xel.Name == "url")
                            {
                                gateway = xel.InnerText;
                            }
                            if (xel.Name == "md5_password")
                            {
                                md5_password = xel.InnerText;
                            }
                            if (xel.Name == "gateway")
                            {
                                gatewayId = xel.InnerText;
                            }
                            if (xel.Name == "reference")
                            {
                                reference = xel.InnerText;
                            }
                            if (xel.Name == "dlrurl")
                            {
                                dlrurl = xel.InnerText;
                            }
                            if (xel.Name == "deliverydate")
                            {
                                deliverydate = xel.InnerText;
                            }
                            if (xel.Name == "charset")
                            {
                                charset = xel.InnerText;
                            }
                            if (xel.Name == "type")
                            {
                                type = xel.InnerText;
                            }
                            if (xel.Name == "udh")
                            {
                                udh = xel.InnerText;
                            }
                            if (xel.Name == "return")
                            {
                                returnString = xel.InnerText;
                            }
                            if (xel.Name == "cut")
                            {
                                cut = xel.InnerText;
                            }
                            if (xel.Name == "replace_illegal_chars")
                            {
                                replace_illegal_chars = xel.InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Builds the query string: username, originator, comma-separated recipients and the
        /// message first, then one password field and any optional settings. For example, numbers
        /// "123" and "456" with message "Hi" give
        /// "username=u&amp;originator=o&amp;recipients=123,456&amp;message=Hi&amp;password=p". An
        /// empty number list leaves recipients empty.
        /// </summary>
        protected override string CreateParametersString(string message, IList<ISms> numbers, string userName, string password, string from)
        {
            string parameters = "username=" + EncodeValue(userName) + "&originator=" + EncodeValue(from) + "&recipients=";
            for (int i = 0; i < numbers.Count; i++)
            {
                ISms sms = numbers[i];
                parameters += EncodeValue(sms.PhoneNumber);
                if (i < numbers.Count - 1)
                {
                    // The separator is added unescaped and only between numbers, never after the
                    // last one.
                    parameters += ",";
                }
            }

            parameters += "&message=" + EncodeValue(TrimMessage(message));

            // A configured md5_password replaces the plain password, so exactly one of the two
            // fields is sent and the password argument is then ignored.
            if (!String.IsNullOrEmpty(md5_password))
            {
                parameters += "&md5_password=" + EncodeValue(md5_password);
            }
            else
            {
                parameters += "&password=" + EncodeValue(password);
            }
            if (!String.IsNullOrEmpty(gatewayId))
            {
                parameters += "&gateway=" + EncodeValue(gatewayId);
            }
            if (!String.IsNullOrEmpty(reference))
            {
                parameters += "&reference=" + EncodeValue(reference);
            }
            if (!String.IsNullOrEmpty(dlrurl))
            {
                parameters += "&dlrurl=" + EncodeValue(dlrurl);
            }
            if (!String.IsNullOrEmpty(deliverydate))
            {
                parameters += "&deliverydate=" + EncodeValue(deliverydate);
            }
            if (!String.IsNullOrEmpty(charset))
            {
                parameters += "&charset=" + EncodeValue(charset);
            }
            if (!String.IsNullOrEmpty(type))
            {
                parameters += "&type=" + EncodeValue(type);
            }
            if (!String.IsNullOrEmpty(udh))
            {
                parameters += "&udh=" + EncodeValue(udh);
            }
            if (!String.IsNullOrEmpty(returnString))
            {
                parameters += "&return=" + EncodeValue(returnString);
            }
            if (!String.IsNullOrEmpty(cut))
            {
                parameters += "&cut=" + EncodeValue(cut);
            }
            if (!String.IsNullOrEmpty(replace_illegal_chars))
            {
                parameters += "&replace_illegal_chars=" + EncodeValue(replace_illegal_chars);
            }
            return parameters;
        }

        /// <summary>
        /// Null or empty becomes an empty string instead of calling Uri.EscapeDataString on it.
        /// Other values are percent-encoded, so "a&amp;b" becomes "a%26b" and a value's own &amp;
        /// or = cannot start a new field.
        /// </summary>
        private static string EncodeValue(string value)
        {
            return String.IsNullOrEmpty(value) ? String.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Starts from Unknown and zero recipients, then scans the root's item children whose type
        /// attribute is sms, reading their recipients and resultcode elements. When several such
        /// items exist, the last one read wins. A parse failure, of the XML or of a number, is
        /// logged and keeps the values set before it, so a bad reply yields Unknown unless an
        /// earlier resultcode was read.
        /// </summary>
        private static void InterpreteResult(string result, out int numberOfRecipients, out SmsErrorCode resultCode)
        {
            //Default values
            numberOfRecipients = 0;
            resultCode = SmsErrorCode.Unknown;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(result);
                XmlElement xmlRoot = doc.DocumentElement;
                if (xmlRoot != null)
                {
                    foreach (XmlElement xel in xmlRoot)
                    {
                        if (xel.Name == "item")
                        {
                            string type = xel.GetAttribute("type");
                            if (type == "sms")
                            {
                                foreach (XmlElement subEl in xel)
                                {
                                    if (subEl.Name == "recipients")
                                    {
                                        numberOfRecipients = int.Parse(subEl.InnerText);
                                    }
                                    if (subEl.Name == "resultcode")
                                    {
                                        int code = int.Parse(subEl.InnerText);
                                        resultCode = GetErrorCode(code);
                                    }   
                                }
                            }
                        }
                    }                   
                }  
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Maps the gateway's result codes onto the shared SmsErrorCode set. 10 is the only success
        /// value. Any unlisted number becomes Unknown, which differs from code 99 mapping to
        /// Unknown_Error.
        /// </summary>
        private static SmsErrorCode GetErrorCode(int code)
        {
            switch (code)
            {
                case 10:
                    return SmsErrorCode.Success;
                case 20:
                    return SmsErrorCode.No_Username;
                case 21:
                    return SmsErrorCode.No_Password;
                case 22:
                    return SmsErrorCode.No_Originator;
                case 23:
                    return SmsErrorCode.No_Recipients;
                case 24:
                    return SmsErrorCode.No_Message;
                case 25:
                    return SmsErrorCode.Wrong_Recipients;
                case 26:
                    return SmsErrorCode.Wrong_Originator;
                case 27:
                    return SmsErrorCode.Wrong_Message;
                case 29:
                    return SmsErrorCode.Wrong_Parameter;
                case 30:
                    return SmsErrorCode.Wrong_Username_Password;
                case 31:
                    return SmsErrorCode.Insufficient_Credits;
                case 98:
                    return SmsErrorCode.Unreachable_Gateway;
                case 99:
                    return SmsErrorCode.Unknown_Error;
                default:
                    return SmsErrorCode.Unknown;
            }
        }
    }
}
