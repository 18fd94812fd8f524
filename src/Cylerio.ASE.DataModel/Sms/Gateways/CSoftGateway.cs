/*
 * Two SMS gateway implementations on the Gateway base: each reads its own options from the XML
 * parameters string in ReadParameters, builds a request body in CreateParametersString, and sends
 * it by HTTP POST in DoSmsJob. CSoftGateway posts a URL-encoded form and turns the reply's leading
 * status code into either the reply text or null. CMGateway posts an XML document to a
 * configurable URL, can log the request with the password masked, and skips sending when
 * simulation is switched on. Options read by ReadParameters affect only later
 * CreateParametersString calls.
 */
namespace Cylerio.ASE.DataModel.Sms.Gateways
{
    using Cylerio.ASE.CommonLibrary;
    using Cylerio.CommonLibrary.Logging;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Xml;

    [ComVisible(false)]
    public class CSoftGateway : Gateway
    {
        /// <summary>
        /// The numeric values are what the deliveryServiceOption parameter stores; the Description
        /// text is what the form posts, via GetDescription.
        /// </summary>
        public enum DeliveryServiceOption
        {
            [Description("Economy")]
            Economy = 0,
            [Description("Premier")]
            Premier = 1,
            [Description("LeastCost")]
            LeastCost = 2
        }

        /// <summary>
        /// Set from the parameters XML; stays Economy (0) until ReadParameters finds an entry.
        /// </summary>
        private DeliveryServiceOption deliveryServiceOption;

        public static string DefaultParameters
        {
            get
            {
                // Selects Economy, the option numbered 0.
                return "<XML><deliveryServiceOption>0</deliveryServiceOption></XML>";
            }
        }

        private readonly string[] gateways = new string[2];

        public CSoftGateway(int maxCharsOfSmsMessage)
            : base(maxCharsOfSmsMessage)
        {
            gateways[0] = "www.csoft.co.uk/sendsms";
            gateways[1] = "www2.csoft.co.uk/sendsms";
        }

        public static string GetDescription(Enum value)
        {
            // Looks up the enum member's field by name and returns its Description text, or the
            // plain name when there is none; e.g. DeliveryServiceOption.Premier yields "Premier".
            FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
            var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if ((attributes != null) && (attributes.Length > 0))
                return attributes[0].Description;
            else
                return value.ToString();
        }

        public override string DoSmsJob(SmsJob job, IList<ISms> smsJobList, string userName, string password, string from)
        {
            var parameters = CreateParametersString(job.Message, smsJobList, userName, password, from);
            // Content length is the UTF-8 byte count, matching the StreamWriter, whose default
            // encoding is UTF-8 without a byte order mark; a character count would be wrong for
            // non-ASCII text.
            var length = System.Text.Encoding.UTF8.GetByteCount(parameters);

            var gateway = gateways[0];
            var request = (HttpWebRequest)WebRequest.Create("https://" + gateway);
            request.KeepAlive = false;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded; charset=\"utf-8\"";
            request.ContentLength = length;
            // Timeout is in milliseconds, so the request gives up after 10 seconds; network and
            // HTTP errors from GetRequestStream or GetResponse propagate to the caller.
            request.Timeout = 10000;

            // The writer is disposed before GetResponse so the body is flushed and the request
            // stream closed.
            using (var requestWriter = new StreamWriter(request.GetRequestStream()))
            {
                requestWriter.Write(parameters);
            }

            string result;
            using (var response = request.GetResponse())
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                result = Convert.ToString(streamReader.ReadToEnd());
            }

            // The reply is split on spaces and its first word read as a code: 1 or more returns
            // the full reply, while 0, a negative code or a non-numeric first word (TryParse
            // leaves 0) returns null. E.g. "1 ..." is returned, "Error" gives null.
            var lines = result.Split(' ');
            int errorCode;
            int.TryParse(lines[0], out errorCode);
            if (errorCode < 1)
            {
                result = null;
            }

            return result;
        }

