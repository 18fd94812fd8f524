/*
 * End-to-end tests through the shared Client for SMTP servers, SMS accounts, configuration and
 * database settings, ASE and MS servers, templates and events. Each test records the list-changed
 * events it expects, makes changes, and waits for the event count to reach the number of changes
 * so far. It then reads the data back through the Get methods. Every create, update or delete that
 * raises an event adds exactly one to the awaited count.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.CommonLibrary.Database;
using Xunit;
using SmtpServer = Cylerio.ASE.DataModel.Emails.SmtpServer;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Clients
{
    /// <summary>J13–J17 end to end</summary>
    public class ServerClientTests : ClientTestBase
    {
        [Fact]
        public void SmtpServersAndSmsAccounts()
        {
            // Each list is filled from the event handlers under a lock and then read by the
            // WaitUntil conditions.
            var smtpChanges = new List<ListChangedEventArgs<SmtpServer>>();
            var accountChanges = new List<ListChangedEventArgs<SmsAccount>>();
            Client.SmtpServerListChanged += (sender, e) => { lock (smtpChanges) smtpChanges.Add(e); };
            Client.SmsAccountListChanged += (sender, e) => { lock (accountChanges) accountChanges.Add(e); };

            Client.CreateSmtpServer(new SmtpServer("127.0.0.1", 2525, false, null, null, "ase@example.org", true, 0, 3, "mail"));
            Client.CreateSmsAccount(new SmsAccount(0, "bird", ProviderType.MessageBird, "<XML></XML>", "u", "p", "ASE", 50, 4, 12));
            // One create each, so each list must reach exactly one event.
            WaitUntil(() => smtpChanges.Count == 1 && accountChanges.Count == 1);
            var smtpServer = Client.GetSmtpServers().Single();
            // The four fields are compared as one object array so that a single assertion covers
            // them. The first server created is expected to get Id 1.
            Assert.Equal(new object[] { 1, "127.0.0.1", 2525, "mail" }, new object[] { smtpServer.Id, smtpServer.Host, smtpServer.Port, smtpServer.Name });
            Assert.Equal("mail", Client.GetAvailableSmtpServers(1).Single().Name);
            // Domain 1 and the new server's Id are passed; only the boolean result is checked.
            Assert.True(Client.AddSmtpServerToDomain(1, smtpServer.Id));
            // This call returns nothing that is checked, and it is not counted as an SMTP list
            // change.
            Client.RemoveSmtpServerFromSite(1, smtpServer.Id);
            smtpServer.Port = 2526;
            Client.UpdateSmtpServer(smtpServer);
            // The update is the second SMTP event after the create.
            WaitUntil(() => smtpChanges.Count == 2);
            // Passing a list of ids filters the query to those servers; only server 1 exists, so
            // Single holds.
            Assert.Equal(2526, Client.GetSmtpServers(new List<int> { 1 }).Single().Port);
            Client.DeleteSmtpServer(new List<int> { 1 });
            // The delete is the third event, after which the unfiltered query returns nothing.
            WaitUntil(() => smtpChanges.Count == 3);
            Assert.Empty(Client.GetSmtpServers());

            var account = Client.GetSmsAccounts().Single();
            Assert.Equal(ProviderType.MessageBird, account.Provider);
            // 12 matches the last constructor argument given when the account was created, so the
            // query by MS domain id finds it.
            Assert.Equal("bird", Client.GetSmsAccountsByMsDomainId(12).Single().Name);
            account.From = "ALERTS";
            Client.UpdateSmsAccount(account);
            // As with SMTP servers, the update is the account list's second event and the delete
            // its third.
            WaitUntil(() => accountChanges.Count == 2);
            Assert.Equal("ALERTS", Client.GetSmsAccounts(new List<int> { account.Id }).Single().From);
            Client.DeleteSmsAccount(new List<int> { account.Id });
            WaitUntil(() => accountChanges.Count == 3);
            Assert.Empty(Client.GetSmsAccounts());
        }

        [Fact]
        public void Configuration()
        {
            var changed = new List<ConfigurationSettings>();
            Client.ConfigurationSettingsChanged += (sender, e) => { lock (changed) changed.Add(e.Item); };
            var settings = new ConfigurationSettings();
            settings.GlobalSettings.InstallationPath = "/opt/ase";
            Assert.True(Client.UpdateConfigurationSettings(settings));
            // The settings pushed in the event must carry the new path, and so must the settings
            // read back with ConfigurationType.All.
            WaitUntil(() => changed.Count == 1);
            Assert.Equal("/opt/ase", changed[0].GlobalSettings.InstallationPath);
            Assert.Equal("/opt/ase", Client.GetConfigurationSettings(ConfigurationType.All).GlobalSettings.InstallationPath);

            var database = new DatabaseConnectionSettings { DatabaseType = DatabaseType.MySQL, ServerName = "127.0.0.1", DatabaseName = "ase", UserName = "u", Password = "p" };
            Assert.True(Client.UpdateDatabaseConnectionSettings(database));
            // ConnectionString is compared because it is built from the fields that were set, so
            // one comparison covers all of them.
            Assert.Equal(database.ConnectionString, Client.GetDatabaseConnectionSettings().ConnectionString);
            Assert.True(Client.UpdateGisSettings(new GisSettings { ClientId = "client", Signature = "sig" }));
            Assert.Equal("client", Client.GetGisSettings().ClientId);

            DbStatus status;
            string errorInfo;
            // The call reports success (true) while the status itself is NotConnected, so the
            // return value and the status are separate results.
            Assert.True(Client.GetDbStatus(out status, out errorInfo));
            Assert.Equal(DbStatus.NotConnected, status);
            Assert.True(Client.CreateDatabase());
            Assert.True(Client.SynchronizeWithMs());
        }

        [Fact]
        public void AseServersMsServersTemplatesAndEvents()
        {
            var templateChanges = new List<ListChangedEventArgs<Template>>();
            var msChanges = new List<ListChangedEventArgs<MsServer>>();
            Client.TemplateListChanged += (sender, e) => { lock (templateChanges) templateChanges.Add(e); };
            Client.MsServerListChanged += (sender, e) => { lock (msChanges) msChanges.Add(e); };

            // CreateTemplate returns the new template's id, expected to be 1 for the first
            // template.
            Assert.Equal(1, Client.CreateTemplate(new Template(0, "alert")));
            // CreateMsServer returns the created server carrying its assigned Id. That server is
            // then used as a dictionary key in the ASE server below.
            var msServer = Client.CreateMsServer(new MsServer(0, "MS", "http://127.0.0.1/ms"));
            Assert.Equal(1, msServer.Id);
            WaitUntil(() => templateChanges.Count == 1 && msChanges.Count == 1);
            // The server is created with template list { 1 } and the MS server mapped to 0. Both
            // are read back from GetAseServers.
            Assert.True(Client.CreateAseServer(new AseServer(0, "ase-1", "127.0.0.1", 13003, new List<int> { 1 }, new Dictionary<int, int>(), new Dictionary<MsServer, int> { { msServer, 0 } })));
            var aseServer = Client.GetAseServers().Single();
            Assert.Equal(new[] { 1 }, aseServer.Templates);
            Assert.Equal("MS", aseServer.MsServers.Single().Key.Name);
            Assert.Equal("ase-1", Client.GetAseServersByName(new List<string> { "ase-1" }).Single().ServerName);
            aseServer.ServerPort = 13004;
            Assert.True(Client.UpdateAseServer(aseServer));
            // The port change is confirmed through the query filtered by the server's id.
            Assert.Equal(13004, Client.GetAseServers(new List<int> { aseServer.Id }).Single().ServerPort);

            Assert.True(Client.CreateBackupAseServers(new List<BackupAseServer> { new BackupAseServer(1, 2, 0) }));
            // The second constructor argument, 2, comes back as BackupServerNameId when querying
            // by 1.
            Assert.Equal(2, Client.GetBackupAseServers(new List<int> { 1 }).Single().BackupServerNameId);
            Assert.True(Client.AddTemplatesToAseServer(1, new List<int> { 1 }));
            Assert.True(Client.AddMsServersToAseServer(1, new Dictionary<int, int> { { 1, 0 } }));
            Assert.True(Client.RemoveTemplatesFromAseServers(new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(1, 1) }));
            Assert.Equal("alert", Client.GetTemplates().Single().Name);
            Assert.Equal("MS", Client.GetMsServers().Single().Name);
            Assert.True(Client.DeleteTemplates(new List<int> { 1 }));
            Assert.True(Client.DeleteMsServers(new List<int> { 1 }));
            Assert.True(Client.DeleteAseServers(new List<int> { aseServer.Id }));
            // Each deletion raises the second event on its list; deleting the ASE server leaves
            // GetAseServers empty.
            WaitUntil(() => templateChanges.Count == 2 && msChanges.Count == 2);
            Assert.Empty(Client.GetAseServers());

            // A null filter is passed; no events exist, so the result is empty.
            Assert.Empty(Client.GetEvents(null));
            Assert.True(Client.DeleteAllEvents());
        }
    }
}
