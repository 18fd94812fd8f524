/*
 * Sends an SMS batch to an HTTP gateway as one form-encoded POST and turns the numeric reply into
 * an error text. ReadParameters loads optional settings from the XML in the inherited parameters
 * string into private fields. CreateParametersString combines them with the credentials,
 * recipients and trimmed message into the request body. DoSmsJob sends that body and maps the
 * reply through GetErrorCode. A null return means success or a simulated send; any other string is
 * a translated error.
 */
namespace Cylerio.ASE.DataModel.Sms.Gateways
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml;
    using Cylerio.ASE.CommonLibrary;
    using Cylerio.CommonLibrary.Logging;
    #endregion

    [ComVisible(false)]
    public class MessageBirdGateway : Gateway
    {
        /// <summary>
        /// Optional request settings filled by ReadParameters; each one left null or empty is
        /// omitted from the request.
        /// </summary>
        private string _reference;
        private string _timestamp;
        private string _responsetype;
        private string _replacechars;
        private string _inbox;
        private string _type;
        private string _udh;
        private string _test;
        private string _dlrUrl;

        /// <summary>
        /// An empty root element, meaning no optional settings, so only the required fields are
        /// sent.
        /// </summary>
        public static string DefaultParameters
        {
            get
            {
                return "<XML></XML>";
            }
        }

        public MessageBirdGateway(int maxCharsOfSmsMessage) : base(maxCharsOfSmsMessage)
        {
            gateway = "https://api.messagebird.com/api/sms";
        }

        /// <summary>
        /// Each recognised child element of the root sets one field, and a repeated element keeps
        /// its last value. Unknown elements are ignored. Malformed XML, or a child that is not an
        /// element failing the cast in the loop, is logged and keeps the fields read so far.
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
                            if (xel.Name == "reference")
                            {
                                _reference = xel.InnerText;
                            }
                            if (xel.Name == "timestamp")
                            {
                                _timestamp = xel.InnerText;
                            }
                            if (xel.Name == "responsetype")
                            {
                                _responsetype = xel.InnerText;
                            }
                            if (xel.Name == "replacechars")
                            {
                                _replacechars = xel.InnerText;
                            }
                            if (xel.Name == "inbox")
                            {
                                _inbox = xel.InnerText;
                            }
                            if (xel.Name == "type")
                            {
                                _type = xel.InnerText;
                            }
                            if (xel.Name == "udh")
                            {
                                _udh = xel.InnerText;
                            }
                            if (xel.Name == "test")
                            {
                                _test = xel.InnerText;
                            }
                            // The setting named dlr_url here is sent as dlrurl by
                            // CreateParametersString.
                            if (xel.Name == "dlr_url")
                            {
                                _dlrUrl = xel.InnerText;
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

        public override string DoSmsJob(SmsJob job, IList<ISms> smsJobList, string userName, string password, string from)
        {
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

            // When SimulateSmsSending is on, no request is made and the method returns null, the
            // same value as a real success.
            if (!Constants.SimulateSmsSending)
            {
                // ContentLength must be the UTF-8 byte count, not the character count, because
                // non-ASCII characters encode to more than one byte.
                byte[] bodyBytes = Encoding.UTF8.GetBytes(parameterString);
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(gateway);
                httpWebRequest.ContentLength = bodyBytes.Length;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.Credentials = CreateCredentials(_networkSettings.AuthenticationSettings);
                httpWebRequest.Proxy = CreateProxy(_networkSettings.ProxySettings);

                // The body is written and the stream closed before GetResponse sends the request.
                // An HTTP error status comes back as a WebException from GetResponse rather than
                // as a return value.
                using (Stream requestWriter = httpWebRequest.GetRequestStream())
                {
                    requestWriter.Write(bodyBytes, 0, bodyBytes.Length);
                }

                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        // The reply is treated as a bare number. A reply that does not parse
                        // leaves code at 0, which GetErrorCode maps to Unknown. For example, "1"
                        // gives Success and a null result, while "72" gives Message_Too_Long and
                        // returns its translated text.
                        result = Convert.ToString(streamReader.ReadToEnd());
                        int code;
                        int.TryParse(result, out code);
                        SmsErrorCode resultCode = GetErrorCode(code);
                        result = resultCode == SmsErrorCode.Success ? null : TranslateErrorCode(resultCode);
                        // Only Wrong_Recipients is thrown, as an SmsException carrying the
                        // translated text and the code. Every other failure is returned as a
                        // string. When this exception is thrown, the log line below is skipped.
                        if (resultCode == SmsErrorCode.Wrong_Recipients)
                        {
                            throw new SmsException(result, resultCode);
                        }
                        if (Constants.LogSms)
                        {
                            Logger.LogInformation("Result From Gateway: " + result);
                        }
                    }
                }
            }
            else
            {
                Logger.LogInformation("Simulating sending sms.");
            }
            return result;
        }

        /// <summary>
        /// Builds a form-encoded body: credentials and sender first, then recipients, the message
        /// and any optional settings. For example, numbers "123" and "456" with message "Hi" give
        /// "...&amp;destination=123,456&amp;body=Hi". An empty number list leaves destination
        /// empty.
        /// </summary>
        protected override string CreateParametersString(string message, IList<ISms> numbers, string userName, string password, string from)
        {
            string parameters = "username=" + EncodeValue(userName) + "&password=" + EncodeValue(password) + "&sender=" + EncodeValue(from) + "&destination=";
            for (int i = 0; i < numbers.Count; i++)
            {
                ISms sms = numbers[i];
                parameters += EncodeValue(sms.PhoneNumber);
                // The comma is added unescaped and only between numbers, never after the last one,
                // so the gateway receives a comma-separated list.
                if (i < numbers.Count - 1)
                {
                    parameters += ",";
                }
            }

            // TrimMessage from the base class runs on the unescaped text, and its result is then
            // escaped.
            parameters += "&body=" + EncodeValue(TrimMessage(message));

            if (!String.IsNullOrEmpty(_reference))
            {
                parameters += "&reference=" + EncodeValue(_reference);
            }
            if (!String.IsNullOrEmpty(_timestamp))
            {
                parameters += "&timestamp=" + EncodeValue(_timestamp);
            }
            if (!String.IsNullOrEmpty(_responsetype))
            {
                parameters += "&responsetype=" + EncodeValue(_responsetype);
            }
            if (!String.IsNullOrEmpty(_replacechars))
            {
                parameters += "&replacechars=" + EncodeValue(_replacechars);
            }
            if (!String.IsNullOrEmpty(_inbox))
            {
                parameters += "&inbox=" + EncodeValue(_inbox);
            }
            if (!String.IsNullOrEmpty(_type))
            {
                parameters += "&type=" + EncodeValue(_type);
            }
            if (!String.IsNullOrEmpty(_udh))
            {
                parameters += "&udh=" + EncodeValue(_udh);
            }
            if (!String.IsNullOrEmpty(_test))
            {
                parameters += "&test=" + EncodeValue(_test);
            }
            if (!String.IsNullOrEmpty(_dlrUrl))
            {
                parameters += "&dlrurl=" + EncodeValue(_dlrUrl);
            }
            return parameters;
        }

        /// <summary>
        /// Null or empty gives an empty string instead of calling Uri.EscapeDataString on it. Other
        /// values are percent-encoded, so "+31 6" becomes "%2B31%206".
        /// </summary>
        private static string EncodeValue(string value)
        {
            return String.IsNullOrEmpty(value) ? String.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Translates the gateway's numeric reply into the shared SmsErrorCode set. Any number not
        /// listed, including the 0 left by a failed parse, becomes Unknown.
        /// </summary>
        private static SmsErrorCode GetErrorCode(int code)
        {
            switch (code)
            {
                case 1:
                    return SmsErrorCode.Success;
                case 69:
                    return SmsErrorCode.Invalid_Timestamp;
                case 70:
                    return SmsErrorCode.Invalid_Timestamp_Notation;
                case 71:
                    return SmsErrorCode.Timestamp_Expired;
                case 72:
                    return SmsErrorCode.Message_Too_Long;
                case 89:
                    return SmsErrorCode.Wrong_Originator;
                case 93:
                    return SmsErrorCode.Wrong_Recipients;
                case 95:
                    return SmsErrorCode.No_Message;
                case 96:
                    return SmsErrorCode.Insufficient_Credits;
                case 97:
                    return SmsErrorCode.Wrong_Username_Password;
                case 98:
                    return SmsErrorCode.IpAddress_Not_Allowed;
                case 99:
                    return SmsErrorCode.Unreachable_Gateway;
                default:
                    return SmsErrorCode.Unknown;
            }
        }
    }
}
