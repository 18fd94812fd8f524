/*
 * Checks that SMTP server and SMS account messages read back the same after passing through their
 * XML text, that an SMS job is sent through each provider type, and that mass e-mail reaches its
 * recipients. SMS tests go through Send, which queues a job on an SmsManager and polls until it is
 * done, then AssertBothSent reads what the shared provider server recorded in Accepted. The
 * fixture starts that server once for the whole class, and each test's constructor empties
 * Accepted first. The e-mail test runs an aiosmtpd process and counts the "To:" lines it prints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Cylerio.ASE.CommunicationLibrary.MessageLibraries;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.ASE.Stubs;
using Xunit;
using static Cylerio.ASE.CommunicationLibrary.Tests.Wire;
using Message = Cylerio.ASE.DataModel.Communication.Message;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Outputs
{
    /// <summary>The SMS provider stand-in; CSoft reaches it through https_proxy, which is read before the first web request.
    /// The gateways' https requests end in TLS at the stand-in, whose own certificate the tests trust.</summary>
    public class SmsProviderFixture : IDisposable
    {
        /// <summary>
        /// One server for every test in the class; each Accepted entry is an array holding the
        /// provider name, then the number, then the text, as AssertBothSent reads them.
        /// </summary>
        public readonly SmsProviderStandIn Provider = new SmsProviderStandIn();
        public readonly int Port;

        public SmsProviderFixture()
        {
            // Port 0 lets the system pick a free port; the port Start returns is the one the
            // gateways are pointed at.
            Port = Provider.Start(IPAddress.Parse("127.0.0.1"), 0);
            // The proxy URL has an http scheme on the provider's own port, so the same server also
            // takes the proxy's requests.
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + Port);
            // The callback is process-wide and is never reset, so every HTTPS check in the test
            // run accepts a certificate whose hash equals the provider's; without it the handshake
            // fails on the provider's own certificate.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || certificate.GetCertHashString() == SmsProviderStandIn.Certificate.GetCertHashString();
        }

        public void Dispose()
        {
            Provider.Stop();
        }
    }

    /// <summary>J13, J14: SMTP server and SMS account messages. J21: SMS through each gateway. J22: mass e-mail over SMTP.</summary>
    public class OutputTests : IClassFixture<SmsProviderFixture>
    {
        private readonly SmsProviderStandIn provider;
        private readonly int providerPort;

        public OutputTests(SmsProviderFixture fixture)
        {
            // xUnit builds a new instance for each test, so the list is cleared before every test
            // and AssertBothSent sees only that test's messages.
            provider = fixture.Provider;
            providerPort = fixture.Port;
            lock (provider.Accepted) provider.Accepted.Clear();
        }

        /// <summary>
        /// The listener is stopped before returning, so nothing holds the port afterwards; the
        /// e-mail test uses this both for the aiosmtpd port and for servers that nothing listens
        /// on.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Parse("127.0.0.1"), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void SmtpServerAndSmsAccountMessages()
        {
            var smtpServer = new SmtpServer("127.0.0.1", 2525, true, "user", "pw", "ase@example.org", true, 3, 7, "mail");
            // Received parses the sent text again, so this checks the wire form; DeSerializeObject
            // gives null for other child elements, and Single requires exactly one server element.
            var created = Received(SmtpServerMessageLibrary.CreateCreateSmtpServerMessage("gui", "1", smtpServer)).Cast<XmlElement>().Select(SmtpServer.DeSerializeObject).Single(s => s != null);
            // The password and the two arguments between MailFrom and Alias are not among the
            // compared values.
            Assert.Equal(new object[] { "127.0.0.1", 2525, true, "user", "ase@example.org", 7, "mail" },
                         new object[] { created.Host, created.Port, created.AuthenticationEnabled, created.UserName, created.MailFrom, created.Alias, created.Name });
            List<SmtpServer> servers;
            ListChangedType type;
            SmtpServerMessageLibrary.GetSmtpServerListChangedData(Received(SmtpServerMessageLibrary.CreateSmtpServerListChangedMessage("ase", "2", new List<SmtpServer> { smtpServer }, ListChangedType.ItemChanged)), out servers, out type);
            Assert.Equal(ListChangedType.ItemChanged, type);
            Assert.Equal("mail", servers.Single().Name);

            // The parameters XML is compared as plain text, so it must come back unchanged.
            var account = new SmsAccount(4, "bird", ProviderType.MessageBird, "<XML><reference>ref-1</reference></XML>", "u", "p", "ASE", 50, 9, 2);
            var answer = Received(SmsAccountMessageLibrary.CreateGetSmsAccountsAnswer("ase", "3", new List<SmsAccount> { account }));
            var read = answer.Cast<XmlElement>().Select(SmsAccount.DeSerializeObject).Single(a => a != null);
            Assert.Equal(new object[] { ProviderType.MessageBird, "<XML><reference>ref-1</reference></XML>", "u", "ASE", 50, 9, 2 },
                         new object[] { read.Provider, read.Parameters, read.UserName, read.From, read.MaximumNumberOfSms, read.Alias, read.DomainId });
            List<SmsAccount> accounts;
            SmsAccountMessageLibrary.GetSmsAccountListChangedData(Received(SmsAccountMessageLibrary.CreateSmsAccountListChangedMessage("ase", "4", new List<SmsAccount> { account }, ListChangedType.ItemAdded)), out accounts, out type);
            Assert.Equal(ListChangedType.ItemAdded, type);
            Assert.Equal(ProviderType.MessageBird, accounts.Single().Provider);
            int domainId;
            SmsAccountMessageLibrary.GetGetSmsAccountsByMsDomainIdData(Received(SmsAccountMessageLibrary.CreateGetSmsAccountsByMsDomainIdMessage("gui", "5", 2)), out domainId);
            Assert.Equal(2, domainId);
        }

        /// <summary>
        /// Builds account 1, named after its provider type, with the given parameters XML and
        /// network settings. Sync is called before the job is queued, so the synced values decide
        /// where it sends. WaitUntil polls every 20 ms and fails after 30 seconds.
        /// </summary>
        private SmsJob Send(ProviderType providerType, string parameters, NetworkSettings networkSettings, SmsAccount syncWith, params string[] numbers)
        {
            var account = new SmsAccount(1, providerType.ToString(), providerType, parameters, "user", "secret", "ASE", 10);
            account.Set(10, 100, 160, networkSettings);
            if (syncWith != null) account.Sync(syncWith);
            // Each number gets its own Sms with country "NL"; all share the one message text.
            var job = new SmsJob("Storm warning: stay inside", 1, numbers.Select(number => (ISms)new Sms(0, null, null, null, "", "NL", "nl", 1, null, number, null)), 3);
            new SmsManager().AddSmsJob(job, account);
            WaitUntil(() => job.IsJobDone);
            account.Dispose();
            return job;
        }

        private void AssertBothSent(SmsJob job, string providerName)
        {
            Assert.Equal(2, job.DoneListCount);
            Assert.Equal(0, job.DoneWithErrorListCount);
            // Only entries for this provider are compared, and the numbers are sorted, so the
            // order of sending does not matter.
            Assert.Equal(new[] { "31612345678", "31687654321" }, provider.Accepted.Where(sms => sms[0] == providerName).Select(sms => sms[1]).OrderBy(n => n));
            // This covers every entry, not only this provider's, and relies on Accepted being
            // cleared per test.
            Assert.All(provider.Accepted, sms => Assert.Equal("Storm warning: stay inside", sms[2]));
        }

        [Fact]
        public void MollieSendsThroughItsUrl()
        {
            AssertBothSent(Send(ProviderType.Mollie, "<XML><url>http://127.0.0.1:" + providerPort + "/xml/sms/</url></XML>", new NetworkSettings(), null, "31612345678", "31687654321"), "Mollie");
        }

        [Fact]
        public void ASyncedAccountSendsThroughItsNewProvider()
        {
            var mollie = new SmsAccount(1, "Mollie", ProviderType.Mollie, "<XML><url>http://127.0.0.1:" + providerPort + "/xml/sms/</url></XML>", "user", "secret", "ASE", 10);
            // The CM account has no url, yet the messages are recorded under Mollie, which shows
            // that Sync replaced its provider.
            AssertBothSent(Send(ProviderType.CM, "<XML><customerid>12</customerid></XML>", new NetworkSettings(), mollie, "31612345678", "31687654321"), "Mollie");
        }

        [Fact]
        public void CmSendsThroughItsUrl()
        {
            AssertBothSent(Send(ProviderType.CM, "<XML><customerid>12</customerid><url>http://127.0.0.1:" + providerPort + "/cm</url></XML>", new NetworkSettings(), null, "31612345678", "31687654321"), "CM");
        }

        [Fact]
        public void MessageBirdSendsThroughTheProxy()
        {
            // Empty parameters: the gateway is reached only through the enabled proxy at the
            // provider's port.
            var networkSettings = new NetworkSettings(new AuthenticationSettings(), new ProxySettings(true, "127.0.0.1", providerPort));
            AssertBothSent(Send(ProviderType.MessageBird, "<XML></XML>", networkSettings, null, "31612345678", "31687654321"), "MessageBird");
        }

        [Fact]
        public void CSoftSendsThroughHttpProxy()
        {
            // No network settings are given, so only the https_proxy variable set by the fixture
            // routes this request.
            AssertBothSent(Send(ProviderType.CSoft, "<XML><deliveryServiceOption>0</deliveryServiceOption></XML>", null, null, "31612345678", "31687654321"), "CSoft");
        }

        [Fact]
        public void ARefusedRecipientEndsAsAFailedItemWithItsSmsError()
        {
            var networkSettings = new NetworkSettings(new AuthenticationSettings(), new ProxySettings(true, "127.0.0.1", providerPort));
            // The number with a '+' inside is refused, and the other is still sent.
            var job = Send(ProviderType.MessageBird, "<XML></XML>", networkSettings, null, "31612345678", "316+12345678");
            Assert.Equal(1, job.DoneListCount);
            Assert.Equal(1, job.DoneWithErrorListCount);
            // The refused number ends as one SmsError listing only that number, and it never shows
            // up in Accepted.
            var error = Assert.IsType<SmsError>(job.ErrorList.Single());
            Assert.Equal("Sms", error.Kind);
            Assert.Equal("Wrong Recipients", error.Message);
            Assert.Equal(new[] { "316+12345678" }, error.AddressList);
            Assert.Equal(new[] { "31612345678" }, provider.Accepted.Select(sms => sms[1]));
        }

        [Fact]
        public void MassEmailReachesEachRecipientOnce()
        {
            int port = FreePort();
            // -u keeps Python's output unbuffered so lines arrive at once; aiosmtpd prints each
            // message it receives to standard output, and the test reads that.
            var smtp = new Process { StartInfo = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port) { RedirectStandardOutput = true, UseShellExecute = false } };
            var printed = new StringBuilder();
            // Output arrives on another thread, so every read and write of printed takes its lock.
            smtp.OutputDataReceived += (sender, e) => { lock (printed) printed.AppendLine(e.Data); };
            smtp.Start();
            smtp.BeginOutputReadLine();
            try
            {
                // Connects until the server listens, since the process starts before it can
                // accept.
                WaitUntil(() => { try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; } });
                var live = new SmtpServer("127.0.0.1", port, false, null, null, "ase@example.org", true, 1, null, "live");
                // Nothing listens on this port, and the next server has no host, so only live can
                // deliver.
                var dead = new SmtpServer("127.0.0.1", FreePort(), false, null, null, "ase@example.org", false, 2, null, "dead");
                var unnamed = new SmtpServer(null, 0, false, null, null, "ase@example.org", false, 3, null, "no host");
                foreach (var server in new[] { live, dead, unnamed }) server.Set(1, 1, 10, 100, 1);

                var recipients = new[] { "a@example.org", "b@example.org", "c@example.org" };
                var mail = new MailMessage { Subject = "Storm", Body = "Stay inside" };
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString("<p>Stay inside</p>", null, "text/html"));
                var job = new EmailJob(mail, 1,
                                       recipients.Select(address => (IEmail)new Email(0, null, null, null, "", "NL", "nl", 1, null, address, null)), 10);
                var manager = new MassEmailManager();
                // Order puts the unusable servers first; all three recipients must still be done,
                // and later each must be counted exactly once.
                manager.AddEmailJob(job, new List<SmtpServer> { dead, unnamed, live });
                WaitUntil(() => job.IsJobDone);
                Assert.Equal(3, job.DoneListCount);
                // Counts lines equal to "To: address"; Trim drops the '\r' of each line.
                Func<string, int> timesReceived = address => { lock (printed) return printed.ToString().Split('\n').Count(line => line.Trim() == "To: " + address); };
                WaitUntil(() => recipients.All(address => timesReceived(address) > 0));
                // Leaves time for a late second delivery to show up before the final counts.
                Thread.Sleep(500);

                // a second job through the same server, whose worker ended with the first
                var second = new EmailJob(new MailMessage { Subject = "Storm", Body = "Again" }, 2,
                                          new[] { (IEmail)new Email(0, null, null, null, "", "NL", "nl", 1, null, "d@example.org", null) }, 10);
                manager.AddEmailJob(second, new List<SmtpServer> { live });
                WaitUntil(() => second.IsJobDone && timesReceived("d@example.org") > 0, 10);

                // a server synced from the live one sends there; a job without a message ends with its errors
                var moved = new SmtpServer("127.0.0.1", FreePort(), false, null, null, "ase@example.org", false, 4, null, "moved");
                moved.Set(1, 1, 10, 100, 1);
                moved.Sync(live);
                var third = new EmailJob(new MailMessage { Subject = "Storm", Body = "Moved" }, 3,
                                         new[] { (IEmail)new Email(0, null, null, null, "", "NL", "nl", 1, null, "e@example.org", null) }, 10);
                // With a null message, the job must end with its one recipient in the error list.
                var empty = new EmailJob(null, 4, new[] { (IEmail)new Email(0, null, null, null, "", "NL", "nl", 1, null, "f@example.org", null) }, 2);
                manager.AddEmailJob(third, new List<SmtpServer> { moved });
                manager.AddEmailJob(empty, new List<SmtpServer> { moved });
                WaitUntil(() => third.IsJobDone && timesReceived("e@example.org") > 0 && empty.IsJobDone, 10);
                Assert.Equal(1, empty.DoneWithErrorListCount);
                foreach (var server in new[] { live, dead, unnamed, moved }) server.Dispose();
                Assert.All(recipients, address => Assert.Equal(1, timesReceived(address)));
                string output;
                lock (printed) output = printed.ToString();
                Assert.Contains("Subject: Storm", output);
                Assert.Contains("<p>Stay inside</p>", output);
            }
            finally
            {
                // Runs even when an assertion fails, so the aiosmtpd process does not outlive the
                // test.
                smtp.Kill();
            }
        }
    }
}
