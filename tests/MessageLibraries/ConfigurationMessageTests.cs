/*
 * Round-trip tests for the configuration, database status, server, template and event messages.
 * Each test builds a message with a library Create method and passes it through the Wire helper
 * ReaderOf or Received. It then reads the message back with the matching Get method or the type's
 * DeSerializeObject and compares the result with what was sent. Where a message carries nothing
 * worth reading, the test rebuilds a Message from its XmlMessage and checks only its MessageType
 * tag. Each test builds its own objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.CommunicationLibrary.MessageLibraries;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.CommonLibrary.Database;
using Xunit;
using static Cylerio.ASE.CommunicationLibrary.Tests.Wire;
using Message = Cylerio.ASE.DataModel.Communication.Message;

namespace Cylerio.ASE.CommunicationLibrary.Tests.MessageLibraries
{
    /// <summary>J15, J16, J17: both halves of the configuration, server, template and event messages.</summary>
    public class ConfigurationMessageTests
    {
        /// <summary>
        /// Sends one settings object through both the get answer and the changed notification, and
        /// requires the global settings back from each.
        /// </summary>
        [Fact]
        public void ConfigurationSettingsKeepGlobalSettingsAndResolveTheInstallationPath()
        {
            var settings = new ConfigurationSettings();
            // InstallationPath is the value GetFullPath later puts in place of
            // Constants.InstallationPathKeyword.
            settings.GlobalSettings.InstallationPath = "/opt/ase";
            settings.GlobalSettings.Port = 14000;
            settings.GlobalSettings.ServerName = "ase-1";

            ConfigurationSettings read;
            // Round trip of the get-settings answer: create it, wrap it with ReaderOf, then read
            // it into a second settings object.
            ConfigurationMessageLibrary.GetGetConfigurationSettingsData(ReaderOf(ConfigurationMessageLibrary.CreateGetConfigurationSettingsAnswer("ase", "1", settings)), out read);
            Assert.Equal("/opt/ase", read.GlobalSettings.InstallationPath);
            Assert.Equal(14000, read.GlobalSettings.Port);
            Assert.Equal("ase-1", read.GlobalSettings.ServerName);
            // Version is never set on the sent settings, yet the read copy must carry
            // Constants.CurrentVersion.
            Assert.Equal(Constants.CurrentVersion, read.GlobalSettings.Version);
            // Worked example: the keyword followed by /Data/template.html resolves to
            // /opt/ase/Data/template.html, with the keyword replaced by the installation path set
            // above.
            Assert.Equal("/opt/ase/Data/template.html", read.GetFullPath(Constants.InstallationPathKeyword + "/Data/template.html"));

            ConfigurationSettings changed;
            // The changed notification carries the same settings in a different message; only the
            // port is checked here.
            ConfigurationMessageLibrary.GetConfigurationSettingsChangedData(ReaderOf(ConfigurationMessageLibrary.CreateConfigurationSettingsChangedMessage("ase", "2", settings)), out changed);
            Assert.Equal(14000, changed.GlobalSettings.Port);

            // a clone of the SMS settings has a template list of its own
            var smsSettings = new SmsConfigSettings();
            smsSettings.Clone().SmsTemplateList.Add(new Template(1, "storm"));
            Assert.Empty(smsSettings.SmsTemplateList);
        }

        [Fact]
        public void DatabaseConnectionAndGisSettings()
        {
            // The database settings fill in type, server, database, user and password before they
            // are sent.
            var db = new DatabaseConnectionSettings { DatabaseType = DatabaseType.MSSQL, ServerName = "db", DatabaseName = "ase", UserName = "u", Password = "p" };
            DatabaseConnectionSettings readDb;
            ConfigurationMessageLibrary.GetGetDatabaseConnectionSettingsData(ReaderOf(ConfigurationMessageLibrary.CreateGetDatabaseConnectionSettingsAnswer("ase", "1", db)), out readDb);
            // Equal connection strings on both sides are taken as proof that the settings survived
            // the answer.
            Assert.Equal(db.ConnectionString, readDb.ConnectionString);
            // readDb is reused as the out target, so the type check below reads from the update
            // message, not from the answer.
            ConfigurationMessageLibrary.GetUpdateDatabaseConnectionSettingsData(ReaderOf(ConfigurationMessageLibrary.CreateUpdateDatabaseConnectionSettingsMessage("gui", "2", db)), out readDb);
            Assert.Equal(DatabaseType.MSSQL, readDb.DatabaseType);

            GisSettings gis;
            // Only ClientId and Signature are set and checked for the GIS settings.
            ConfigurationMessageLibrary.GetUpdateGisSettingsData(ReaderOf(ConfigurationMessageLibrary.CreateUpdateGisSettingsMessage("gui", "3", new GisSettings { ClientId = "client", Signature = "sig" })), out gis);
            Assert.Equal("client", gis.ClientId);
            Assert.Equal("sig", gis.Signature);
        }

        [Fact]
        public void ProxySettingsKeepTheirAuthentication()
        {
            // Authentication is disabled yet has a user name and password; the checks below
            // require those to be kept all the same.
            var proxy = new ProxySettings(true, "proxy.local", 3128, new AuthenticationSettings(false, "user", "secret"));
            ProxySettings updated, changed;
            ConfigurationMessageLibrary.GetUpdateProxySettingsData(ReaderOf(ConfigurationMessageLibrary.CreateUpdateProxySettingsMessage("gui", "1", proxy)), out updated);
            ConfigurationMessageLibrary.GetProxySettingsChangedData(ReaderOf(ConfigurationMessageLibrary.CreateProxySettingsChangedMessage("ase", "2", proxy)), out changed);
            // The update message and the changed message must agree field for field, so both
            // read-backs go through the same checks.
            foreach (var read in new[] { updated, changed })
            {
                Assert.True(read.ProxyEnabled);
                Assert.Equal("proxy.local", read.ProxyAddress);
                Assert.Equal(3128, read.ProxyPort);
                Assert.False(read.AuthenticationSettings.Enabled);
                Assert.Equal("user", read.AuthenticationSettings.UserName);
                Assert.Equal("secret", read.AuthenticationSettings.Password);
            }

            AuthenticationSettings authentication;
            // Unlike the calls above, this Get method reads the value returned by Received rather
            // than by ReaderOf.
            ConfigurationMessageLibrary.GetUpdateAuthenticationSettingsData(Received(ConfigurationMessageLibrary.CreateUpdateAuthenticationSettingsMessage("gui", "3", new AuthenticationSettings(true, "a", "b"))), out authentication);
            Assert.True(authentication.Enabled);
            Assert.Equal("a", authentication.UserName);
        }

        [Fact]
        public void DbStatusAndItsChangedNotification()
        {
            DbStatus status;
            string errorInfo;
            // The status request has no payload to read, so only the type tag of a Message rebuilt
            // from its XmlMessage is checked.
            Assert.Equal(DbMessageLibrary.GetDbStatusTag, new Message(DbMessageLibrary.CreateGetDbStatusMessage("gui", "1").XmlMessage).MessageType);
            // A null error text in the answer must come back as null, not as an empty string.
            DbMessageLibrary.GetGetDbStatusData(Received(DbMessageLibrary.CreateGetDbStatusAnswer("ase", "1", DbStatus.Connected, null)), out status, out errorInfo);
            Assert.Equal(DbStatus.Connected, status);
            Assert.Null(errorInfo);
            // The changed notification carries both a status and its error text, and both must
            // come back.
            DbMessageLibrary.GetDbStatusChangedData(Received(DbMessageLibrary.CreateDbStatusChangedMessage("ase", "2", DbStatus.NoDatabase, "unknown database")), out status, out errorInfo);
            Assert.Equal(DbStatus.NoDatabase, status);
            Assert.Equal("unknown database", errorInfo);
        }

        [Fact]
        public void AseServersWithTheirMsServersBackupsAndTemplates()
        {
            // The MsServer with id 3 becomes the key of the AseServer's MS server dictionary
            // below, mapped to 1.
            var msServer = new MsServer(3, "MS", "http://127.0.0.1/ms");
            // Arguments after the port are template ids 7 and 8, a backup map from 2 to 0, and the
            // MS server map.
            var aseServer = new AseServer(1, "ase-1", "127.0.0.1", 13003, new List<int> { 7, 8 }, new Dictionary<int, int> { { 2, 0 } }, new Dictionary<MsServer, int> { { msServer, 1 } });
            List<AseServer> created;
            // The create message carries one server but the reader hands back a list, so Single
            // also checks that nothing extra was read.
            AseServerMessageLibrary.GetCreateAseServersData(Received(AseServerMessageLibrary.CreateCreateAseServerMessage("gui", "1", aseServer)), out created);
            var read = created.Single();
            Assert.Equal("ase-1", read.ServerName);
            Assert.Equal(new[] { 7, 8 }, read.Templates);
            Assert.Equal(0, read.BackupAseServers[2]);
            // The dictionary key comes back as an MsServer object, so its name is read through
            // Key.
            Assert.Equal("MS", read.MsServers.Single().Key.Name);
            Assert.Equal(1, read.MsServers.Single().Value);
            // an order entry without its server is left out, and the rest is still read
            var document = new XmlDocument();
            var element = aseServer.SerializeObject(document);
            // The extra MsServerOrder is appended under the serialized MSServers element and holds
            // only an Index of 2.
            element["MSServers"].AppendChild(document.CreateElement("MsServerOrder")).AppendChild(document.CreateElement("Index")).InnerText = "2";
            Assert.Equal("MS", AseServer.DeSerializeObject(element).MsServers.Single().Key.Name);

            var answer = Received(AseServerMessageLibrary.CreateGetAseServersAnswer("ase", "2", new List<AseServer> { aseServer }));
            // Each child element of the answer goes through DeSerializeObject; the non-null filter
            // keeps only the results that are an AseServer, and Single needs exactly one left.
            Assert.Equal("ase-1", answer.Cast<XmlElement>().Select(AseServer.DeSerializeObject).Single(a => a != null).ServerName);

            IList<BackupAseServer> backups;
            // The second constructor argument, 2, is what comes back as BackupServerNameId.
            AseServerMessageLibrary.GetCreateBackupAseServersData(Received(AseServerMessageLibrary.CreateCreateBackupAseServersMessage("gui", "3", new List<BackupAseServer> { new BackupAseServer(1, 2, 0) })), out backups);
            Assert.Equal(2, backups.Single().BackupServerNameId);

            int serverNameId;
            IList<int> templateIds;
            // The server name id and the template ids travel as separate fields of one message.
            AseServerMessageLibrary.GetAddTemplatesToAseServerData(Received(AseServerMessageLibrary.CreateAddTemplatesToAseServerMessage("gui", "4", 1, new List<int> { 9 })), out serverNameId, out templateIds);
            Assert.Equal(1, serverNameId);
            Assert.Equal(new[] { 9 }, templateIds);

            IDictionary<int, int> msIndexes;
            // The key 3 mapped to 1 must survive; serverNameId is overwritten again by this call.
            AseServerMessageLibrary.GetAddMsServersToAseServerData(Received(AseServerMessageLibrary.CreateAddMsServersToAseServerMessage("gui", "5", 1, new Dictionary<int, int> { { 3, 1 } })), out serverNameId, out msIndexes);
            Assert.Equal(1, msIndexes[3]);

            List<AseServer> changed;
            ListChangedType type;
            // The change kind travels with the list, so a reader can tell an added item from a
            // deleted or changed one.
            AseServerMessageLibrary.GetAseServerListChangedData(Received(AseServerMessageLibrary.CreateAseServerListChangedMessage("ase", "6", new List<AseServer> { aseServer }, ListChangedType.ItemAdded)), out changed, out type);
            Assert.Equal(ListChangedType.ItemAdded, type);
            Assert.Equal("ase-1", changed.Single().ServerName);
        }

        [Fact]
        public void MsServersAndTemplates()
        {
            List<MsServer> msServers;
            // The server is created with id 0; only the URL is checked on the read copy.
            MsServerMessageLibrary.GetCreateMsServersData(Received(MsServerMessageLibrary.CreateCreateMsServerMessage("gui", "1", new MsServer(0, "MS", "http://127.0.0.1/ms"))), out msServers);
            Assert.Equal("http://127.0.0.1/ms", msServers.Single().Url);
            var msAnswer = Received(MsServerMessageLibrary.CreateGetMsServersAnswer("ase", "2", new List<MsServer> { new MsServer(4, "MS", "u") }));
            // Id 4 must survive in the answer, which is read the same way as the server answer
            // above.
            Assert.Equal(4, msAnswer.Cast<XmlElement>().Select(MsServer.DeSerializeObject).Single(m => m != null).Id);

            List<Template> templates;
            TemplateMessageLibrary.GetCreateTemplatesData(Received(TemplateMessageLibrary.CreateCreateTemplateMessage("gui", "3", new Template(0, "alert"))), out templates);
            Assert.Equal("alert", templates.Single().Name);
            var answer = Received(TemplateMessageLibrary.CreateGetTemplatesAnswer("ase", "4", new List<Template> { new Template(5, "alert") }));
            Assert.Equal(5, answer.Cast<XmlElement>().Select(Template.DeSerializeObject).Single(t => t != null).Id);
            IList<int> ids;
            // The template query by servers carries only the list of server ids.
            TemplateMessageLibrary.GetGetTemplatesByAseServersData(Received(TemplateMessageLibrary.CreateGetTemplatesByAseServersMessage("gui", "5", new List<int> { 1 })), out ids);
            Assert.Equal(new[] { 1 }, ids);
        }

        [Fact]
        public void Events()
        {
            // The events request is read element by element with MessageLibrary.GetId, which must
            // give back only the requested id, 4.
            var request = Received(EventMessageLibrary.CreateGetEventsMessage("gui", "1", new List<int> { 4 }));
            Assert.Equal(new[] { 4 }, request.Cast<XmlElement>().Select(MessageLibrary.GetId));
            var when = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            var answer = Received(EventMessageLibrary.CreateGetEventsAnswer("ase", "1", new List<Event> { new Event { Id = 4, DateTime = when, Description = "alert sent" } }));
            var events = answer.Cast<XmlElement>().Select(Event.DeSerializeObject).Where(e => e != null).ToList();
            Assert.Equal("alert sent", events.Single().Description);
            // ToUniversalTime lets the check pass whether the time comes back as UTC or as local
            // time.
            Assert.Equal(when, events[0].DateTime.ToUniversalTime());
            // Delete-all carries no data, so only its type tag is checked.
            Assert.Equal(EventMessageLibrary.DeleteAllEventsTag, new Message(EventMessageLibrary.CreateDeleteAllEventsMessage("gui", "2").XmlMessage).MessageType);
        }
    }
}
