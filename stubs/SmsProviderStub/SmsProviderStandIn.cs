// Stand-in for the SMS providers' HTTP gateways (MessageBird, Mollie, CSoft, CM); no real provider is called.
// It listens on the address and port of its command line, accepts each gateway's request and answers in that
// provider's format, computed from the request, and prints each SMS it accepted (provider, recipient, text).
// A recipient is accepted when it is an optional '+' and 9 to 15 digits; otherwise the provider's refusal is sent.
// A gateway's https request reached through it as a proxy (CONNECT) ends here in TLS, with a self-signed
// certificate of its own (Certificate), which the caller must choose to trust.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Cylerio.ASE.Stubs
{
    /// <summary>
    /// Start binds the listener, where port 0 takes a free port whose number it returns, and a
    /// background thread hands each accepted connection to a background thread of its own, which
    /// serves one request and closes. Serve reads the request line and headers byte by byte; a
    /// CONNECT is answered with 200, and Serve then runs once more over the TLS stream. The text to
    /// judge is the query string of a GET and the Content-Length body otherwise. Answer picks the
    /// provider: XML is CM, a recipients field Mollie, a destination field MessageBird and anything
    /// else CSoft. Accept records nothing unless every number matches, and holds a lock on Accepted
    /// while adding.
    /// </summary>
    public class SmsProviderStandIn
    {
        private static readonly Regex ValidNumber = new Regex(@"^\+?\d{9,15}$");
        private TcpListener _listener;

        /// <summary>The certificate the stand-in answers a tunnelled https request with</summary>
        public static readonly X509Certificate2 Certificate = new CertificateRequest("CN=SMS provider stand-in", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

        /// <summary>Each SMS accepted: provider, recipient and text</summary>
        public List<string[]> Accepted { get; } = new List<string[]>();

        public static void Main(string[] args)
        {
            var standIn = new SmsProviderStandIn();
            int port = standIn.Start(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"), args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("SMS provider stand-in listening on " + (args.Length > 0 ? args[0] : "127.0.0.1") + ":" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public int Start(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = _listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                Serve(client.GetStream());
            }
        }

        private void Serve(Stream stream)
        {
            string requestLine = ReadLine(stream);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (requestLine.StartsWith("CONNECT"))
            {
                Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                var tls = new SslStream(stream);
                tls.AuthenticateAsServer(Certificate);
                Serve(tls);
                return;
            }
            if (headers.ContainsKey("Expect"))
            {
                Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            string length;
            var body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (int read = 0; read < body.Length;)
            {
                read += stream.Read(body, read, body.Length - read);
            }

            string target = requestLine.Split(' ')[1];
            string answer = Answer(requestLine.StartsWith("GET") ? target.Substring(target.IndexOf('?') + 1) : Encoding.UTF8.GetString(body));
            byte[] answerBytes = Encoding.UTF8.GetBytes(answer);
            Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + answerBytes.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(answerBytes, 0, answerBytes.Length);
        }

        /// <summary>Recognizes the provider by its request and answers in its format</summary>
        private string Answer(string request)
        {
            if (request.StartsWith("<"))
            {
                var doc = new XmlDocument();
                doc.LoadXml(request);
                var numbers = doc.GetElementsByTagName("TO").Cast<XmlElement>().Select(to => to.InnerText).ToList();
                return Accept("CM", numbers, doc.GetElementsByTagName("BODY")[0].InnerText) ? "" : "Error: ERROR Invalid recipient";
            }

            var form = request.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                              .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
            if (form.ContainsKey("recipients"))
            {
                var numbers = form["recipients"].Split(',').ToList();
                bool sent = Accept("Mollie", numbers, form["message"]);
                return "<?xml version=\"1.0\"?><response><item type=\"sms\"><recipients>" + (sent ? numbers.Count : 0) +
                       "</recipients><success>" + (sent ? "true" : "false") + "</success><resultcode>" + (sent ? 10 : 25) +
                       "</resultcode><resultmessage>" + (sent ? "Message successfully sent." : "Incorrect recipient(s).") + "</resultmessage></item></response>";
            }
            if (form.ContainsKey("destination"))
            {
                return Accept("MessageBird", form["destination"].Split(',').ToList(), form["body"]) ? "1" : "93";
            }
            var sendTo = form["SendTo"].Split(',').ToList();
            return Accept("CSoft", sendTo, form["Message"]) ? "0 " + sendTo.Count + " message(s) accepted" : "3 Invalid SendTo";
        }

        private bool Accept(string provider, List<string> numbers, string text)
        {
            if (!numbers.All(number => ValidNumber.IsMatch(number)))
            {
                return false;
            }
            lock (Accepted)
            {
                foreach (string number in numbers)
                {
                    Accepted.Add(new[] { provider, number, text });
                    Console.WriteLine(provider + " " + number + ": " + text);
                }
            }
            return true;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
