/*
 * Checks the alert message library in both directions, and the composing of an alert's outputs.
 * Most tests build an object, write it with a Create…Message method, read it back with the
 * matching Get…Data method, either through Wire's ReaderOf or from a parsed Message's element, and
 * compare the fields. NewAlert and NewGis supply the shared fixtures, and AssertGis checks the Gis
 * values that NewGis sets. Each test calls Build…Messages before reading with Get…Message, and
 * ParseOutputs rebuilds those texts on a copy from its Output strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.CommunicationLibrary.MessageLibraries;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Alerts.Content;
using Cylerio.ASE.DataModel.Alerts.Location;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.Smartphones;
using Xunit;
using static Cylerio.ASE.CommunicationLibrary.Tests.Wire;
using Message = Cylerio.ASE.DataModel.Communication.Message;
using AlertMessage = Cylerio.ASE.DataModel.Alerts.Message;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Alerts
{
    /// <summary>J18: both halves of the alert messages. J19: composing an alert's outputs.</summary>
    public class AlertMessageTests
    {
        /// <summary>
        /// The values set here are the ones AssertGis expects after a round trip, so a change to
        /// one must go with the other; the circle's longitude 4.3 is not checked there.
        /// </summary>
        private static Gis NewGis()
        {
            var gis = new Gis(true);
            IArea area = gis.CreateArea("harbour");
            area.SetCircle(52.1, 4.3, 500);
            area.AddPolygonCoordinate(52.0, 4.0);
            area.AddPolygonCoordinate(52.2, 4.4);
            gis.AddArea(area);
            return gis;
        }

        internal static Alert NewAlert()
        {
            var alert = new Alert(5, "A-1");
            alert.AddSite(1, true, true, false, false);
            alert.AddSite(2, false, true, true, false);
            foreach (var codes in new[] { new[] { "NL", "nl", "Storm" }, new[] { "GB", "en", "Gale" } })
            {
                var item = (AlertLanguageItem)alert.CreateLanguageItem(codes[0], codes[1]);
                // The last argument names the body kind. The SMS and e-mail texts come from the
                // Common body, while a Smartphone body, as in AnAlertComposesItsOutputs, changes
                // only the push message.
                item.SetAlertBody(item.CreateAlertBody(codes[2], "http://127.0.0.1/alert", "Stay inside", null), "Common");
                alert.AddLanguageItem(item);
            }
            alert.SetGisInformation(NewGis());
            return alert;
        }

        private static void AssertGis(Gis gis)
        {
            Assert.True(gis.IncludeNoGis);
            // Single fails the test if the round trip dropped the area or duplicated it.
            var area = gis.AreaList.Single();
            Assert.Equal("harbour", area.Description);
            Assert.Equal(500, area.Circle.Radius);
            Assert.Equal(52.1, area.Circle.Coordinate.Latitude);
            Assert.Equal(new[] { 4.0, 4.4 }, area.Polygon.Points.Select(p => p.Longitude));
        }

        [Fact]
        public void AnAlertWithSitesLanguageItemsAndGisCrosses()
        {
            List<Alert> alerts;
            // ReaderOf turns the written message into the reader that GetCreateAlertData takes,
            // and the alerts come back through the out list, here with exactly one entry.
            AlertMessageLibrary.GetCreateAlertData(ReaderOf(AlertMessageLibrary.CreateAlertMessage("gui", "1", NewAlert())), out alerts);
            var alert = alerts.Single();
            Assert.Equal("A-1", alert.MessageId);
            Assert.Equal(5, alert.MsDomainId);
            Assert.Equal(new[] { 1, 2 }, alert.AlertSiteList.Select(s => s.ID));
            Assert.True(alert.AlertSiteList[1].SendSmartphone);
            AssertGis(alert.GisItem);
            // an element right after the Gis element is read too
            var reordered = new Alert { XmlSource = "<Alert Id=\"A-2\">" + alert.GisItemXml + "<SmsAccountFrom>ASE</SmsAccountFrom></Alert>" };
            AssertGis(reordered.GisItem);
            Assert.Equal("ASE", reordered.SmsAccountFrom);
            alert.BuildSmsMessages();
            Assert.Equal("Storm Stay inside http://127.0.0.1/alert", alert.GetSmsMessage("NL", "nl"));
            Assert.Equal("Gale Stay inside http://127.0.0.1/alert", alert.GetSmsMessage("GB", "en"));
        }

        [Fact]
        public void AMessageKeepsBothLanguageItemsAndItsGis()
        {
            // The arguments M-1, 3 and Sms are read back below as MessageId, SiteId and Kind; the
            // 5 is not checked.
            var message = new AlertMessage(5, "M-1", 3, MessageType.Sms);
            foreach (var codes in new[] { new[] { "NL", "nl" }, new[] { "GB", "en" } })
            {
                var item = (MessageLanguageItem)message.CreateLanguageItem(codes[0], codes[1]);
                // Title, an empty second field and Text give the SMS Title nl Text, so the empty
                // field adds no extra space.
                item.MessageBodyItemList.Add(new MessageBodyItem("Title " + codes[1], "", "Text", DateTime.MinValue, null));
                message.AddLanguageItem(item);
            }
            message.SetGisInformation(NewGis());
            var list = new MessageList();
            list.AddMessage(message);

            List<AlertMessage> messages;
            AlertMessageLibrary.GetCreateMessageData(ReaderOf(AlertMessageLibrary.CreateMessageMessage("gui", "1", list)), out messages);
            var read = messages.Single();
            Assert.Equal(new object[] { "M-1", 3, MessageType.Sms }, new object[] { read.MessageId, read.SiteId, read.Kind });
            AssertGis(read.GisItem);
            read.BuildSmsMessages();
            Assert.Equal("Title nl Text", read.GetSmsMessage("NL", "nl"));
            Assert.Equal("Title en Text", read.GetSmsMessage("GB", "en"));
        }

        [Fact]
        public void AnEmailMessageCrosses()
        {
            var emailMessage = new EmailMessage("E-1", 3, ProgramType.MS);
            emailMessage.AddLanguageItem("NL", "nl", "Onderwerp", "<p>Tekst</p>");
            EmailMessage read;
            AlertMessageLibrary.GetCreateEmailMessageData(ReaderOf(AlertMessageLibrary.CreateEmailMessageMessage("gui", "1", emailMessage)), out read);
            Assert.Equal(new object[] { "E-1", 3, ProgramType.MS }, new object[] { read.MessageId, read.SiteId, read.Program });
            // Writing the read message back out shows that subject and body survived; the body's
            // tags are expected unescaped in the written XML.
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb)) read.SerializeObject(writer);
            Assert.Contains("<Subject>Onderwerp</Subject>", sb.ToString());
            Assert.Contains("<p>Tekst</p>", sb.ToString());
        }

        [Fact]
        public void StatusMessageAndGisRequests()
        {
            string id;
            // Status requests are read from the message element of a parsed Message, not through
            // ReaderOf.
            AlertMessageLibrary.GetGetStatusData(new Message(AlertMessageLibrary.CreateGetStatusMessage("gui", "1", "A-1").XmlMessage).GetMessageElement(), out id);
            Assert.Equal("A-1", id);
            var alert = NewAlert();
            // Send 2, Failed 1 and Total 3 come out under the SendSms, ErrorSms and TotalSms tags,
            // and StopAlert makes the current status Completed.
            alert.CountOfSms = new CountOfOutputs { Send = 2, Failed = 1, Total = 3 };
            alert.StopAlert();
            var status = new Message(AlertMessageLibrary.CreateGetStatusAnswer("ase", "1", AnswerResult.Ok, null, alert).XmlMessage).GetMessageElement();
            Assert.Equal("Completed", status[TagLibrary.CurrentStatusTag].InnerText);
            Assert.Equal("2", status[TagLibrary.SendSmsTag].InnerText);
            Assert.Equal("1", status[TagLibrary.ErrorSmsTag].InnerText);
            Assert.Equal("3", status[TagLibrary.TotalSmsTag].InnerText);

            OutputType kind;
            AlertMessageLibrary.GetGetMessageData(new Message(AlertMessageLibrary.CreateGetMessageMessage("gui", "2", "A-1", OutputType.Sms).XmlMessage).GetMessageElement(), out id, out kind);
            Assert.Equal("A-1", id);
            Assert.Equal(OutputType.Sms, kind);
            // The last argument is raw XML placed inside the answer's Message element, which is
            // why Text can be indexed as a child.
            var answer = new Message(AlertMessageLibrary.CreateGetMessageAnswer("ase", "2", AnswerResult.Ok, null, "A-1", "<Text>storm</Text>").XmlMessage).GetMessageElement();
            Assert.Equal("storm", answer["Message"]["Text"].InnerText);

            string alertId, gisXml;
            // The Gis comes back as XML text, and Gis.Deserialize must turn it into the same
            // values that NewGis set.
            AlertMessageLibrary.GetCreateAddGisInformationToAlertData(ReaderOf(AlertMessageLibrary.CreateAddGisInformationToAlertMessage("gui", "3", "A-1", NewGis())), out alertId, out gisXml);
            Assert.Equal("A-1", alertId);
            AssertGis(Gis.Deserialize(XmlReader.Create(new StringReader(gisXml))));

            // This overload takes an alert message that is already written and restamps it for gui
            // with the id new-id; only the id is checked.
            var resent = AlertMessageLibrary.CreateAlertMessage(AlertMessageLibrary.CreateAlertMessage("old", "old-id", alert).XmlMessage, "gui", "new-id");
            Assert.Equal("new-id", new Message(resent.XmlMessage).MessageId);
            Assert.Equal(AlertMessageLibrary.DeleteAllAlertsTag, new Message(AlertMessageLibrary.CreateDeleteAllAlertsMessage("gui", "4").XmlMessage).MessageType);
        }

        [Fact]
        public void AnAlertComposesItsOutputs()
        {
            // A fresh folder under the temporary path holds the template, and the installation
            // path is set to that folder, so the Template setting that starts with
            // InstallationPathKeyword finds alert.html there.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The block markers vanish from the output, ##title## and ##link## are filled in, and
            // ##description:10## turns Stay inside into Stay and Drinnen bleiben, bitte sehr into
            // Drinnen.
            File.WriteAllText(Path.Combine(folder, "alert.html"), "<html>##begin_block##<h1>##title##</h1><p>##description:10##</p><a>##link##</a>##end_block##</html>");
            var configuration = new ConfigurationSettings();
            configuration.GlobalSettings.InstallationPath = folder;
            // The prefix [ASE] and the alert title are joined with a space into the subject [ASE]
            // Storm.
            var domainSettings = new List<DomainEmailSettings>
            {
                new DomainEmailSettings(1, "nl", "NL", "nl", new EmailSettings { Template = Constants.InstallationPathKeyword + "/alert.html", SubjectPrefix = "[ASE]" }, null, null)
            };

            var alert = NewAlert();
            // Built directly with an initializer and with no link, so ##link## stays as written in
            // the German e-mail.
            var item = new AlertLanguageItem { CountryCode = "DE", LanguageCode = "de" };
            item.SetAlertBody(item.CreateAlertBody("Sturm", "", "Drinnen bleiben, bitte sehr", null), "Common");
            // SetAlertBody returns true for the Smartphone kind. Its body, Kurz Drinnen, is what
            // the Android message for DE uses, while the SMS and the e-mail for DE still use the
            // Common body.
            Assert.True(item.SetAlertBody(item.CreateAlertBody("Kurz", "", "Drinnen", null), "Smartphone"));
            alert.AddLanguageItem(item);
            alert.BuildSmsMessages();
            alert.BuildEmailMessages(domainSettings, 1, configuration);
            // With DefaultBadgeEnabled the iPhone payload carries badge 1, and the push texts join
            // title and text without the link.
            alert.BuildSmartphoneMessages(new SmartphoneConfigSettings { DefaultBadgeEnabled = true });

            Assert.Equal("Sturm Drinnen bleiben, bitte sehr", alert.GetSmsMessage("DE", "de"));
            var mail = alert.GetEmailMessage("NL", "nl");
            Assert.Equal("[ASE] Storm", mail.Subject);
            Assert.Equal("<html><h1>Storm</h1><p>Stay</p><a>http://127.0.0.1/alert</a></html>", mail.Body);
            Assert.Equal("<html><h1>Sturm</h1><p>Drinnen</p><a>##link##</a></html>", alert.GetEmailMessage("DE", "de").Body);
            Assert.Equal("{\"aps\":{\"alert\":\"Gale Stay inside\",\"badge\":1}}", alert.GetSmartphoneMessage("GB", "en", SmartphoneKind.Iphone));
            Assert.Equal("{\"data\":{\"body\":\"Storm Stay inside\"}}", alert.GetSmartphoneMessage("NL", "nl", SmartphoneKind.Android));
            Assert.Equal("{\"data\":{\"body\":\"Kurz Drinnen\"}}", alert.GetSmartphoneMessage("DE", "de", SmartphoneKind.Android));

            // the outputs cross to another copy of the alert and are parsed back into its language items
            List<Alert> copies;
            AlertMessageLibrary.GetCreateAlertData(ReaderOf(AlertMessageLibrary.CreateAlertMessage("gui", "1", alert)), out copies);
            var copy = copies.Single();
            // The copy read from the written alert gets the original's output strings, and
            // ParseOutputs must rebuild the same SMS, e-mail and push texts from them.
            copy.OutputSms = alert.OutputSms;
            copy.OutputEmail = alert.OutputEmail;
            copy.OutputSmartphone = alert.OutputSmartphone;
            copy.ParseOutputs();
            Assert.Equal("Gale Stay inside http://127.0.0.1/alert", copy.GetSmsMessage("GB", "en"));
            Assert.Equal(mail.Body, copy.GetEmailMessage("NL", "nl").Body);
            Assert.Equal(alert.GetSmartphoneMessage("NL", "nl", SmartphoneKind.Android), copy.GetSmartphoneMessage("NL", "nl", SmartphoneKind.Android));

            // a later language item without an output takes none of the earlier item's
            AlertMessageLibrary.GetCreateAlertData(ReaderOf(AlertMessageLibrary.CreateAlertMessage("gui", "2", NewAlert())), out copies);
            // An output string is a LanguageItems list; each item names its country and language
            // codes and carries its text as Base64 of UTF-8 bytes, here Storm.
            copies[0].OutputSms = "<LanguageItems><LanguageItem><CountryCode>NL</CountryCode><LanguageCode>nl</LanguageCode><Output>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Storm")) +
                                  "</Output></LanguageItem><LanguageItem><CountryCode>GB</CountryCode><LanguageCode>en</LanguageCode></LanguageItem></LanguageItems>";
            copies[0].ParseOutputs();
            Assert.Equal("Storm", copies[0].GetSmsMessage("NL", "nl"));
            Assert.Null(copies[0].GetSmsMessage("GB", "en"));

            // an e-mail message composes each language's e-mail with the mail settings' subject prefix
            var emailMessage = new EmailMessage("EM-1", 3, ProgramType.AS);
            emailMessage.AddLanguageItem("FR", "fr", "Tempête", "Restez chez vous");
            emailMessage.AddLanguageItem("DE", "de", "Sturm", "Bleiben Sie zu Hause");
            // The only settings given are in the last constructor argument, and their prefix is
            // the one that appears in the subject; the domain id passed is null.
            emailMessage.BuildEmailMessages(new List<DomainEmailSettings>
            {
                new DomainEmailSettings(2, "fr", "FR", "fr", null, null, new EmailSettings { SubjectPrefix = "[Alerte]" }),
                new DomainEmailSettings(3, "de", "DE", "de", null, null, new EmailSettings { SubjectPrefix = "[Warnung]" })
            }, null, configuration);
            var french = emailMessage.GetEmailMessage("FR", "fr");
            Assert.Equal(new[] { "[Alerte] Tempête", "Restez chez vous" }, new[] { french.Subject, french.Body });
            EmailMessage emailCopy;
            // Composed e-mails cross the same way as alert outputs: OutputEmail is copied over,
            // and ParseOutputs restores the German e-mail.
            AlertMessageLibrary.GetCreateEmailMessageData(ReaderOf(AlertMessageLibrary.CreateEmailMessageMessage("gui", "2", emailMessage)), out emailCopy);
            emailCopy.OutputEmail = emailMessage.OutputEmail;
            emailCopy.ParseOutputs();
            var german = emailCopy.GetEmailMessage("DE", "de");
            Assert.Equal(new[] { "[Warnung] Sturm", "Bleiben Sie zu Hause" }, new[] { german.Subject, german.Body });
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheBestMatchingLanguageItemFallsBack()
        {
            var alert = NewAlert();
            alert.BuildSmsMessages();
            Assert.StartsWith("Gale", alert.GetSmsMessage("US", "en"));     // same language
            Assert.StartsWith("Storm", alert.GetSmsMessage("NL", "fy"));    // same country
            // With no country, the language alone picks the GB item.
            Assert.StartsWith("Gale", alert.GetSmsMessage(null, "en"));
            // With neither code given, the result is null rather than an exception.
            Assert.Null(alert.GetSmsMessage(null, null));
            // A code pair that matches no item by country or by language throws
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => alert.GetSmsMessage("FR", "fr"));
        }
    }
}
