/*
 * Receives messages raised by a MessageProcessor and turns recognized change notifications into
 * typed events on this client. The constructor subscribes to the processor's MessageReceived event
 * and Dispose removes that subscription, so messages are only handled between those two calls. For
 * each known notification the handler first sends an answer back through the same processor, then
 * parses the payload with the matching message library, and then raises the event. A long list of
 * other message types, and a null type, are dropped with no answer and no event. Any type not
 * listed gets an unknown-message answer, and any exception is logged rather than passed back to
 * the processor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.CommunicationLibrary.MessageLibraries;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.CommonLibrary.Logging;
using AseSms = Cylerio.ASE.DataModel.Sms.Sms;
using AseEmail = Cylerio.ASE.DataModel.Emails.Email;
using AseSmtpServer = Cylerio.ASE.DataModel.Emails.SmtpServer;


namespace Cylerio.ASE.CommunicationLibrary.Incoming
{
    /// <summary>
    ///     Base implementation of <see cref="IIncomingMethodsFacade" />.
    /// </summary>
    [ComVisible(false)]
    // Remark: Base class is not visible to avoid ambiguity in manual generated typelibraries
    public class BaseIncomingMessagesClient : IIncomingMethodsFacade
    {
        /// <summary>
        /// Server id written into every answer built by the message libraries and into the
        /// unknown-message answer. Set once in the constructor. The SmartphoneAppListChanged answer
        /// does not use it; that case takes the incoming message's own ServerId instead.
        /// </summary>
        readonly string _serverId;
        /// <summary>
        /// Used both to receive messages, through the event subscription, and to send answers.
        /// Dispose removes the handler from whichever instance this field holds at that moment, so
        /// it has to be the same processor that was subscribed in the constructor.
        /// </summary>
        protected MessageProcessor _messageProcessor;

        #region Events

        /// <summary>
        /// Occurs when the site list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<Site>> SiteListChanged;

        /// <summary>
        /// Occurs when the domain list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<Domain>> DomainListChanged;

        /// <summary>
        /// Occurs when the group list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<Group>> GroupListChanged;

        /// <summary>
        /// Occurs when the smtp server list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<AseSmtpServer>> SmtpServerListChanged;

        /// <summary>
        /// Occurs when the sms account list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<SmsAccount>> SmsAccountListChanged;

        /// <summary>
        /// Occurs when the email list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<AseEmail>> EmailListChanged;

        /// <summary>
        /// Occurs when the sms list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<AseSms>> SmsListChanged;

        /// <summary>
        /// Raised for SmartphoneAppListChanged messages. Unlike the other list events, its payload
        /// is read through an XML reader and its answer is a StandardAnswerMessage.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<SmartphoneApp>> SmartphoneAppListChanged;

        /// <summary>
        /// Occurs when the ASE server list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<DataModel.Configuration.AseServer>> AseServerListChanged;

        /// <summary>
        /// Occurs when the MS server list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<DataModel.Configuration.MsServer>> MsServerListChanged;

        /// <summary>
        /// Occurs when the template list has changed.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<DataModel.Configuration.Template>> TemplateListChanged;

        /// <summary>
        /// Occurs when the db status has changed.
        /// </summary>
        public event EventHandler<DbStatusEventArgs> DbStatusChanged;

        /// <summary>
        /// Occurs when the complete configuration has changed.
        /// </summary>
        public event EventHandler<ItemChangedEventArgs<DataModel.Configuration.ConfigurationSettings>> ConfigurationSettingsChanged;

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseIncomingMessagesClient" /> class.
        /// </summary>
        /// <param name="messageProcessor">The message processor.</param>
        /// <param name="serverId">The server id.</param>
        public BaseIncomingMessagesClient(MessageProcessor messageProcessor, string serverId)
        {
            // Both fields are assigned before the handler is attached. This way a message raised
            // right after subscription already finds _serverId set. A null messageProcessor makes
            // the subscription line throw a NullReferenceException.
            _messageProcessor = messageProcessor;
            _serverId = serverId;
            _messageProcessor.MessageReceived += MessageProcessor_MessageReceived;
        }

        /// <summary>
        /// Only detaches the handler and does nothing else to the processor. Calling it again is
        /// harmless, because removing a handler that is not attached leaves a C# event unchanged.
        /// </summary>
        public void Dispose()
        {
            _messageProcessor.MessageReceived -= MessageProcessor_MessageReceived;
        }

        #region OnEvents
        /// <summary>
        /// This one is internal while the other raisers are private, so other code in this assembly
        /// can raise DomainListChanged directly without a message arriving.
        /// </summary>
        internal void OnDomainListChanged(ListChangedEventArgs<Domain> e)
        {
            // With no subscriber the event is simply skipped. The sender passed to handlers is
            // always this client, not the message processor.
            if (DomainListChanged != null) DomainListChanged(this, e);
        }

        /// <summary>
        /// Each raiser below follows the same pattern: it skips when no handler is attached and
        /// otherwise calls all handlers synchronously on the current thread. Handlers therefore run
        /// inside ProcessMessage's try block.
        /// </summary>
        private void OnSiteListChanged(ListChangedEventArgs<Site> e)
        {
            if (SiteListChanged != null) SiteListChanged(this, e);
        }
        private void OnGroupListChanged(ListChangedEventArgs<Group> e)
        {
            if (GroupListChanged != null) GroupListChanged(this, e);
        }
        private void OnEmailListChanged(ListChangedEventArgs<AseEmail> e)
        {
            if (EmailListChanged != null) EmailListChanged(this, e);
        }
        private void OnSmsListChanged(ListChangedEventArgs<AseSms> e)
        {
            if (SmsListChanged != null) SmsListChanged(this, e);
        }
        private void OnSmartphoneAppListChanged(ListChangedEventArgs<SmartphoneApp> e)
        {
            if (SmartphoneAppListChanged != null) SmartphoneAppListChanged(this, e);
        }
        private void OnSmtpServerListChanged(ListChangedEventArgs<AseSmtpServer> e)
        {
            if (SmtpServerListChanged != null) SmtpServerListChanged(this, e);
        }
        private void OnSmsAccountListChanged(ListChangedEventArgs<SmsAccount> e)
        {
            if (SmsAccountListChanged != null) SmsAccountListChanged(this, e);
        }
        private void OnAseServerListChanged(ListChangedEventArgs<DataModel.Configuration.AseServer> e)
        {
            if (AseServerListChanged != null) AseServerListChanged(this, e);
        }
        private void OnMsServerListChanged(ListChangedEventArgs<DataModel.Configuration.MsServer> e)
        {
            if (MsServerListChanged != null) MsServerListChanged(this, e);
        }
        private void OnTemplateListChanged(ListChangedEventArgs<DataModel.Configuration.Template> e)
        {
            if (TemplateListChanged != null) TemplateListChanged(this, e);
        }
        /// <summary>
        /// Unlike the list events, this carries a database status value together with a status
        /// text.
        /// </summary>
        private void OnDbStatusChanged(DbStatusEventArgs e)
        {
            if (DbStatusChanged != null) DbStatusChanged(this, e);
        }

        /// <summary>
        /// Carries one complete settings object rather than a list and a change type.
        /// </summary>
        private void OnConfigurationSettingsChanged(ItemChangedEventArgs<DataModel.Configuration.ConfigurationSettings> e)
        {
            if (ConfigurationSettingsChanged != null) ConfigurationSettingsChanged(this, e);
        }
        #endregion

        /// <summary>
        /// Runs on whatever thread the processor raises MessageReceived on. If e.Item is null,
        /// reading its MessageId in ProcessMessage throws inside the try block and is only logged.
        /// </summary>
        private void MessageProcessor_MessageReceived(object sender, Cylerio.CommonLibrary.EventArgsCollection.ItemEventArgs<Message> e)
        {
            ProcessMessage(e.Item);
        }

        /// <summary>
        /// Dispatches on the message type. For handled notifications the order is always: answer,
        /// parse, raise.
        /// </summary>
        private void ProcessMessage(Message message)
        {
            // The try covers sending, parsing and the subscriber calls. No failure in any of them
            // reaches the processor that raised MessageReceived.
            try
            {
                // Each answer is built with the incoming message id so the sender can match it to
                // the notification it sent.
                var messageID = message.MessageId;
                
                // Matching is exact, case-sensitive string comparison. For example,
                // "domainListChanged" does not match the first case and falls through to the
                // unknown-message answer.
                switch (message.MessageType)
                {
                    case "DomainListChanged":
                        {
                            // The answer is sent before the payload is parsed. A parsing failure
                            // below therefore still leaves the sender with a positive answer while
                            // no event is raised.
                            Message answer = DomainMessageLibrary.CreateDomainListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<Domain> domains;
                            ListChangedType type;
                            // Fills both the list and the kind of change from the message element.
                            // The event args pass both on to subscribers unchanged.
                            DomainMessageLibrary.GetDomainListChangedData(message.GetMessageElement(), out domains, out type);
                            OnDomainListChanged(new ListChangedEventArgs<Domain>(domains, type));
                        }
                        break;
                    case "SiteListChanged":
                        {
                            // Same answer, parse and raise sequence as the domain case, using the
                            // site library.
                            Message answer = SiteMessageLibrary.CreateSiteListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<Site> sites;
                            ListChangedType type;
                            SiteMessageLibrary.GetSiteListChangedData(message.GetMessageElement(), out sites, out type);
                            OnSiteListChanged(new ListChangedEventArgs<Site>(sites, type));
                        }
                        break;
                    case "GroupListChanged":
                        {
                            // Same sequence for groups.
                            Message answer = GroupMessageLibrary.CreateGroupListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<Group> groups;
                            ListChangedType type;
                            GroupMessageLibrary.GetGroupListChangedData(message.GetMessageElement(), out groups, out type);
                            OnGroupListChanged(new ListChangedEventArgs<Group>(groups, type));
                        }
                        break;
                    case "SmtpServerListChanged":
                        {
                            // Same sequence for SMTP servers, with the aliased data-model type.
                            Message answer = SmtpServerMessageLibrary.CreateSmtpServerListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<AseSmtpServer> smtpServers;
                            ListChangedType type;
                            SmtpServerMessageLibrary.GetSmtpServerListChangedData(message.GetMessageElement(), out smtpServers, out type);
                            OnSmtpServerListChanged(new ListChangedEventArgs<AseSmtpServer>(smtpServers, type));
                        }
                        break;
                    case "SmsAccountListChanged":
                        {
                            // Same sequence for SMS accounts.
                            Message answer = SmsAccountMessageLibrary.CreateSmsAccountListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<SmsAccount> smsAccounts;
                            ListChangedType type;
                            SmsAccountMessageLibrary.GetSmsAccountListChangedData(message.GetMessageElement(), out smsAccounts, out type);
                            OnSmsAccountListChanged(new ListChangedEventArgs<SmsAccount>(smsAccounts, type));
                        }
                        break;
                    case "EmailListChanged":
                        {
                            // Same sequence for emails, using the aliased email type.
                            Message answer = EmailMessageLibrary.CreateEmailListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<AseEmail> emails;
                            ListChangedType type;
                            EmailMessageLibrary.GetEmailListChangedData(message.GetMessageElement(), out emails, out type);
                            OnEmailListChanged(new ListChangedEventArgs<AseEmail>(emails, type));
                        }
                        break;
                    case "SmsListChanged":
                        {
                            // Same sequence for SMS entries, using the aliased SMS type.
                            Message answer = SmsMessageLibrary.CreateSmsListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<AseSms> smss;
                            ListChangedType type;
                            SmsMessageLibrary.GetSmsListChangedData(message.GetMessageElement(), out smss, out type);
                            OnSmsListChanged(new ListChangedEventArgs<AseSms>(smss, type));
                        }
                        break;
                    // The wire name uses upper-case "ASE" while the event is AseServerListChanged.
                    // A sender must use exactly this casing, or the message gets the
                    // unknown-message answer instead.
                    case "ASEServerListChanged":
                        {
                            Message answer = AseServerMessageLibrary.CreateAseServerListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<DataModel.Configuration.AseServer> aseServers;
                            ListChangedType type;
                            AseServerMessageLibrary.GetAseServerListChangedData(message.GetMessageElement(), out aseServers, out type);
                            OnAseServerListChanged(new ListChangedEventArgs<DataModel.Configuration.AseServer>(aseServers, type));
                        }
                        break;
                    // Same casing rule: the wire name is "MSServerListChanged", not the spelling
                    // of the event name.
                    case "MSServerListChanged":
                        {
                            Message answer = MsServerMessageLibrary.CreateMsServerListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<DataModel.Configuration.MsServer> msServers;
                            ListChangedType type;
                            MsServerMessageLibrary.GetMsServerListChangedData(message.GetMessageElement(), out msServers, out type);
                            OnMsServerListChanged(new ListChangedEventArgs<DataModel.Configuration.MsServer>(msServers, type));
                        }
                        break;
                    case "TemplateListChanged":
                        {
                            Message answer = TemplateMessageLibrary.CreateTemplateListChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            List<DataModel.Configuration.Template> templates;
                            ListChangedType type;
                            TemplateMessageLibrary.GetTemplateListChangedData(message.GetMessageElement(), out templates, out type);
                            OnTemplateListChanged(new ListChangedEventArgs<DataModel.Configuration.Template>(templates, type));
                        }
                        break;
                    case "DbStatusChanged":
                        {
                            // Answers like the list cases. The parsed data, though, is a status
                            // value and a text rather than a list and a change type.
                            Message answer = DbMessageLibrary.CreateDbStatusChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            DbStatus dbStatus;
                            string statusMessage;
                            DbMessageLibrary.GetDbStatusChangedData(message.GetMessageElement(), out dbStatus, out statusMessage);
                            OnDbStatusChanged(new DbStatusEventArgs(dbStatus, statusMessage));
                        }
                        break;
                    case "ConfigurationSettingsChanged":
                        {
                            Message answer = ConfigurationMessageLibrary.CreateConfigurationSettingsChangedAnswer(_serverId, messageID);
                            _messageProcessor.Send(answer);

                            DataModel.Configuration.ConfigurationSettings configurationSettings;
                            // Reads from the message's XML reader rather than its message element,
                            // and yields a single settings object.
                            ConfigurationMessageLibrary.GetConfigurationSettingsChangedData(message.GetXmlReader(), out configurationSettings);
                            OnConfigurationSettingsChanged(new ItemChangedEventArgs<DataModel.Configuration.ConfigurationSettings>(configurationSettings));
                        }
                        break;

                    case "SmartphoneAppListChanged":
                        {
                            // The answer is a StandardAnswerMessage echoing the incoming message's
                            // ServerId and MessageType. It is not built by a library factory with
                            // this client's _serverId as the other cases are.
                            var answer = new StandardAnswerMessage(message.ServerId, messageID, message.MessageType);
                            _messageProcessor.Send(answer);

                            List<SmartphoneApp> smartphoneApps;
                            ListChangedType type;
                            // Parsed from the XML reader, like the configuration settings case,
                            // into a list and a change type.
                            SmartphoneAppMessageLibrary.GetSmartphoneAppListChangedData(message.GetXmlReader(), out smartphoneApps, out type);
                            OnSmartphoneAppListChanged(new ListChangedEventArgs<SmartphoneApp>(smartphoneApps, type));
                        }
                        break;
                    // A null type and every type listed down to the break are dropped. No answer
                    // is sent and no event is raised. A new notification type must get its own
                    // case above, or it falls to the default branch and its sender receives an
                    // unknown-message answer.
                    case null:
                    case "StatusRequest":
                    case "Alert":
                    case "GetStatus":
                    case "ASSiteListChanged":
                    case "SynchronizeWithMS":
                    case "DeleteAllAlerts":
                    case "AddGisInformationToAlert":
                    case "CreateDomain":
                    case "DeleteDomain":
                    case "UpdateDomain":
                    case "GetDomains":
                    case "GetSites":
                    case "GetSitesBySiteIds":
                    case "CreateSite":
                    case "UpdateSite":
                    case "DeleteSite":
                    case "GetAvailableSites":
                    case "GetGroups":
                    case "GetGroupsByMsDomainIds":
                    case "GetGroupsByMsSiteIds":
                    case "CreateGroup":
                    case "CreateGroupAndAddToSiteByMsSiteId":
                    case "UpdateGroup":
                    case "DeleteGroup":
                    case "GetAvailableGroups":
                    case "GetAvailableGroupsByMsSiteId":
                    case "AddGroupsToSite":
                    case "AddGroupsToSiteByMsSiteIds":
                    case "RemoveGroupsFromSite":
                    case "RemoveGroupsFromSiteByMsSiteIds":
                    case "GetSmtpServers":
                    case "CreateSmtpServer":
                    case "UpdateSmtpServer":
                    case "DeleteSmtpServer":
                    case "GetAvailableSmtpServers":
                    case "AddSmtpServersToSite":
                    case "RemoveSmtpServersFromSite":
                    case "ConfirmEmail":
                    case "AddEmailToConfirm":
                    case "AddEmailToGroupByAliasTag":
                    case "AddEmailListToGroup":
                    case "AddEmailToSite":
                    case "DeleteEmails":
                    case "DeleteEmailByGroupAliasesAndEmailAddress":
                    case "DeleteEmailBySiteId":
                    case "DeleteEmailByGroupIdsAndEmailAddress":
                    case "UpdateEmail":
                    case "GetEmailsFromSite":
                    case "GetEmailListByGroupIdList":
                    case "ConfirmSms":
                    case "AddSmsToConfirm":
                    case "AddSmsToGroupByAlias":
                    case "AddSmsListToGroup":
                    case "AddSmsToSite":
                    case "DeleteSmsByGroupAliasAndPhoneNumber":
                    case "DeleteSmsList":
                    case "DeleteSmsBySiteId":
                    case "UpdateSms":
                    case "DeleteSmsListByGroupIdAndPhoneNumber":
                    case "UpdateSmsListByGroupIdAndPhoneNumber":
                    case "GetSmsListFromSite":
                    case "GetSmsListByGroupIdList":
                    case "GetSmsAccounts":
                    case "GetSmsAccountsByMsDomainId":
                    case "CreateSmsAccount":
                    case "UpdateSmsAccount":
                    case "DeleteSmsAccount":
                    case "CreateASEServer":
                    case "DeleteASEServers":
                    case "UpdateASEServers":
                    case "GetASEServers":
                    case "GetASEServersByName":
                    case "GetAvailableASEServers":
                    case "CreateBackupASEServer":
                    case "CreateBackupASEServers":
                    case "DeleteBackupASEServers":
                    case "DeleteBackupASEServersByASEServers":
                    case "DeleteBackupASEServersByBackupASEServers":
                    case "UpdateBackupASEServers":
                    case "GetBackupASEServers":
                    case "AddMSServersToASEServer":
                    case "RemoveMSServersFromASEServers":
                    case "RemoveMSServersFromASEServersByASEServers":
                    case "RemoveMSServersFromASEServersByMSServer":
                    case "UpdateASEServersMSServersIndexes":
                    case "AddTemplatesToASEServer":
                    case "RemoveTemplatesFromASEServers":
                    case "RemoveTemplatesFromASEServersByASEServers":
                    case "RemoveTemplatesFromASEServersByMSServers":
                    case "CreateMSServer":
                    case "DeleteMSServers":
                    case "UpdateMSServer":
                    case "GetMSServers":
                    case "GetAvailableMSServers":
                    case "GetMSServersByASEServers":
                    case "CreateTemplate":
                    case "DeleteTemplates":
                    case "UpdateTemplate":
                    case "GetTemplates":
                    case "GetAvailableTemplatesTag":
                    case "GetTemplatesByASEServersTag":
                    case "GetEvents":
                    case "DeleteAllEvents":
                    case "CreateDb":
                    case "GetDbStatus":
                    case "GetConfigurationSettings":
                    case "UpdateConfigurationSettings":
                    case "GetDatabaseConnectionSettings":
                    case "UpdateDatabaseConnectionSettings":
                    case "GetGisSettings":
                    case "UpdateGisSettings":
                    case "GetASEVersion":
                    case "GetAseStatuses":
                    case "AddSmartphoneListToGroups":
                    case "AddSmartphoneToGroup":
                    case "UpdateSmartphoneToSite":
                    case "RemoveSmartphoneListFromGroup":
                    case "DeleteSmartphone":
                    case "GetSmartphoneListByGroupIdList":
                    case "UpdateSmartphoneGISInformation":
                    case "UpdateSmartphone":
                    case "CreateSmartphoneApp":
                    case "DeleteSmartphoneApps":
                    case "GetSmartphoneAppList":
                    case "UpdateSmartphoneApp":
                    case "CreateSocialMediaApp":
                    case "DeleteSocialMediaApps":
                    case "GetSocialMediaAppList":
                    case "UpdateSocialMediaApp":
                    case "AddSocialMediaAccountListToGroups":
                    case "GetSocialMediaAccountListByGroupIdList":
                    case "RemoveSocialMediaAccountListFromGroup":
                    case "UpdateSocialMediaAccount":
                    case "UpdateSocialMediaAccountToSite":
                    case "GetGisInformationObjectListByKind":
                    case "CreateDomainEmailSettings":
                    case "DeleteDomainEmailSettingsList":
                    case "GetDomainEmailSettingsList":
                    case "UpdateDomainEmailSettings":
                    case "GetSitesByMsDomainIds":
                    case "GetSitesByMsSiteIds":
                    case "GetMsStructure":
                    case "GetAvailableDomains":
                    case "GetNumberOfDevicesByGisInformation":
                    case "GetProxySettings":
                    case "GetAuthenticationSettings":
                    // These two look like change notifications too, but they share the ignored
                    // group. Senders get no answer and subscribers hear nothing.
                    case "ProxySettingsChanged":
                    case "AuthenticationSettingsChanged":
                    case "GetEmailList":
                    case "AddEmailToGroupTag":
                    case "AddSocialMediaAccountToGroup":
                    case "GetSmartphone":
                    // Plain message traffic such as "Message", "GetMessage" and "EmailMessage" is
                    // dropped here as well.
                    case "Message":
                    case "GetMessage":
                    case "EmailMessage":
                    case "AddSmsToGroup":
                    case "GetSmsList":
                        // Leaves the switch without sending anything. Senders of these types get
                        // no reply from this client at all.
                        break;
                    default:
                        // Every type not named in any case gets this answer, built with this
                        // client's _serverId and the incoming message id.
                        Message unknownAnswer = Message.CreateUnknownMessageAnswer(_serverId, messageID);
                        _messageProcessor.Send(unknownAnswer);
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors from Send, from parsing or from a subscriber end up here and are only
                // logged. A throwing subscriber also stops the remaining subscribers of that
                // event, because a multicast delegate stops at the first exception.
                Logger.LogException(e);
            }
        }
    }
}
