/*
 * End-to-end tests for subscribers and their settings, through the shared Client and its outgoing
 * client. Subscribers are email, SMS, smartphones and social media accounts. Apps, smartphone
 * locations and per-domain email settings are also covered. Group 5 and alias 42 are used for
 * group membership. The tests chain create, update, query and remove, and compare results or the
 * count of list-changed events collected under a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.ASE.DataModel.SocialMedia;
using Xunit;
using Email = Cylerio.ASE.DataModel.Emails.Email;
using Sms = Cylerio.ASE.DataModel.Sms.Sms;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Clients
{
    /// <summary>J6–J12 end to end</summary>
    public class SubscriberClientTests : ClientTestBase
    {
        /// <summary>
        /// Exposes the outgoing client through the ISubscriptionFacade interface, so the
        /// confirmation and alias calls are made through that interface.
        /// </summary>
        private ISubscriptionFacade Subscriptions
        {
            get { return Client.BaseOutgoingMessagesClient; }
        }

        [Fact]
        public void EmailSubscribers()
        {
            var changes = new List<ListChangedEventArgs<Email>>();
            Client.EmailListChanged += (sender, e) => { lock (changes) changes.Add(e); };
            // Two emails are added to group 5 in one call. The returned list carries their new
            // ids.
            var added = Client.AddEmailListToGroup(5, new List<Email>
            {
                new Email(0, null, null, null, "desk", "NL", "nl", 5, null, "a@example.org", null),
                new Email(0, null, null, null, "home", "NL", "nl", 5, null, "b@example.org", null)
            });
            Assert.Equal(new[] { 1, 2 }, added.Select(e => e.Id));
            // One event per added email, so two events.
            WaitUntil(() => changes.Count == 2);

            added[0].Description = "office";
            Assert.True(Client.UpdateEmail(added[0]));
            // Removes the email with id 2, the second one added.
            Assert.True(Client.RemoveEmailsFromGroup(new List<int> { 2 }));
            // The two null arguments are passed as they are; the query by group 5 must then return
            // only the updated email.
            var emails = Client.GetEmailListByGroupIdList(new List<int> { 5 }, null, null);
            Assert.Equal("office", emails.Single().Description);
            // The update and the removal each raise one event, bringing the total to four, with
            // the removal last.
            WaitUntil(() => changes.Count == 4);
            Assert.Equal(ListChangedType.ItemDeleted, changes[3].ListChangedType);

            var email = new Email(0, null, null, null, "new", "NL", "nl", 0, null, "c@example.org", null);
            // The email is added for confirmation under alias 42; 7 and 9 are passed through
            // unchanged.
            Assert.True(Subscriptions.AddEmailToConfirm(42, email, 7, 9));
            // A freshly generated Guid still returns true here.
            Assert.True(Subscriptions.ConfirmEmail(Guid.NewGuid()));
            Assert.True(Subscriptions.AddEmailToGroupByAlias(42, email));
            Assert.True(Subscriptions.DeleteEmailByGroupAliasAndEmailAddress(new List<int> { 42 }, "c@example.org"));
        }

        [Fact]
        public void SmsSubscribers()
        {
            var changes = new List<ListChangedEventArgs<Sms>>();
            Client.SmsListChanged += (sender, e) => { lock (changes) changes.Add(e); };
            // One SMS added to group 5 raises one event.
            var added = Client.AddSmsListToGroup(5, new List<Sms> { new Sms(0, null, null, null, "mobile", "NL", "nl", 5, null, "31612345678", null) });
            Assert.Equal("31612345678", added.Single().PhoneNumber);
            WaitUntil(() => changes.Count == 1);

            added[0].PhoneNumber = "31687654321";
            // UpdateSms returns the updated SMS, so its number can be checked directly.
            Assert.Equal("31687654321", Client.UpdateSms(added[0]).PhoneNumber);
            Assert.Equal("31687654321", Client.GetSmsListByGroupIdList(new List<int> { 5 }, 0, 10).Single().PhoneNumber);
            Assert.NotNull(Client.BaseOutgoingMessagesClient.AddSmsToGroup(new Sms(0, null, null, null, "spare", "NL", "nl", 5, null, "31611111111", null)));
            // Two child nodes are expected: the updated SMS plus the spare one just added. They
            // are counted on the raw answer element rather than on parsed objects.
            Assert.Equal(2, Client.BaseOutgoingMessagesClient.GetSmsList(null).GetMessageElement().ChildNodes.Count);
            Assert.True(Client.DeleteSmsList(new List<int> { added[0].Id }));
            // Waits for any deletion event rather than a fixed count.
            WaitUntil(() => changes.Any(c => c.ListChangedType == ListChangedType.ItemDeleted));

            var sms = new Sms(0, null, null, null, "new", "NL", "nl", 0, null, "31622222222", null);
            // The same alias, URL, keyword and numbers are used by each of the four facade calls
            // that follow.
            Assert.True(Subscriptions.AddSmsToConfirm(42, sms, "http://127.0.0.1/confirm", "JOIN", 3, 9));
            Assert.True(Subscriptions.ConfirmSms("31622222222", "JOIN", "http://127.0.0.1/confirm", 3, 9));
            Assert.True(Subscriptions.AddSmsToGroup(42, sms, "http://127.0.0.1/confirm", 3, 9));
            Assert.True(Subscriptions.DeleteSmsByGroupAliasAndPhoneNumber(new List<int> { 42 }, "31622222222", "http://127.0.0.1/confirm", 3, 9));
        }

        [Fact]
        public void SmartphonesAndTheirLocations()
        {
            var phone = new Smartphone(SmartphoneKind.Iphone, "uid-1", "dev", "phone", "app", "1.0", new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            var added = Client.AddSmartphoneListToGroups(new List<Smartphone> { phone }, new List<int> { 5 });
            Assert.Equal("uid-1", added.Single().UniqueIdentifier);
            // An Id above zero shows that the server assigned one.
            Assert.True(added[0].Id > 0);
            added[0].DeviceName = "renamed";
            // UpdateSmartphone returns a list, here holding the one renamed phone.
            Assert.Equal("renamed", Client.UpdateSmartphone(added[0]).Single().DeviceName);
            Assert.Equal("renamed", Client.GetSmartphoneListByGroupIdList(new List<int> { 5 }).Single().DeviceName);
            // The phone is removed from group 5 only; its Id still finds its location below.
            Assert.True(Client.RemoveSmartphoneListFromGroup(new List<int> { added[0].Id }, 5));

            var locations = new LocationList();
            locations.AddLocation(52.1, 4.3, 100.0, "home");
            locations.SetKind(OutputType.Smartphone);
            // The location is stored by the unique identifier and read back by kind and smartphone
            // id. The name and latitude must match what was added.
            Assert.NotNull(Client.BaseOutgoingMessagesClient.UpdateSmartphoneGisInformation("uid-1", locations));
            var gis = Client.GetGisInformationObjectListByKind(OutputType.Smartphone, new List<int> { added[0].Id }).Single();
            Assert.Equal("home", gis.Name);
            Assert.Equal(52.1, gis.Latitude);
        }

        [Fact]
        public void SmartphoneAppsFollowTheirListChanges()
        {
            var changes = new List<ListChangedEventArgs<SmartphoneApp>>();
            Client.SmartphoneAppListChanged += (sender, e) => { lock (changes) changes.Add(e); };
            Assert.True(Client.CreateSmartphoneApp(new SmartphoneApp(0, 11, "alerts", "cert", "pw", "key", "sid", "crypt", "app.alerts")));
            // The create raises the first event, and the app is taken from that event's List, not
            // from a query.
            WaitUntil(() => changes.Count == 1);
            var app = changes[0].List.Single();
            Assert.Equal("app.alerts", app.UniqueAppName);
            app.Name = "warnings";
            Assert.True(Client.UpdateSmartphoneApp(app));
            Assert.Equal("warnings", Client.GetSmartphoneApps(null).Single().Name);
            Assert.True(Client.DeleteSmartphoneApp(new List<int> { app.Id }));
            // The update and the delete each raise an event, three in all.
            WaitUntil(() => changes.Count == 3);
            Assert.Empty(Client.GetSmartphoneApps(new List<int> { app.Id }));
        }

        [Fact]
        public void SocialMediaAppsAndAccounts()
        {
            var listsChanged = new List<Type>();
            // ListChanged carries the Type of the list that changed.
            Client.ListChanged += (sender, e) => listsChanged.Add(e.Item);
            var app = Client.CreateSocialMediaApp(new SocialMediaApp(0, "tweets", "ck", "cs", "app.tweets"));
            // Single requires exactly one event, raised by the create and typed as SocialMediaApp.
            Assert.Equal(typeof(SocialMediaApp), listsChanged.Single());
            Assert.Equal(1, app.Id);
            // The SocialMediaApps property holds the created app without a Get call, and it
            // reflects the update.
            Assert.Equal("tweets", Client.SocialMediaApps.Single().Name);
            app.Name = "alerts";
            Assert.Equal("alerts", Client.UpdateSocialMediaApp(app).Name);
            Assert.Equal("alerts", Client.GetSocialMediaApps(null).Single().Name);
            Assert.Equal("alerts", Client.SocialMediaApps.Single().Name);

            var account = new SocialMediaAccount(0, null, null, null, "feed", "NL", "nl", SocialMediaKind.Twitter, "token", "secret", new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), "alerts");
            var added = Client.AddSocialMediaAccountListToGroups(new List<SocialMediaAccount> { account }, new List<int> { 5 });
            Assert.Equal("token", added.Single().AccessToken);
            added[0].AccessToken = "new token";
            // UpdateSocialMediaAccounts takes and returns a list; the new token is also read back
            // by group 5.
            Assert.Equal("new token", Client.UpdateSocialMediaAccounts(added).Single().AccessToken);
            Assert.Equal("new token", Client.GetSocialMediaAccountListByGroupIdList(new List<int> { 5 }, null, null).Single().AccessToken);
            Assert.True(Client.RemoveSocialMediaAccountListFromGroup(new List<int> { added[0].Id }, 5));
            // The account is added again through the outgoing client by app name, to group 6.
            Assert.NotNull(Client.BaseOutgoingMessagesClient.AddSocialMediaAccountToGroup(account, "alerts", new List<int> { 6 }));

            Assert.True(Client.DeleteSocialMediaApp(new List<int> { app.Id }));
            // Deleting the app empties the SocialMediaApps property.
            Assert.Empty(Client.SocialMediaApps);
        }

        [Fact]
        public void DomainEmailSettings()
        {
            var settings = new DomainEmailSettings(0, "north", "NL", "nl", new EmailSettings { Template = "alert.html", SubjectPrefix = "[ASE]" }, null, null);
            var created = Client.CreateDomainEmailSettings(settings);
            // The first settings created get Id 1, and DomainEmailSettingsList holds them without
            // a query.
            Assert.Equal(1, created.Id);
            Assert.Equal("alert.html", Client.DomainEmailSettingsList.Single().AlertEmailSettings.Template);
            created.AlertEmailSettings.SubjectPrefix = "[ALERT]";
            Assert.Equal("[ALERT]", Client.UpdateDomainEmailSettings(created).AlertEmailSettings.SubjectPrefix);
            Assert.Equal("[ALERT]", Client.GetDomainEmailSettingsList(null).Single().AlertEmailSettings.SubjectPrefix);
            Assert.True(Client.DeleteDomainEmailSettingsList(new List<int> { 1 }));
            // After the delete, both the property and the query by id 1 are empty.
            Assert.Empty(Client.DomainEmailSettingsList);
            Assert.Empty(Client.GetDomainEmailSettingsList(new List<int> { 1 }));
        }
    }
}