        protected override void ReadParameters()
        {
            try
            {
                // Expects a root element whose children are option elements; only
                // deliveryServiceOption is read, its integer cast straight to the enum. Malformed
                // XML or a non-integer value is logged and the current option kept.
                if (!string.IsNullOrEmpty(parameters))
                {
                    var xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(parameters);

                    var element = xmlDocument.DocumentElement;

                    if (element != null)
                    {
                        foreach (XmlElement parameterElement in element)
                        {
                            if (parameterElement.Name == "deliveryServiceOption")
                            {
                                deliveryServiceOption = (DeliveryServiceOption)int.Parse(parameterElement.InnerText);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        protected override string CreateParametersString(string message, IList<ISms> numbers, string userName, string password, string from)
        {
            var encodedMessage = EncodeMessage(message);

            // User name and PIN are URL-encoded with WebUtility; phone numbers are appended
            // unencoded and joined by commas with no trailing one, e.g. two numbers give
            // SendTo=111,222.
            var msisdnsStr = "Username=" + WebUtility.UrlEncode(userName) +
                                "&PIN=" + WebUtility.UrlEncode(password) +
                                "&SendTo=";
            for (var n = 0; n < numbers.Count; n++)
            {
                var number = numbers[n];
                msisdnsStr += number.PhoneNumber;
                if (n < numbers.Count - 1)
                    msisdnsStr += ",";
            }

            var parameters = msisdnsStr;
            parameters += "&Message=" + encodedMessage;
            // The option goes out as its Description text, for example
            // DeliveryServiceOption=LeastCost.
            parameters += "&DeliveryServiceOption=" + GetDescription(deliveryServiceOption);

            return parameters;
        }

        /// <summary>
        /// Percent-encodes only the characters listed below, one UTF-16 unit at a time, and copies
        /// all others unchanged; e.g. "Hi &amp; bye." becomes "Hi%20%26%20bye%2E". ¡ and £ map to
        /// single-byte codes rather than UTF-8 sequences.
        /// </summary>
        private static string EncodeMessage(string msg)
        {
            var encodedMessage = "";
            for (var i = 0; i < msg.Length; i++)
            {
                var letter = msg.Substring(i, 1);
                switch (letter)
                {
                    case " ":
                        letter = "%20";
                        break;
                    case "+":
                        letter = "%2B";
                        break;
                    case "#":
                        letter = "%23";
                        break;
                    case "%":
                        letter = "%25";
                        break;
                    case "&":
                        letter = "%26";
                        break;
                    case ",":
                        letter = "%2C";
                        break;
                    case ".":
                        letter = "%2E";
                        break;
                    case "/":
                        letter = "%2F";
                        break;
                    case ":":
                        letter = "%3A";
                        break;
                    case ";":
                        letter = "%3B";
                        break;
                    case "<":
                        letter = "%3C";
                        break;
                    case "=":
                        letter = "%3D";
                        break;
                    case ">":
                        letter = "%3E";
                        break;
                    case "?":
                        letter = "%3F";
                        break;
                    case "¡":
                        letter = "%A1";
                        break;
                    case "£":
                        letter = "%A3";
                        break;
                    default:
                        break;
                }
                encodedMessage += letter;
            }
            return encodedMessage;
        }
    }

    /// <summary>
    /// Gateway that posts an XML message document to a URL set in the constructor, which a url
    /// parameter can replace.
    /// </summary>
    [ComVisible(false)]
    public class CMGateway : Gateway
    {
        /// <summary>
        /// Written into the CUSTOMER element's ID attribute; 0 until ReadParameters reads
        /// customerid.
        /// </summary>
        private int customerId;

        public static string DefaultParameters
        {
            get
            {
                return "<XML><customerid>0</customerid></XML>";
            }
        }

        public CMGateway(int maxCharsOfSmsMessage)
            : base(maxCharsOfSmsMessage)
        {
            // Default endpoint, kept unless the parameters XML supplies a url element.
            this.gateway = "https://smssgateway.clubmessage.nl/CM/Gateway.ashx";
        }

        protected override void ReadParameters()
        {
            try
            {
                // Reads customerid and url from the root's child elements; if customerid is not an
                // integer, the exception ends the loop, so a url listed after it is not applied,
                // and the error is logged.
                if (!string.IsNullOrEmpty(parameters))
                {
                    var xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(parameters);

                    var element = xmlDocument.DocumentElement;

                    if (element != null)
                    {
                        foreach (XmlElement parameterElement in element)
                        {
                            if (parameterElement.Name == "customerid")
                            {
                                customerId = int.Parse(parameterElement.InnerText);
                            }
                            if (parameterElement.Name == "url")
                            {
                                gateway = parameterElement.InnerText;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public override string DoSmsJob(SmsJob job, IList<ISms> smsJobList, string userName, string password, string from)
        {
            var parameters = CreateParametersString(job.Message, smsJobList, userName, password, from);

            // When logging is on, the body is rebuilt with the password replaced by "****" so the
            // real one is not written to the log; authentication and proxy settings are appended
            // as text.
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
                Logger.LogInformation("Gateway: " + gateway + "; Xml: " + CreateParametersString(job.Message, smsJobList, userName, "****", from) + extraString);
            }

            // With simulation on, nothing is sent and the method logs that and returns null.
            if (!Constants.SimulateSmsSending)
            {
                // ContentLength uses the UTF-8 byte count because these exact bytes are written to
                // the stream.
                var bytes = System.Text.Encoding.UTF8.GetBytes(parameters);
                // Create the web request
                var request = (HttpWebRequest)HttpWebRequest.Create(gateway);
                // Set values for the request back
                request.ContentLength = bytes.Length;
                request.Method = "POST";
                request.ContentType = "text/xml";
                request.Timeout = 10000;
                // Credentials and proxy come from the base class's network settings and are set
                // before the request stream is opened.
                request.Credentials = CreateCredentials(_networkSettings.AuthenticationSettings);
                request.Proxy = CreateProxy(_networkSettings.ProxySettings);

                // Write the request parameters into the request
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }

                // Do the request to get the response
                var response = request.GetResponse();
                string textReturned;
                string returnedXml;
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    textReturned = streamReader.ReadToEnd();
                    returnedXml = Convert.ToString(textReturned);
                    if (Constants.LogSms)
                    {
                        Logger.LogInformation("Result From Gateway: " + returnedXml);
                    }
                    streamReader.Close();
                }

                response.Close();

                // The reply text is returned as received; unlike CSoftGateway, no status code is
                // checked here.
                return returnedXml;
            }
            else
            {
                Logger.LogInformation("Simulating sending sms.");
                return null;
            }
        }

        /// <summary>
        /// Builds a MESSAGES root with PID 25 holding CUSTOMER with ID, USER with LOGIN and
        /// PASSWORD, and one MSG containing FROM, BODY and one TO per number.
        /// </summary>
        protected override string CreateParametersString(string message, IList<ISms> numbers, string userName, string password, string from)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                // A declaration node is appended first so the returned InnerXml starts with an XML
                // declaration ahead of the MESSAGES root.
                var xmldecl = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", null);
                xmlDoc.AppendChild(xmldecl);
                var messagesEl = xmlDoc.CreateElement("MESSAGES");
                messagesEl.SetAttribute("PID", "25");
                xmlDoc.AppendChild(messagesEl);

                var childElement = xmlDoc.CreateElement("CUSTOMER");
                childElement.SetAttribute("ID",
                                        customerId.ToString(
                                            CultureInfo.CurrentCulture.NumberFormat));
                messagesEl.AppendChild(childElement);

                childElement = xmlDoc.CreateElement("USER");
                childElement.SetAttribute("LOGIN", userName);
                childElement.SetAttribute("PASSWORD", password);
                messagesEl.AppendChild(childElement);

                var messageEl = xmlDoc.CreateElement("MSG");
                messagesEl.AppendChild(messageEl);

                childElement = xmlDoc.CreateElement("FROM");
                childElement.InnerText = from;
                messageEl.AppendChild(childElement);

                childElement = xmlDoc.CreateElement("BODY");
                // XmlDocument escapes characters such as & and < set through InnerText, so no
                // manual encoding is done here, unlike CSoftGateway.EncodeMessage.
                childElement.InnerText = TrimMessage(message);
                messageEl.AppendChild(childElement);

                // Each recipient gets its own TO element; an empty list yields a MSG with no TO.
                foreach (var number in numbers)
                {
                    childElement = xmlDoc.CreateElement("TO");
                    childElement.InnerText = number.PhoneNumber;
                    messageEl.AppendChild(childElement);
                }

                return xmlDoc.InnerXml;
            }
            catch (Exception e)
            {
                // Any failure is logged and the method returns null instead of a partial document.
                Logger.LogException(e);
            }
            return null;
        }
    }
}
