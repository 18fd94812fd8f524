using System.Collections.Generic;
using System.Linq;
using Cylerio.ASE.CommunicationLibrary.Tests.Alerts;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Alerts.Location;
using Message = Cylerio.ASE.DataModel.Communication.Message;
using Xunit;
using AlertMessage = Cylerio.ASE.DataModel.Alerts.Message;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Clients
{
    /// <summary>J18 end to end: each alert call is answered under its own MessageId</summary>
    public class AlertClientTests : ClientTestBase
    {
        /// <summary>
        /// Fails the test on a null answer before parsing it; otherwise gives the message type of
        /// the answer.
        /// </summary>
        private static string AnswerName(string answer)
        {
            Assert.NotNull(answer);
            return new Message(answer).MessageType;
        }

        [Fact]
        public void AlertsMessagesAndEmailMessages()
        {
            var outgoing = Client.BaseOutgoingMessagesClient;
            Assert.Equal("Alert", AnswerName(outgoing.SetAlert(AlertMessageTests.NewAlert())));
            Assert.Equal("GetStatus", AnswerName(outgoing.GetAlertStatus("A-1")));
            Assert.Equal("GetMessage", AnswerName(outgoing.GetMessage("A-1", "sms")));
            Assert.Equal("AddGisInformationToAlert", AnswerName(outgoing.AddGisInformationToAlert("A-1", new Gis(true))));

            var list = new MessageList();
            list.AddMessage(new AlertMessage(5, "M-1", 3, MessageType.Sms));
            Assert.Equal("Message", AnswerName(outgoing.SetMessage(list)));
            Assert.Equal("Message", AnswerName(outgoing.GetPreview(new AlertMessage(5, "M-2", 3, MessageType.Email))));
            // An empty MessageList is answered with Failed in the root's Result element instead of
            // a Message answer.
            Assert.Equal("Failed", new Message(outgoing.SetMessage(new MessageList())).GetRootElement()["Result"].InnerText);

            var emailMessage = new EmailMessage("E-1", 3, ProgramType.MS);
            emailMessage.AddLanguageItem("NL", "nl", "Onderwerp", "Tekst");
            Assert.Equal("EmailMessage", AnswerName(outgoing.SetEmailMessage(emailMessage)));
            // DeleteAllAlerts is called both on the outgoing messages client and on the client
            // itself, and both calls must return true.
            Assert.True(outgoing.DeleteAllAlerts());
            Assert.True(Client.DeleteAllAlerts());
        }
    }
}
