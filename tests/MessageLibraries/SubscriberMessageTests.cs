/*
 * Round-trip tests for the subscriber messages: e-mails, smartphones, smartphone and social media
 * apps and accounts, GIS information objects and domain e-mail settings. Each test builds a
 * message with a Create method, hands it to the Wire helper ReaderOf or Received, and reads it
 * back with the matching Get method. For some answers the test scans the reader itself and passes
 * each matching element's subtree to the type's Deserialize. Clone methods are checked alongside
 * to show that they keep list and number fields. Each test builds its own objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.CommunicationLibrary.MessageLibraries;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.ASE.DataModel.SocialMedia;
using Xunit;
using static Cylerio.ASE.CommunicationLibrary.Tests.Wire;
using Message = Cylerio.ASE.DataModel.Communication.Message;

namespace Cylerio.ASE.CommunicationLibrary.Tests.MessageLibraries
{
    /// <summary>J6, J8–J12: both halves of the subscriber messages.</summary>
    public class SubscriberMessageTests
    {
        /// <summary>
        /// Uses a fixed location of 52.1, 4.3 and fixed other fields, so the tests vary only the id
        /// and the address.
        /// </summary>
        private static Email NewEmail(int id, string address)
        {
            return new Email(id, 52.1, 4.3, null, "desk", "NL", "nl", 5, null, address, null);
        }

        [Fact]
        public void Emails()
        {
            int groupId;
            List<Email> emails;
            // Two e-mails go to group 5, and the order of their addresses must be kept.
            EmailMessageLibrary.GetAddEmailListToGroupData(Received(EmailMessageLibrary.CreateAddEmailListToGroupMessage("gui", "1", 5,
                new List<Email> { NewEmail(0, "a@example.org"), NewEmail(0, "b@example.org") })), out groupId, out emails);
            Assert.Equal(5, groupId);
            Assert.Equal(new[] { "a@example.org", "b@example.org" }, emails.Select(e => e.EmailAddress));
            // Latitude is checked once to show that the coordinates travel with each e-mail.
            Assert.Equal(52.1, emails[0].Latitude);
            var emailList = new EmailList();
            // Worked example: one coordinate given with comma decimals and one with dot decimals
            // must both parse to 1234.5, as the next check demands.
            emailList.AddEmail("desk", "d@example.org", "1.234,5", "1,234.5", "NL", "nl");
            Assert.Equal(new double?[] { 1234.5, 1234.5 }, new[] { emailList.EmailList1[0].Latitude, emailList.EmailList1[0].Longitude });

            List<int> groupIds;
            int? startIndex, count;
            // Start index 10 and count 20 travel as nullable paging values beside the group ids.
            EmailMessageLibrary.GetGetEmailListByGroupIdListData(Received(EmailMessageLibrary.CreateGetEmailListByGroupIdListMessage("gui", "2", new List<int> { 5 }, 10, 20)), out groupIds, out startIndex, out count);
            Assert.Equal(new[] { 5 }, groupIds);
            Assert.Equal(10, startIndex);
            Assert.Equal(20, count);
            var answer = Received(EmailMessageLibrary.CreateGetEmailListByGroupIdListAnswer("ase", "2", new List<Email> { NewEmail(1, "a@example.org") }));
            Assert.Equal("a@example.org", answer.Cast<XmlElement>().Select(Email.DeSerializeObject).Single(e => e != null).EmailAddress);

            int groupAlias, smtpServerAlias, templateId;
            Email toConfirm;
            // Group alias 42, SMTP server alias 7 and template id 9 come back in their own out
            // values, in the order compared below.
            EmailMessageLibrary.GetAddEmailToConfirmData(Received(EmailMessageLibrary.CreateAddEmailToConfirmMessage("gui", "3", 42, NewEmail(0, "c@example.org"), 7, 9)), out groupAlias, out toConfirm, out smtpServerAlias, out templateId);
            Assert.Equal(new object[] { 42, "c@example.org", 7, 9 }, new object[] { groupAlias, toConfirm.EmailAddress, smtpServerAlias, templateId });
            var guid = Guid.NewGuid();
            Guid confirmed;
            // The Guid returned by the confirm reader must equal the one sent.
            EmailMessageLibrary.GetConfirmEmailData(Received(EmailMessageLibrary.CreateConfirmEmailMessage("gui", "4", guid)), out confirmed);
            Assert.Equal(guid, confirmed);

            List<Email> changed;
            ListChangedType type;
            // The two e-mails read earlier are sent again in a list-changed message.
            EmailMessageLibrary.GetEmailListChangedData(Received(EmailMessageLibrary.CreateEmailListChangedMessage("ase", "5", emails, ListChangedType.ItemAdded)), out changed, out type);
            Assert.Equal(ListChangedType.ItemAdded, type);
            Assert.Equal(2, changed.Count);
        }

        [Fact]
        public void SmartphonesByGroups()
        {
            List<int> groupIds;
            int? startIndex, count;
            // With a null start index and count, the reader gives back null rather than zero; only
            // startIndex is checked.
            SmartphoneMessageLibrary.GetGetSmartphoneListByGroupIdListData(ReaderOf(SmartphoneMessageLibrary.CreateGetSmartphoneListByGroupIdListMessage("gui", "1", new List<int> { 3, 4 }, null, null)), out groupIds, out startIndex, out count);
            Assert.Equal(new[] { 3, 4 }, groupIds);
            Assert.Null(startIndex);

            // The phone belongs to groups 3 and 4, set through GroupIdList after construction.
            var phone = new Smartphone(SmartphoneKind.Android, "uid-1", "dev", "Pixel", "app", "1.0", new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc)) { GroupIdList = new List<int> { 3, 4 } };
            var reader = ReaderOf(SmartphoneMessageLibrary.CreateGetSmartphoneListByGroupIdListAnswer("ase", "1", AnswerResult.Ok, null, new List<Smartphone> { phone }));
            var phones = new List<Smartphone>();
            // The answer is read by scanning for Smartphone elements and deserializing each
            // subtree.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Smartphone") phones.Add(Smartphone.Deserialize(reader.ReadSubtree()));
            }
            Assert.Equal("uid-1", phones.Single().UniqueIdentifier);
            Assert.Equal(SmartphoneKind.Android, phones[0].Kind);
            Assert.Equal(new[] { 3, 4 }, phones[0].GroupIdList);
            // GroupIdList must survive the message, and both CloneAsSmartphone and Clone must copy
            // it too.
            Assert.Equal(new[] { 3, 4 }, phone.CloneAsSmartphone().GroupIdList);
            Assert.Equal(new[] { 3, 4 }, ((Smartphone)phone.Clone()).GroupIdList);
        }

        [Fact]
        public void SmartphoneAppsInAListChangedComeBackOneByOne()
        {
            // The second app has nulls in four of its fields and must still be read back, in
            // order, after the first.
            var apps = new List<SmartphoneApp>
            {
                new SmartphoneApp(1, 11, "first", "cert", "pw", "key1", "sid", "crypt", "app.first"),
                new SmartphoneApp(2, 12, "second", null, null, "key2", null, null, "app.second")
            };
            List<SmartphoneApp> changed;
            ListChangedType type;
            SmartphoneAppMessageLibrary.GetSmartphoneAppListChangedData(ReaderOf(SmartphoneAppMessageLibrary.CreateSmartphoneAppListChangedMessage("ase", "1", apps, ListChangedType.ItemAdded)), out changed, out type);
            Assert.Equal(ListChangedType.ItemAdded, type);
            Assert.Equal(new[] { "first", "second" }, changed.Select(a => a.Name));
            Assert.Equal(new[] { "app.first", "app.second" }, changed.Select(a => a.UniqueAppName));

            List<SmartphoneApp> updated;
            // The update reader is given a list answer here and must still find both apps.
            SmartphoneAppMessageLibrary.GetUpdateSmartphoneAppData(ReaderOf(SmartphoneAppMessageLibrary.CreateGetSmartphoneAppListAnswer("ase", "2", AnswerResult.Ok, null, apps)), out updated);
            Assert.Equal(2, updated.Count);
        }

        [Fact]
        public void SocialMediaAppsAndAccounts()
        {
            SocialMediaApp created;
            // Only the name and the consumer key are checked on the created app.
            SocialMediaAppMessageLibrary.GetCreateSocialMediaAppData(ReaderOf(SocialMediaAppMessageLibrary.CreateCreateSocialMediaAppMessage("gui", "1", new SocialMediaApp(0, "tweets", "ck", "cs", "app.tweets"))), out created);
            Assert.Equal("tweets", created.Name);
            Assert.Equal("ck", created.TwitterConsumerKey);

            List<SocialMediaApp> updated;
            // Two apps in the update answer must come back in their order.
            SocialMediaAppMessageLibrary.GetUpdateSocialMediaAppData(ReaderOf(SocialMediaAppMessageLibrary.CreateUpdateSocialMediaAppAnswer("ase", "2",
                new List<SocialMediaApp> { new SocialMediaApp(1, "one", "a", "b", "u1"), new SocialMediaApp(2, "two", "c", "d", "u2") })), out updated);
            Assert.Equal(new[] { "one", "two" }, updated.Select(a => a.Name));

            // The fourth argument, 300, is the Radius checked below; the coordinates 1.5 and 2.5
            // are not checked.
            var account = new SocialMediaAccount(0, 1.5, 2.5, 300, "feed", "NL", "nl", SocialMediaKind.Twitter, "token", "secret", new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), "tweets");
            List<int> groupIds;
            List<SocialMediaAccount> accounts;
            // One account goes to groups 5 and 6 in a single message.
            SocialMediaAccountMessageLibrary.GetAddSocialMediaAccountListToGroupsData(ReaderOf(SocialMediaAccountMessageLibrary.CreateAddSocialMediaAccountListToGroupsMessage("gui", "3", new List<SocialMediaAccount> { account }, new List<int> { 5, 6 })), out groupIds, out accounts);
            Assert.Equal(new[] { 5, 6 }, groupIds);
            Assert.Equal("token", accounts.Single().AccessToken);
            Assert.Equal(300, accounts[0].Radius);
            // CloneAsSocialMediaAccount must copy Radius as well.
            Assert.Equal(300, account.CloneAsSocialMediaAccount().Radius);
        }

        [Fact]
        public void GisInformationObjectsByKind()
        {
            OutputType kind;
            List<int> kindIds;
            // The kind and the kind ids come back in separate out values.
            GisInformationObjectMessageLibrary.GetGetGisInformationObjectListByKindData(ReaderOf(GisInformationObjectMessageLibrary.CreateGetGisInformationObjectListByKindMessage("gui", "1", OutputType.Sms, new List<int> { 8 })), out kind, out kindIds);
            Assert.Equal(OutputType.Sms, kind);
            Assert.Equal(new[] { 8 }, kindIds);

            var reader = ReaderOf(GisInformationObjectMessageLibrary.CreateGetGisInformationObjectListByKindAnswer("ase", "1",
                new List<GisInformationObject> { new GisInformationObject(1, "home", OutputType.Sms, 8, 52.0, 4.0, 100), new GisInformationObject(2, "work", OutputType.Sms, 8, 51.0, 5.0, null) }));
            var objects = new List<GisInformationObject>();
            // Scans the answer for elements named TagLibrary.GisInformationTag and deserializes
            // each subtree.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == TagLibrary.GisInformationTag) objects.Add(GisInformationObject.Deserialize(reader.ReadSubtree()));
            }
            Assert.Equal(new[] { "home", "work" }, objects.Select(o => o.Name));
            Assert.Equal(100, objects[0].Radius);
        }

        [Fact]
        public void DomainEmailSettingsKeepTheirNestedSettings()
        {
            // Each nested settings object is filled differently: one with both fields, one with
            // only a template and one with only a subject prefix. If they were mixed up on the
            // way, the checks would show it.
            var settings = new DomainEmailSettings(0, "north", "NL", "nl",
                new EmailSettings { Template = "alert.html", SubjectPrefix = "[ALERT]" },
                new EmailSettings { Template = "news.html" },
                new EmailSettings { SubjectPrefix = "[MAIL]" });
            List<DomainEmailSettings> createdList;
            // The second entry has all three nested settings null and must still be read back by
            // name.
            DomainEmailSettingsMessageLibrary.GetCreateDomainEmailSettingsData(ReaderOf(DomainEmailSettingsMessageLibrary.CreateCreateDomainEmailSettingsMessage("gui", "1",
                new List<DomainEmailSettings> { settings, new DomainEmailSettings(0, "south", "NL", "nl", null, null, null) })), out createdList);
            Assert.Equal(new[] { "north", "south" }, createdList.Select(s => s.Name));
            var created = createdList[0];
            Assert.Equal("alert.html", created.AlertEmailSettings.Template);
            Assert.Equal("[ALERT]", created.AlertEmailSettings.SubjectPrefix);
            Assert.Equal("news.html", created.NewsletterEmailSettings.Template);
            Assert.Equal("[MAIL]", created.MailEmailSettings.SubjectPrefix);

            List<DomainEmailSettings> updated;
            // The update answer holds the original and its read copy; index 1 shows that settings
            // read once survive a second round trip.
            DomainEmailSettingsMessageLibrary.GetUpdateDomainEmailSettingsData(ReaderOf(DomainEmailSettingsMessageLibrary.CreateUpdateDomainEmailSettingsAnswer("ase", "2", new List<DomainEmailSettings> { settings, created })), out updated);
            Assert.Equal(2, updated.Count);
            Assert.Equal("alert.html", updated[1].AlertEmailSettings.Template);
        }
    }
}
