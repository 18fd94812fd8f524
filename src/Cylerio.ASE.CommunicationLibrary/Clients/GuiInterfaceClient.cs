/*
 * Wraps the outgoing and incoming message clients inherited from BaseInterfaceClient into one
 * facade for a GUI, with create, read, update and delete calls for domains, sites, groups,
 * contacts, servers, templates, apps and settings. Most calls are synchronous: each loops up to
 * _maxNumberOfTries times, calls Connect when IsConnected is false, and stops at the first reply
 * it accepts. A set of write calls instead queues a MethodObject under _syncObject. A background
 * worker executes those queued items one at a time, so the caller only learns that the request was
 * queued. A second background thread, started by StartConnecting, keeps the connection alive with
 * periodic status requests. Change events are forwarded to the incoming client, while social media
 * apps and domain email settings are also cached locally and merged by SyncList, which raises
 * ListChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Cylerio.ASE.CommonLibrary;
using Cylerio.CommonLibrary.Database;
using Cylerio.CommonLibrary.Logging;
using Cylerio.ASE.DataModel;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.ASE.DataModel.SocialMedia;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.ASE.CommunicationLibrary.Parsers;
using Cylerio.ASE.DataModel.Communication;
using Email = Cylerio.ASE.DataModel.Emails.Email;

namespace Cylerio.ASE.CommunicationLibrary.Clients
{
    using Message = Cylerio.ASE.DataModel.Communication.Message;

    /// <summary>
    /// Marked ComVisible(false) so the type is not exposed to COM clients. Public calls run on the
    /// caller's thread, queued writes run on ProcessDelegatesThread and the keep-alive loop runs on
    /// TcpConnectionThread, so the connection state, the retry count and the caches are reached
    /// from several threads.
    /// </summary>
    [ComVisible(false)]
    public class GuiInterfaceClient : BaseInterfaceClient, IFacade, IIncomingMethodsFacade
    {
        /// <summary>
        /// Pending fire-and-forget requests in arrival order. Public methods enqueue and
        /// ProcessDelegates dequeues, and both touch it only inside lock (_syncObject), because
        /// Queue&lt;T&gt; is not thread-safe on its own.
        /// </summary>
        private readonly Queue<MethodObject> _methodQueue;
        /// <summary>
        /// Guards _methodQueue and nothing else; the retry loops, the caches and SyncList run
        /// without taking this lock.
        /// </summary>
        private readonly object _syncObject;
        /// <summary>
        /// Created in the constructor but only started by StartConnecting; runs
        /// TcpConnectionWorker.
        /// </summary>
        private readonly Thread _tcpConnectionThread;
        /// <summary>
        /// Started at once by the constructor and runs ProcessDelegates until _stopThread is set.
        /// IsBackground lets the process exit without this thread being joined.
        /// </summary>
        private readonly Thread _workerThread;
        /// <summary>
        /// Upper bound on attempts per call, shared by every retry loop and by the queue worker.
        /// The initializer value is replaced by the constructor argument. With zero or a negative
        /// value each loop makes no attempt, so calls return their failure value at once: null,
        /// false or -1.
        /// </summary>
        private int _maxNumberOfTries = 3;
        /// <summary>
        /// Local cache of social media apps, kept in step by SyncList from the Get, Create, Update
        /// and Delete social media calls. SocialMediaApps hands out this same instance.
        /// </summary>
        private List<SocialMediaApp> _socialMediaApps;
        /// <summary>
        /// Local cache of domain email settings, maintained by SyncList from the domain email
        /// settings calls in the same way as _socialMediaApps.
        /// </summary>
        private List<DomainEmailSettings> _domainEmailSettingsList;
        /// <summary>
        /// Loop condition for both background threads. The constructor clears it before any thread
        /// starts, and Dispose sets it again.
        /// </summary>
        private bool _stopThread = true;


        /// <summary>
        /// Builds the caches and the queue, starts the queue worker, and creates the keep-alive
        /// thread without starting it, then hands the endpoints, server id and timeout to
        /// Initialize. The worker is already running while Initialize executes, and the keep-alive
        /// thread waits for StartConnecting.
        /// </summary>
        public GuiInterfaceClient(IPEndPoint[] ipEndPoints, string serverId, int timeOut, int maxNumberOfTries)
        {
            _socialMediaApps = new List<SocialMediaApp>();
            _domainEmailSettingsList = new List<DomainEmailSettings>();
            _maxNumberOfTries = maxNumberOfTries;
            _methodQueue = new Queue<MethodObject>();
            _syncObject = new object();
            // Must be false before the worker starts, otherwise ProcessDelegates would see the
            // initializer value true and return at once.
            _stopThread = false;
            _workerThread = new Thread(ProcessDelegates) { IsBackground = true, Name = "ProcessDelegatesThread" };
            _workerThread.Start();
            // Not started here, so no automatic reconnects or status requests happen until
            // StartConnecting is called.
            _tcpConnectionThread = new Thread(TcpConnectionWorker) { IsBackground = true, Name = "TcpConnectionThread" };
            Initialize(ipEndPoints, false, serverId, timeOut, false);
        }

        /// <summary>
        /// These events store no handlers themselves: add and remove forward to the matching event
        /// on BaseIncomingMessagesClient, so handlers run on whatever thread that client raises
        /// them. If BaseIncomingMessagesClient is null at subscription time the handler is
        /// discarded silently, and a later remove is likewise a no-op.
        /// </summary>
        public event EventHandler<ListChangedEventArgs<Domain>> DomainListChanged
        {
            add {if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.DomainListChanged += value;}
            remove {if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.DomainListChanged -= value;}
        }
        public event EventHandler<ListChangedEventArgs<Site>> SiteListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SiteListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SiteListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<Group>> GroupListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.GroupListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.GroupListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<SmtpServer>> SmtpServerListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmtpServerListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmtpServerListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<SmsAccount>> SmsAccountListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmsAccountListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmsAccountListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<Email>> EmailListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.EmailListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.EmailListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<Sms>> SmsListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmsListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmsListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<SmartphoneApp>> SmartphoneAppListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmartphoneAppListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.SmartphoneAppListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<AseServer>> AseServerListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.AseServerListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.AseServerListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<MsServer>> MsServerListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.MsServerListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.MsServerListChanged -= value; }
        }
        public event EventHandler<ListChangedEventArgs<Template>> TemplateListChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.TemplateListChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.TemplateListChanged -= value; }
        }
        /// <summary>
        /// Forwarded like the list events. GetDbStatus in this class only returns the status to its
        /// caller and does not raise this event.
        /// </summary>
        public event EventHandler<DbStatusEventArgs> DbStatusChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.DbStatusChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.DbStatusChanged -= value; }
        }
        /// <summary>
        /// Settings changes arrive through the incoming client; UpdateConfigurationSettings here
        /// returns only a bool and raises nothing itself.
        /// </summary>
        public event EventHandler<ItemChangedEventArgs<ConfigurationSettings>> ConfigurationSettingsChanged
        {
            add { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.ConfigurationSettingsChanged += value; }
            remove { if (BaseIncomingMessagesClient != null) BaseIncomingMessagesClient.ConfigurationSettingsChanged -= value; }
        }


        /// <summary>
        /// Unlike the forwarded events above, this one belongs to this class. SyncList raises it
        /// after each cache update with typeof(SocialMediaApp) or typeof(DomainEmailSettings), on
        /// the thread that made the public call, so a GUI handler may need to marshal to its UI
        /// thread.
        /// </summary>
        public event EventHandler<ItemChangedEventArgs<Type>> ListChanged;

        /// <summary>
        /// Write-only. Each retry loop reads the field on every iteration, so a new value also
        /// affects loops already running, including the item the worker is processing.
        /// </summary>
        public int MaxNumberOfTries { set { _maxNumberOfTries = value; } }

        /// <summary>
        /// Returns the live cache, not a copy. SyncList changes this same instance in place, so
        /// holders see later updates, and modifying it from another thread during a call races with
        /// SyncList.
        /// </summary>
        public List<SocialMediaApp> SocialMediaApps { get { return _socialMediaApps; } }

        /// <summary>
        /// Live cache instance, maintained by SyncList like SocialMediaApps.
        /// </summary>
        public List<DomainEmailSettings> DomainEmailSettingsList { get { return _domainEmailSettingsList; } }


        /// <summary>
        /// Only raises the stop flag before base.Dispose; neither thread is joined.
        /// TcpConnectionWorker sees the flag after its current sleep, which can last up to 60
        /// seconds. Requests still waiting in _methodQueue when ProcessDelegates leaves its loop
        /// are not sent.
        /// </summary>
        public override void Dispose()
        {
            _stopThread = true;
            base.Dispose();
        }

        public void StartConnecting()
        {
            // Thread.Start may be called only once per thread object, so a second StartConnecting
            // throws ThreadStateException. The thread object is never replaced, so restarting
            // after Dispose also throws.
            _tcpConnectionThread.Start();
        }

        // Alerts
        public bool DeleteAllAlerts()
        {
            // Queued with a null parameter, because the worker dispatches on the type alone. The
            // returned true means only that the request was queued, not that any alert was
            // deleted.
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(null, MethodType.DeleteAllAlerts));
            return true;
        }

        // Domains
        public bool CreateDomain(Domain domain)
        {
            // The domain calls make a single attempt through the outgoing client: there is no
            // retry loop, and no Connect when IsConnected is false.
            return BaseOutgoingMessagesClient.CreateDomain(domain);
        }

        public bool UpdateDomain(Domain domain)
        {
            return BaseOutgoingMessagesClient.UpdateDomain(domain);
        }

        public bool DeleteDomains(List<int> ids)
        {
            return BaseOutgoingMessagesClient.DeleteDomains(ids);
        }

        /// <summary>
        /// The default null list is passed through as is. DeleteDomainEmailSettingsList calls this
        /// without arguments to build its domain Reset event.
        /// </summary>
        public List<Domain> GetDomains(IList<int> list = null)
        {
            return BaseOutgoingMessagesClient.GetDomains(list);
        }

        // Groups
        public bool CreateGroup(Group group)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(group, MethodType.CreateGroup));
            // The server's answer and any error stay with the worker. ProcessDelegates sends the
            // group up to _maxNumberOfTries times until the outgoing client returns true, then
            // drops the item either way.
            return true;
        }

        public bool UpdateGroup(Group group)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(group, MethodType.UpdateGroup));
            return true;
        }

        public bool DeleteGroups(List<int> idList)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(idList, MethodType.DeleteGroups));
            // For DeleteGroups the worker ignores the server's bool and marks the item done after
            // one send, so a failed delete is not retried.
            return true;
        }

        /// <summary>
        /// Synchronous, stopping at the first true reply. With three tries and replies false,
        /// false, true it returns true after the third send; three false replies return false.
        /// </summary>
        public bool AddGroupToSite(int siteId, int groupId)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.AddGroupToSite(siteId, groupId);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Both ids travel in one IntContainer; the worker reads the site id from int1 and the
        /// group id from int2.
        /// </summary>
        public bool RemoveGroupFromSite(int siteId, int groupId)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(new IntContainer(siteId, groupId), MethodType.RemoveGroupFromSite));
            return true;
        }

        /// <summary>
        /// Retries until the reply has a message element. An element with no valid children still
        /// ends the loop and yields an empty list, and null is returned only when no attempt
        /// produced an element.
        /// </summary>
        public List<Group> GetGroups(IList<int> groupIdList = null)
        {
            List<Group> groups = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.GetGroups(groupIdList);
                System.Xml.XmlElement answerElement = answer.GetMessageElement();
                if (answerElement != null)
                {
                    groups = new List<Group>();
                    // The typed range variable casts every child node to XmlElement, so the reply
                    // must contain element children only; a text or comment child would throw
                    // InvalidCastException. Children for which DeSerializeObject returns null are
                    // skipped, so the list can be shorter than the reply.
                    var result = from System.Xml.XmlElement item in answerElement
                                 select Group.DeSerializeObject(item) into @group
                                 where @group != null
                                 select @group;
                    groups.AddRange(result);
                    break;
                }
            }

            return groups;
        }

        /// <summary>
        /// programType defaults to ProgramType.All and is forwarded unchanged. The outgoing client
        /// already returns a typed list, so any non-null list, even an empty one, ends the retries.
        /// </summary>
        public List<Group> GetAvailableGroups(int id, ProgramType programType = ProgramType.All)
        {
            List<Group> groups = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                groups = BaseOutgoingMessagesClient.GetAvailableGroups(id, programType);

                if (groups != null)
                    break;
            }

            return groups;
        }

        // Emails
        public List<Email> AddEmailListToGroup(int groupId, List<Email> emailList)
        {
            // Returns as soon as an attempt yields a message element, with the emails the server
            // sent back, deserialized and with nulls dropped. A null answer or a missing element
            // leads to another attempt that sends the same list again, and null is returned after
            // the last attempt.
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.AddEmailListToGroup(groupId, emailList);
                if (answer != null)
                {
                    var answerElement = answer.GetMessageElement();
                    if (answerElement != null)
                    {
                        var result = new List<Email>();
                        var emails = from System.Xml.XmlElement item in answerElement
                                     select Email.DeSerializeObject(item) into email
                                     where email != null
                                     select email;
                        result.AddRange(emails);
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only whether an answer arrived is checked; its content is not read, so any non-null
        /// reply counts as success.
        /// </summary>
        public bool RemoveEmailsFromGroup(List<int> emailIdList)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.RemoveEmailsFromGroup(emailIdList);
                if (answer != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as RemoveEmailsFromGroup: any non-null answer returns true, and false comes
        /// only after every attempt got none.
        /// </summary>
        public bool UpdateEmail(Email email)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.UpdateEmail(email);
                if (answer != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// startIndex and count are forwarded as given, null included. The loop ends only once the
        /// reply has a message element; an element without valid emails returns an empty list.
        /// </summary>
        public List<Email> GetEmailListByGroupIdList(List<int> groupListId, int? startIndex, int? count)
        {
            List<Email> emailList = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.GetEmailsByGroupIds(groupListId, startIndex, count);

                if (answer != null)
                {
                    var answerElement = answer.GetMessageElement();
                    if (answerElement != null)
                    {
                        emailList = new List<Email>();
                        var receivedEmails = from System.Xml.XmlElement item in answerElement
                                             select Email.DeSerializeObject(item) into email
                                             where email != null
                                             select email;
                        emailList.AddRange(receivedEmails);
                        break;
                    }
                }
            }

            return emailList;
        }

        // Smses
        public List<Sms> AddSmsListToGroup(int groupId, List<Sms> smsList)
        {
            // Parses the reply like AddEmailListToGroup, returning the Sms objects the server sent
            // back, or null after the last attempt without a usable element.
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.AddSmsListToGroup(groupId, smsList);
                if (answer != null)
                {
                    var answerElement = answer.GetMessageElement();
                    if (answerElement != null)
                    {
                        var result = new List<Sms>();
                        var smsses = from System.Xml.XmlElement item in answerElement
                                     select Sms.DeSerializeObject(item) into sms
                                     where sms != null
                                     select sms;
                        result.AddRange(smsses);
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any non-null answer counts as success; its content is not inspected.
        /// </summary>
        public bool DeleteSmsList(List<int> smsIdList)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.DeleteSmsList(smsIdList);
                if (answer != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Every Sms in the reply is deserialized but only the first is returned. If the element
        /// has no valid Sms children the result is null although an answer arrived, and no further
        /// attempt is made in that case.
        /// </summary>
        public Sms UpdateSms(Sms sms)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.UpdateSms(sms);
                if (answer != null)
                {
                    var answerElement = answer.GetMessageElement();
                    if (answerElement != null)
                    {
                        var result = new List<Sms>();
                        var smsList = from System.Xml.XmlElement item in answerElement
                                      select Sms.DeSerializeObject(item) into recievedSms
                                      where recievedSms != null
                                      select recievedSms;
                        result.AddRange(smsList);
                        return result.FirstOrDefault();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retries until an answer with a message element arrives, then returns its deserialized
        /// Sms objects, possibly none.
        /// </summary>
        public List<Sms> GetSmsListByGroupIdList(List<int> groupIdList, int? startIndex, int? count)
        {
            List<Sms> smsList = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.GetSmsByGroupIdList(groupIdList, startIndex, count);

                if (answer != null)
                {
                    var answerElement = answer.GetMessageElement();
                    if (answerElement != null)
                    {
                        smsList = new List<Sms>();
                        var receivedSmsList = from System.Xml.XmlElement item in answerElement
                                              select Sms.DeSerializeObject(item) into sms
                                              where sms != null
                                              select sms;
                        smsList.AddRange(receivedSmsList);
                        break;
                    }
                }
            }
            return smsList;
        }

        // Smtp Servers
        public List<SmtpServer> GetSmtpServers(IList<int> smtpServerIdList = null)
        {
            List<SmtpServer> result = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                result = BaseOutgoingMessagesClient.GetSmtpServers(smtpServerIdList);

                if (result != null)
                    break;
            }

            return result;
        }

        public List<SmtpServer> GetAvailableSmtpServers(int id)
        {
            List<SmtpServer> result = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                result = BaseOutgoingMessagesClient.GetAvailableSmtpServers(id);

                if (result != null)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Queued like the group writes. The worker keeps the outgoing client's bool for this type,
        /// so a false reply is sent again up to _maxNumberOfTries times.
        /// </summary>
        public bool CreateSmtpServer(SmtpServer smtpServer)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(smtpServer, MethodType.CreateSmtpServer));
            return true;
        }

        public bool UpdateSmtpServer(SmtpServer smtpServer)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(smtpServer, MethodType.UpdateSmtpServer));
            return true;
        }

        /// <summary>
        /// The worker uses the server's bool for DeleteSmtpServer, so unlike DeleteGroups a false
        /// reply is retried.
        /// </summary>
        public bool DeleteSmtpServer(List<int> idList)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(idList, MethodType.DeleteSmtpServer));
            return true;
        }

        /// <summary>
        /// Synchronous, stopping at the first true reply. siteId is passed as the first argument of
        /// the outgoing client's AddSmtpServerToDomain.
        /// </summary>
        public bool AddSmtpServerToDomain(int siteId, int smtpServerId)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.AddSmtpServerToDomain(siteId, smtpServerId);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Queued as an IntContainer with the site id in int1 and the SMTP server id in int2, the
        /// order in which the worker passes them on.
        /// </summary>
        public bool RemoveSmtpServerFromSite(int siteId, int smtpServerId)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(new IntContainer(siteId, smtpServerId), MethodType.RemoveSmtpServerFromSite));
            return true;
        }

        // SMSAccounts
        public List<SmsAccount> GetSmsAccounts(IList<int> smsAccountIdList = null)
        {
            List<SmsAccount> smsAccounts = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                smsAccounts = BaseOutgoingMessagesClient.GetSmsAccounts(smsAccountIdList);
                
                if (smsAccounts != null)
                    break;
            }

            return smsAccounts;
        }

        /// <summary>
        /// smsAccounts stays null while the answer or its element is missing, so the null check
        /// after parsing doubles as the retry test. A present element with no valid accounts ends
        /// the loop with an empty list.
        /// </summary>
        public List<SmsAccount> GetSmsAccountsByMsDomainId(int msDomainId)
        {
            List<SmsAccount> smsAccounts = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.GetSmsAccountsByMsDomainId(msDomainId);
                if (answer != null)
                {
                    var answerElement = answer.GetMessageElement();
                    if (answerElement != null)
                    {
                        smsAccounts = new List<SmsAccount>();
                        var result = from System.Xml.XmlElement item in answerElement
                                      select SmsAccount.DeSerializeObject(item) into smsAccount
                                      where smsAccount != null
                                      select smsAccount;
                        smsAccounts.AddRange(result);

                    }
                }

                if (smsAccounts != null)
                    break;
            }

            return smsAccounts;
        }

        public bool CreateSmsAccount(SmsAccount smsAccount)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(smsAccount, MethodType.CreateSmsAccount));
            return true;
        }

        public bool UpdateSmsAccount(SmsAccount smsAccount)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(smsAccount, MethodType.UpdateSmsAccount));
            return true;
        }

        /// <summary>
        /// The worker keeps the server's bool for the three SMS account types, so each is retried
        /// on a false reply.
        /// </summary>
        public bool DeleteSmsAccount(List<int> idList)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(idList, MethodType.DeleteSmsAccount));
            return true;
        }

        // Sites
        public bool CreateSite(Site site)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(site, MethodType.CreateSite));
            // Returns before the site exists on the server; a GetSites call made right away may
            // run before the worker has sent this request.
            return true;
        }

        public bool UpdateSite(Site site)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(site, MethodType.UpdateSite));
            return true;
        }

        public bool DeleteSites(List<int> idList)
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(idList, MethodType.DeleteSites));
            return true;
        }

        /// <summary>
        /// sites becomes an empty list as soon as any answer arrives, before the element is
        /// checked. A reply without an element therefore ends the retries with an empty list, and
        /// null is returned only when no attempt got an answer.
        /// </summary>
        public List<Site> GetSites(IList<int> siteIdList = null)
        {
            List<Site> sites = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.GetSitesBySiteIds(siteIdList);

                // Check answer != null
                if (answer != null)
                {
                    sites = new List<Site>();

                    // Check answerElement != null
                    var answerElement = answer.GetMessageElement();
                    if(answerElement != null)
                    {
                        var result = from System.Xml.XmlElement item in answerElement
                                      select Site.DeSerializeObject(item) into site
                                      where site != null
                                      select site;

                        sites.AddRange(result);
                    }
                }

                if (sites != null)
                    break;
            }

            return sites;
        }

        /// <summary>
        /// The first non-null list ends the loop; an empty list counts as success.
        /// </summary>
        public List<Site> GetAvailableSites(int id)
        {
            List<Site> sites = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                sites = BaseOutgoingMessagesClient.GetAvailableSites(id);

                if (sites != null)
                    break;
            }

            return sites;
        }

        // Events
        public List<Event> GetEvents(IList<int> eventIdList)
        {
            // eventIdList is forwarded as given; the first non-null list ends the loop.
            List<Event> events = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                events = BaseOutgoingMessagesClient.GetEvents(eventIdList);

                if (events != null)
                    break;
            }

            return events;
        }

        public bool DeleteAllEvents()
        {
            // Queued with no parameter. The worker uses the server's bool, so a false reply is
            // retried.
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(null, MethodType.DeleteAllEvents));
            return true;
        }

        /// <summary>
        /// The out values are preset so they are assigned even when the loop makes no attempt. Each
        /// attempt overwrites both, so after a final failure they hold what the last call reported.
        /// </summary>
        public bool GetDbStatus(out DbStatus dbStatus, out string errorInfo)
        {
            dbStatus = DbStatus.NotConnected;
            errorInfo = "";

            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.GetDbStatus(out dbStatus, out errorInfo);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Queued; because executeOk comes from the server's bool, a false reply makes the worker
        /// send CreateDatabase again, up to _maxNumberOfTries times.
        /// </summary>
        public bool CreateDatabase()
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(null, MethodType.CreateDb));
            return true;
        }

        /// <summary>
        /// Same queuing and retry rule as CreateDatabase.
        /// </summary>
        public bool SynchronizeWithMs()
        {
            // Do async to save waiting time
            lock (_syncObject) _methodQueue.Enqueue(new MethodObject(null, MethodType.SynchronizeWithMS));
            return true;
        }

        // ConfigurationSettings
        public ConfigurationSettings GetConfigurationSettings(ConfigurationType configurationType)
        {
            ConfigurationSettings configurationSettings = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                configurationSettings = BaseOutgoingMessagesClient.GetConfigurationSettings(configurationType);

                if (configurationSettings != null)
                    break;
            }

            return configurationSettings;
        }

        /// <summary>
        /// Bool writes retry until true, so a server that applies the change but replies false
        /// receives the same settings again on the next attempt.
        /// </summary>
        public bool UpdateConfigurationSettings(ConfigurationSettings configurationSettings)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateConfigurationSettings(configurationSettings);

                if (ret)
                    break;
            }

            return ret;
        }

        public DatabaseConnectionSettings GetDatabaseConnectionSettings()
        {
            DatabaseConnectionSettings databaseConnectionSettings = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                databaseConnectionSettings = BaseOutgoingMessagesClient.GetDatabaseConnectionSettings();

                if (databaseConnectionSettings != null)
                    break;
            }

            return databaseConnectionSettings;
        }

        public bool UpdateDatabaseConnectionSettings(DatabaseConnectionSettings databaseConnectionSettings)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateDatabaseConnectionSettings(databaseConnectionSettings);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as GetDatabaseConnectionSettings: the first non-null object ends the loop,
        /// and null means every attempt failed.
        /// </summary>
        public GisSettings GetGisSettings()
        {
            GisSettings gisSettings = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                gisSettings = BaseOutgoingMessagesClient.GetGisSettings();

                if (gisSettings != null)
                    break;
            }

            return gisSettings;
        }

        public bool UpdateGisSettings(GisSettings gisSettings)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateGisSettings(gisSettings);

                if (ret)
                    break;
            }

            return ret;
        }        
        
        // AseServers
        public bool CreateAseServer(AseServer aseServer)
        {
            // The ASE server, backup and template calls below all run synchronously with the same
            // retry rule: the first true, or the first non-null list, ends the loop.
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.CreateAseServer(aseServer);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// idList is forwarded unchanged; an empty list is sent like any other.
        /// </summary>
        public bool DeleteAseServers(IList<int> idList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteAseServers(idList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool UpdateAseServer(AseServer aseServer)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateAseServer(aseServer);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool UpdateAseServers(IList<AseServer> aseServers)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateAseServers(aseServers);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// A null idList is forwarded as the default argument.
        /// </summary>
        public List<AseServer> GetAseServers(IList<int> idList = null)
        {
            List<AseServer> ase = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ase = BaseOutgoingMessagesClient.GetAseServers(idList);

                if (ase != null)
                    break;
            }

            return ase;
        }

        /// <summary>
        /// Looks servers up by name rather than id; the names are forwarded unchanged.
        /// </summary>
        public List<AseServer> GetAseServersByName(IList<string> serverNameList)
        {
            List<AseServer> ase = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ase = BaseOutgoingMessagesClient.GetAseServersByName(serverNameList);

                if (ase != null)
                    break;
            }

            return ase;
        }

        /// <summary>
        /// Delegates to the outgoing client's GetAvailableBackupAseServers, not a method of the
        /// same name; the first non-null list ends the loop.
        /// </summary>
        public List<AseServer> GetAvailableAseServers(IList<int> serverNameIdList)
        {
            List<AseServer> ase = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ase = BaseOutgoingMessagesClient.GetAvailableBackupAseServers(serverNameIdList);

                if (ase != null)
                    break;
            }

            return ase;
        }

        // BackupAseServers
        public bool CreateBackupAseServer(int serverNameId, int backupServerNameId)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.CreateBackupAseServer(serverNameId, backupServerNameId);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Sends the whole list in one request per attempt, so a false reply resends every entry.
        /// </summary>
        public bool CreateBackupAseServers(IList<BackupAseServer> backupServers)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.CreateBackupAseServers(backupServers);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool DeleteBackupAseServers(IList<BackupAseServer> backupServers)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteBackupAseServers(backupServers);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool DeleteBackupAseServersByAseServers(IList<int> serverNameIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteBackupAseServersByAseServers(serverNameIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool DeleteBackupAseServersByBackupAseServers(IList<int> backupServerNameIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteBackupAseServersByBackupAseServers(backupServerNameIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool UpdateBackupAseServers(IList<BackupAseServer> backupServers)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateBackupAseServers(backupServers);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// The first non-null list ends the loop; an empty list counts as success.
        /// </summary>
        public List<BackupAseServer> GetBackupAseServers(IList<int> serverNameIdList)
        {
            List<BackupAseServer> backupServerNames = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                backupServerNames = BaseOutgoingMessagesClient.GetBackupAseServers(serverNameIdList);

                if (backupServerNames != null)
                    break;
            }

            return backupServerNames;
        }

        // AseMsServers
        public bool AddMsServersToAseServer(int serverNameId, IDictionary<int, int> msServerIndexList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.AddMsServersToAseServer(serverNameId, msServerIndexList);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Each pair in serverIdList is forwarded in one request; a false reply resends the whole
        /// list.
        /// </summary>
        public bool RemoveMsServersFromAseServers(IList<KeyValuePair<int, int>> serverIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.RemoveMsServersFromAseServers(serverIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool RemoveAseMsServersByAseServers(IList<int> serverNameIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.RemoveAseMsServersByAseServers(serverNameIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Calls the outgoing client's RemoveAseMsServersByMsServer, singular, with the whole id
        /// list.
        /// </summary>
        public bool RemoveAseMsServersByMsServers(IList<int> msServerIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.RemoveAseMsServersByMsServer(msServerIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Forwards to the outgoing client's UpdateAseMsServerIndexes with the same arguments.
        /// </summary>
        public bool UpdateAseMsServersIndexes(int serverNameId, IDictionary<int, int> msServerIndexList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateAseMsServerIndexes(serverNameId, msServerIndexList);

                if (ret)
                    break;
            }

            return ret;
        }

        // AseServerTemplates
        public bool AddTemplatesToAseServer(int serverNameId, IList<int> templateIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.AddTemplatesToAseServer(serverNameId, templateIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Each key/value pair is forwarded unchanged in a single request.
        /// </summary>
        public bool RemoveTemplatesFromAseServers(IList<KeyValuePair<int, int>> idList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.RemoveTemplatesFromAseServers(idList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool RemoveAseServersTemplatesByAseServers(IList<int> serverNameIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.RemoveAseServersTemplatesByAseServers(serverNameIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool RemoveAseServersTemplatesByTemplates(IList<int> templateIdList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.RemoveAseServersTemplatesByTemplates(templateIdList);

                if (ret)
                    break;
            }

            return ret;
        }

        // MsServers
        public MsServer CreateMsServer(MsServer msServer)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var response = BaseOutgoingMessagesClient.CreateMsServer(msServer);

                if (response != null)
                {
                    var xmlElement = response.GetMessageElement();
                    if (xmlElement != null)
                    {
                        foreach (System.Xml.XmlElement element in xmlElement)
                        {
                            // DeSerializeObject's result is returned as is, so a null from it ends
                            // the method without a further attempt.
                            return MsServer.DeSerializeObject(element);
                        }
                    }
                }
            }

            return null;
        }

        public bool DeleteMsServers(IList<int> idList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteMsServers(idList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool UpdateMsServer(MsServer msServer)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateMsServer(msServer);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// A null idList is forwarded as the default argument; the first non-null list ends the
        /// loop.
        /// </summary>
        public List<MsServer> GetMsServers(IList<int> idList = null)
        {
            List<MsServer> msServers = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                msServers = BaseOutgoingMessagesClient.GetMsServers(idList);

                if (msServers != null)
                    break;
            }

            return msServers;
        }         

        public List<MsServer> GetAvailableMsServers(IList<int> serverNameIdList)
        {
            List<MsServer> msServers = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                msServers = BaseOutgoingMessagesClient.GetAvailableMsServers(serverNameIdList);

                if (msServers != null)
                    break;
            }

            return msServers;
        }

        public List<MsServer> GetMsServersByAseServers(IList<int> serverNameIdList)
        {
            List<MsServer> msServers = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                msServers = BaseOutgoingMessagesClient.GetMsServersByAseServers(serverNameIdList);

                if (msServers != null)
                    break;
            }

            return msServers;
        }

        // Templates
        public int CreateTemplate(Template template)
        {
            int id = -1;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                id = BaseOutgoingMessagesClient.CreateTemplate(template);

                // Success is judged by the sign of the id alone, so a negative id other than -1
                // also counts as failure and is retried.
                if (id >= 0)
                    break;
            }

            return id;
        }

        public bool DeleteTemplates(IList<int> idList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteTemplates(idList);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool UpdateTemplate(Template template)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateTemplate(template);

                if (ret)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// A null idList is forwarded as the default argument.
        /// </summary>
        public List<Template> GetTemplates(IList<int> idList = null)
        {
            List<Template> templates = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                templates = BaseOutgoingMessagesClient.GetTemplates(idList);

                if (templates != null)
                    break;
            }

            return templates;
        }

        public List<Template> GetAvailableTemplates(IList<int> serverNameIdList)
        {
            List<Template> templates = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                templates = BaseOutgoingMessagesClient.GetAvailableTemplates(serverNameIdList);

                if (templates != null)
                    break;
            }

            return templates;
        }

        public List<Template> GetTemplatesByAseServers(IList<int> serverNameIdList)
        {
            List<Template> templateList = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                templateList = BaseOutgoingMessagesClient.GetTemplatesByAseServers(serverNameIdList);

                if (templateList != null)
                    break;
            }

            return templateList;
        }
        
        // Smartphones
        public List<Smartphone> GetSmartphoneListByGroupIdList(List<int> idList)
        {
            // Forwards null startIndex and count.
            return GetSmartphoneListByGroupIdList(idList, null, null);
        }

        /// <summary>
        /// The result list is created once outside the loop but returned on the first non-null
        /// answer, so it never mixes entries from two attempts. An answer whose XML has no
        /// Smartphone elements returns an empty list without another attempt.
        /// </summary>
        public List<Smartphone> GetSmartphoneListByGroupIdList(List<int> idList, int? startIndex, int? count)
        {
            List<Smartphone> smartphoneListList = new List<Smartphone>();
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.GetSmartphoneListByGroupIdList(idList, startIndex, count);
                if (answer != null)
                {
                    var reader = answer.GetXmlReader();
                    while (reader.Read())
                    {
                        // Matches elements named Smartphone at any depth. ReadSubtree hands
                        // Deserialize only the current element and its descendants.
                        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Smartphone")
                        {
                            var smartphone = Smartphone.Deserialize(reader.ReadSubtree());
                            smartphoneListList.Add(smartphone);
                        }
                    }
                    return smartphoneListList;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the reply inline the same way GetSmartphones does and returns the Smartphone
        /// objects the server sent back on the first non-null answer.
        /// </summary>
        public List<Smartphone> AddSmartphoneListToGroups(List<Smartphone> smartphoneListList, List<int> groupIdList)
        {
            List<Smartphone> smartphoneList = new List<Smartphone>();
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.AddSmartphoneListToGroups(smartphoneListList, groupIdList);
                if (answer != null)
                {
                    var reader = answer.GetXmlReader();
                    while (reader.Read())
                    {
                        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Smartphone")
                        {
                            var smartphone = Smartphone.Deserialize(reader.ReadSubtree());
                            smartphoneList.Add(smartphone);
                        }
                    }
                    return smartphoneList;

                }
            }
            return null;
        }

        /// <summary>
        /// Any non-null answer counts as success; its content is not read.
        /// </summary>
        public bool RemoveSmartphoneListFromGroup(List<int> smartphoneIdList, int groupId)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.RemoveSmartphoneListFromGroup(smartphoneIdList, groupId);
                if (answer != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns whatever Smartphone elements the reply contains, possibly none. Null comes only
        /// when no attempt got an answer.
        /// </summary>
        public List<Smartphone> UpdateSmartphone(Smartphone smartphone)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.UpdateSmartphone(smartphone);

                if (answer != null)
                {
                    return GetSmartphones(answer);
                }
            }

            return null;
        }

        /// <summary>
        /// Smartphone apps are not cached and raise no ListChanged, unlike social media apps; the
        /// first non-null list is returned.
        /// </summary>
        public List<SmartphoneApp> GetSmartphoneApps(List<int> idList)
        {
            List<SmartphoneApp> smsList = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                smsList = BaseOutgoingMessagesClient.GetSmartphoneApps(idList);

                if (smsList != null)
                    break;
            }

            return smsList;
        }

        public bool UpdateSmartphoneApp(SmartphoneApp smartphoneApp)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.UpdateSmartphoneApp(smartphoneApp);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool CreateSmartphoneApp(SmartphoneApp smartphoneApp)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.CreateSmartphoneApp(smartphoneApp);

                if (ret)
                    break;
            }

            return ret;
        }

        public bool DeleteSmartphoneApp(List<int> idList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteSmartphoneApp(idList);

                if (ret)
                    break;
            }

            return ret;
        }

        // SocialMedia
        public List<SocialMediaApp> GetSocialMediaApps(List<int> idList)
        {
            List<SocialMediaApp> apps = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                apps = BaseOutgoingMessagesClient.GetSocialMediaApps(idList);

                if (apps != null)
                {
                    // Reset clears the cache before adding, so apps the server did not return are
                    // dropped locally.
                    SyncList(ListChangedType.Reset, apps, ref _socialMediaApps);
                    break;
                }
            }

            return apps;
        }

        /// <summary>
        /// The cache is merged with the caller's socialMediaApp, not with the app the server
        /// returned, and the server's object goes back to the caller. SyncList's ItemChanged branch
        /// appends it if its Id is not cached yet.
        /// </summary>
        public SocialMediaApp UpdateSocialMediaApp(SocialMediaApp socialMediaApp)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var app = BaseOutgoingMessagesClient.UpdateSocialMediaApp(socialMediaApp);

                if (app != null)
                {
                    SyncList(ListChangedType.ItemChanged, new List<SocialMediaApp>{socialMediaApp}, ref _socialMediaApps);
                    return app;
                }
            }

            return null;
        }

        /// <summary>
        /// Here the server's returned app is cached, so its Id is the one in the reply; if that Id
        /// is already cached the entry is synced rather than duplicated.
        /// </summary>
        public SocialMediaApp CreateSocialMediaApp(SocialMediaApp socialMediaApp)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var app = BaseOutgoingMessagesClient.CreateSocialMediaApp(socialMediaApp);

                if (app != null)
                {
                    SyncList(ListChangedType.ItemAdded, new List<SocialMediaApp>() {app}, ref _socialMediaApps);
                    return app;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false after _maxNumberOfTries false replies and leaves the cache unchanged.
        /// </summary>
        public bool DeleteSocialMediaApp(List<int> idList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteSocialMediaApp(idList);

                // Objects carrying only the id are rebuilt on every attempt, failed ones included,
                // because SyncList's delete branch reads nothing but Id.
                var socialMediaApps = new List<SocialMediaApp>(); 
                foreach (int id in idList)
                {
                    socialMediaApps.Add(new SocialMediaApp(id, null, null, null, null));
                }

                // The cache is touched only after a true reply, so local state follows the
                // server's answer.
                if (ret)
                {
                    SyncList(ListChangedType.ItemDeleted, socialMediaApps, ref _socialMediaApps);
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Any non-null answer is parsed by GetSocialMediaAccounts and returned, even if it holds
        /// no accounts. Accounts are not cached.
        /// </summary>
        public List<SocialMediaAccount> GetSocialMediaAccountListByGroupIdList(List<int> groupListId, int? startIndex, int? count)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.GetSocialMediaAccountListByGroupIdList(groupListId, startIndex, count);
                if (answer != null)
                {
                    return GetSocialMediaAccounts(answer);
                }
            }

            return null;
        }

        public List<SocialMediaAccount> AddSocialMediaAccountListToGroups(List<SocialMediaAccount> socialMediaAccounts, List<int> groupIdList)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.AddSocialMediaAccountListToGroups(socialMediaAccounts, groupIdList);
                if (answer != null)
                {
                    return GetSocialMediaAccounts(answer);
                }
            }

            return null;
        }

        public bool RemoveSocialMediaAccountListFromGroup(List<int> socialMediaAccountIdList, int groupId)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.RemoveSocialMediaAccountListFromGroup(socialMediaAccountIdList, groupId);
                if (answer != null)
                    return true;
            }

            return false;
        }

        public List<SocialMediaAccount> UpdateSocialMediaAccounts(List<SocialMediaAccount> socialMediaAccounts)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var answer = BaseOutgoingMessagesClient.UpdateSocialMediaAccount(socialMediaAccounts);

                if (answer != null)
                {
                    return GetSocialMediaAccounts(answer);
                }
            }

            return null;
        }

        // GIS
        public List<GisInformationObject> GetGisInformationObjectListByKind(OutputType kind, List<int> kindIds)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var reader = BaseOutgoingMessagesClient.GetGisInformationObjectByKindList(kind, kindIds);
                if (reader != null)
                {
                    List<GisInformationObject> gisInformationObjects = new List<GisInformationObject>();
                    var xmlReader = reader.GetXmlReader();
                    while (xmlReader.Read())
                    {
                        // Matches elements by TagLibrary.GisInformationTag at any depth and
                        // deserializes each subtree separately.
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Element &&
                            xmlReader.Name == TagLibrary.GisInformationTag)
                        {
                            var gisInformation = GisInformationObject.Deserialize(xmlReader.ReadSubtree());
                            gisInformationObjects.Add(gisInformation);
                        }
                    }
                    return gisInformationObjects;
                }
            }
            return null;
        }

        // DomainEmailSettings
        public DomainEmailSettings UpdateDomainEmailSettings(DomainEmailSettings domainEmailSettings)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var setting = BaseOutgoingMessagesClient.UpdateDomainEmailSettings(domainEmailSettings);

                if (setting != null)
                {
                    SyncList(ListChangedType.ItemChanged, new List<DomainEmailSettings> { domainEmailSettings }, ref _domainEmailSettingsList);
                    return setting;
                }
            }

            return null;
        }

        /// <summary>
        /// Caches the settings the server returned, so the stored Id is the one from the reply.
        /// </summary>
        public DomainEmailSettings CreateDomainEmailSettings(DomainEmailSettings domainEmailSettings)
        {
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                var setting = BaseOutgoingMessagesClient.CreateDomainEmailSettings(domainEmailSettings);

                if (setting != null)
                {
                    SyncList(ListChangedType.ItemAdded, new List<DomainEmailSettings>() { setting }, ref _domainEmailSettingsList);
                    return setting;
                }
            }

            return null;
        }

        /// <summary>
        /// A successful reply replaces the whole cache through Reset, whichever ids were requested.
        /// </summary>
        public List<DomainEmailSettings> GetDomainEmailSettingsList(List<int> idList)
        {
            List<DomainEmailSettings> domainEmailSettings = null;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                domainEmailSettings = BaseOutgoingMessagesClient.GetDomainEmailSettingsList(idList);

                if (domainEmailSettings != null)
                {
                    SyncList(ListChangedType.Reset, domainEmailSettings, ref _domainEmailSettingsList);
                    break;
                }
            }

            return domainEmailSettings;
        }

        /// <summary>
        /// After a true reply the cache drops the ids and a Reset of the domain list is raised
        /// through the incoming client. That costs one more GetDomains round trip, which has no
        /// retry, and whatever GetDomains returns, null included, becomes the event's list.
        /// </summary>
        public bool DeleteDomainEmailSettingsList(List<int> idList)
        {
            bool ret = false;
            for (int i = 0; i < _maxNumberOfTries; i++)
            {
                if (!IsConnected)
                    Connect();

                ret = BaseOutgoingMessagesClient.DeleteDomainEmailSettings(idList);

                // Objects carrying only the id are enough here because SyncList's delete branch
                // looks items up by Id alone.
                var domainEmailSettings = new List<DomainEmailSettings>();
                foreach (var id in idList)
                {
                    domainEmailSettings.Add(new DomainEmailSettings(id, null, null, null, null, null, null));
                }

                if (ret)
                {
                    SyncList(ListChangedType.ItemDeleted, domainEmailSettings, ref _domainEmailSettingsList);
                    // DomainEmailSettings aren't part of the Domain class, so no domain events are raised for them; refresh the domains.
                    BaseIncomingMessagesClient.OnDomainListChanged(new ListChangedEventArgs<Domain>(GetDomains(), ListChangedType.Reset));
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// While disconnected it calls Connect and waits 5 seconds before checking again; while
        /// connected it sends a status request and waits 60 seconds. Exceptions are logged and
        /// followed by a 1 second pause so that a persistent failure does not spin.
        /// </summary>
        private void TcpConnectionWorker()
        {
            while (!_stopThread)
            {
                try
                {
                    if (!IsConnected)
                    {
                        Connect();
                        Thread.Sleep(5000);
                    }
                    else
                    {
                        BaseOutgoingMessagesClient.SendStatusRequestMessage();
                        // IsConnected is read again after the send, so a client that is no longer
                        // connected reconnects on the next pass instead of after a minute.
                        if (IsConnected)
                        {
                            Thread.Sleep(60000);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                    // Without this pause an exception thrown on each pass, for example by Connect,
                    // would make the loop log continuously.
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Single consumer of _methodQueue: it takes one item under the lock, then sends it outside
        /// the lock so callers can keep enqueueing during slow network calls. Items run strictly in
        /// FIFO order, one at a time. Each item gets up to _maxNumberOfTries attempts and is then
        /// dropped, because it has already left the queue.
        /// </summary>
        private void ProcessDelegates()
        {
            while (!_stopThread)
            {
                try
                {
                    MethodObject methodObject = null;
                    lock (_syncObject)
                    {
                        // Dequeue is called only when the count is positive, since Dequeue on an
                        // empty Queue throws InvalidOperationException.
                        if (_methodQueue.Count > 0)
                            methodObject = _methodQueue.Dequeue();
                    }

                    if (methodObject != null)
                    {
                        bool executeOk = false;
                        // executeOk decides the retry. Cases that store the server's bool retry on
                        // false, cases that set it to true themselves are sent once, and a
                        // parameter of the wrong type leaves it false, so the same skipped call
                        // repeats until the tries run out.
                        for (int j = 0; j < _maxNumberOfTries; j++)
                        {
                            if (!IsConnected)
                                Connect();

                            // The parameter is stored as object and cast with as, so a parameter
                            // whose type does not match its MethodType becomes null and that case
                            // sends nothing.
                            switch (methodObject.type)
                            {
                                case MethodType.CreateSite:
                                    {
                                        var site = methodObject.parameter as Site;
                                        if (site != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.CreateSite(site);
                                        }
                                        break;
                                    }
                                case MethodType.UpdateSite:
                                    {
                                        var site = methodObject.parameter as Site;
                                        if (site != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.UpdateSite(site);
                                        }
                                        break;
                                    }
                                case MethodType.DeleteSites:
                                {
                                        var siteIdList = methodObject.parameter as List<int>;
                                        if (siteIdList != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.DeleteSites(siteIdList);
                                        }
                                        break;
                                    }
                                // The container holds the site id in int1 and the group id in
                                // int2, the order RemoveGroupFromSite packs them in.
                                case MethodType.AddGroupToSite:
                                {
                                        var container = methodObject.parameter as IntContainer;
                                        if (container != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.AddGroupToSite(container.int1, container.int2);
                                        }
                                        break;
                                    }
                                case MethodType.RemoveGroupFromSite:
                                {
                                        var container = methodObject.parameter as IntContainer;
                                        if (container != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.RemoveGroupFromSite(container.int1, container.int2);
                                        }
                                        break;
                                    }
                                case MethodType.CreateGroup:
                                    {
                                        var group = methodObject.parameter as Group;
                                        if (group != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.CreateGroup(group);
                                        }
                                        break;
                                    }
                                case MethodType.UpdateGroup:
                                    {
                                        var group = methodObject.parameter as Group;
                                        if (group != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.UpdateGroup(group);
                                        }
                                        break;
                                    }
                                // The outgoing client's reply is ignored and the item counts as
                                // done after one send.
                                case MethodType.DeleteGroups:
                                {
                                        var deleteGroupList = methodObject.parameter as List<int>;
                                        if (deleteGroupList != null)
                                        {
                                            BaseOutgoingMessagesClient.DeleteGroups(deleteGroupList);
                                            executeOk = true;
                                        }
                                        break;
                                    }
                                // Passes int1 and int2 from the container to
                                // AddSmtpServerToDomain.
                                case MethodType.AddSmtpServerToSite:
                                    {
                                        var container = methodObject.parameter as IntContainer;
                                        if (container != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.AddSmtpServerToDomain(container.int1, container.int2);
                                        }
                                        break;
                                    }
                                case MethodType.RemoveSmtpServerFromSite:
                                {
                                        var container = methodObject.parameter as IntContainer;
                                        if (container != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.RemoveSmtpServerFromSite(container.int1, container.int2);
                                        }
                                        break;
                                    }
                                case MethodType.CreateSmtpServer:
                                    {
                                        var smtpServer = methodObject.parameter as SmtpServer;
                                        if (smtpServer != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.CreateSmtpServer(smtpServer);
                                        }
                                        break;
                                    }
                                case MethodType.UpdateSmtpServer:
                                    {
                                        var smtpServer = methodObject.parameter as SmtpServer;
                                        if (smtpServer != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.UpdateSmtpServer(smtpServer);
                                        }
                                        break;
                                    }
                                case MethodType.DeleteSmtpServer:
                                {
                                        var deleteSmtpServerList = methodObject.parameter as List<int>;
                                        if (deleteSmtpServerList != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.DeleteSmtpServer(deleteSmtpServerList);
                                        }
                                        break;
                                    }
                                // Expects an ObjectContainer whose objectList holds the group id
                                // as a boxed int at index 0 and a List<Email> at index 1. A wrong
                                // type at index 0 or a shorter list throws, and the outer catch
                                // logs it and the item is lost.
                                case MethodType.AddEmailToGroup:
                                {
                                        var container = methodObject.parameter as ObjectContainer;
                                        if (container != null)
                                        {
                                            var groupId = (int)container.objectList[0];
                                            var emailList = container.objectList[1] as List<Email>;
                                            BaseOutgoingMessagesClient.AddEmailListToGroup(groupId, emailList);
                                            executeOk = true;
                                        }
                                        break;
                                    }
                                // The reply is ignored; a non-null list counts as done after one
                                // send.
                                case MethodType.RemoveEmailsFromGroup:
                                    {
                                        var emailIdList = methodObject.parameter as List<int>;
                                        if (emailIdList != null)
                                        {
                                            BaseOutgoingMessagesClient.RemoveEmailsFromGroup(emailIdList);
                                            executeOk = true;
                                        }
                                        break;
                                    }
                                case MethodType.UpdateEmail:
                                    {
                                        var email = methodObject.parameter as Email;
                                        if (email != null)
                                        {
                                            BaseOutgoingMessagesClient.UpdateEmail(email);
                                            executeOk = true;
                                        }
                                        break;
                                    }
                                // Same layout as AddEmailToGroup, with a List<Sms> at index 1; the
                                // reply is ignored.
                                case MethodType.AddSmsToGroup:
                                    {
                                        var container = methodObject.parameter as ObjectContainer;
                                        if (container != null)
                                        {
                                            var groupId = (int)container.objectList[0];
                                            var smsList = container.objectList[1] as List<Sms>;
                                            BaseOutgoingMessagesClient.AddSmsListToGroup(groupId, smsList);
                                            executeOk = true;
                                        }
                                        break;
                                    }
                                // Performed with DeleteSmsList on the id list; the reply is
                                // ignored.
                                case MethodType.RemoveSmsListFromGroup:
                                    {
                                        var smsIdList = methodObject.parameter as List<int>;
                                        if (smsIdList != null)
                                        {
                                            BaseOutgoingMessagesClient.DeleteSmsList(smsIdList);
                                            executeOk = true;
                                        }
                                        break;
                                    }
                                case MethodType.UpdateSms:
                                    {
                                        var sms = methodObject.parameter as Sms;
                                        if (sms != null)
                                        {
                                            BaseOutgoingMessagesClient.UpdateSms(sms);
                                            executeOk = true;
                                        }
                                        break;
                                    }
                                // No parameter is read; the server's bool drives the retries.
                                case MethodType.CreateDb:
                                    {
                                        executeOk = BaseOutgoingMessagesClient.CreateDatabase();
                                        break;
                                    }
                                case MethodType.SynchronizeWithMS:
                                    {
                                        executeOk = BaseOutgoingMessagesClient.SynchronizeWithMs();
                                        break;
                                    }
                                case MethodType.CreateSmsAccount:
                                {
                                    var smsAccount = methodObject.parameter as SmsAccount;
                                    if (smsAccount != null)
                                    {
                                        executeOk = BaseOutgoingMessagesClient.CreateSmsAccount(smsAccount);
                                    }
                                    break;
                                }
                                case MethodType.UpdateSmsAccount:
                                    {
                                        var smsAccount = methodObject.parameter as SmsAccount;
                                        if (smsAccount != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.UpdateSmsAccount(smsAccount);
                                        }
                                        break;
                                    }
                                case MethodType.DeleteSmsAccount:
                                {
                                        var deleteSmsAccountList = methodObject.parameter as List<int>;
                                        if (deleteSmsAccountList != null)
                                        {
                                            executeOk = BaseOutgoingMessagesClient.DeleteSmsAccount(deleteSmsAccountList);
                                        }
                                        break;
                                    }
                                // These two cases read no parameter and keep the server's bool.
                                case MethodType.DeleteAllEvents:
                                    executeOk = BaseOutgoingMessagesClient.DeleteAllEvents();
                                    break;
                                case MethodType.DeleteAllAlerts:
                                    executeOk = BaseOutgoingMessagesClient.DeleteAllAlerts();
                                    break;
                                // An unknown type is logged on every attempt, so one such item
                                // produces _maxNumberOfTries log entries before it is dropped.
                                default:
                                    Logger.LogError("MethodType unhandled.", "GuiInterfaceClient", "ProcessDelegates");
                                    break;
                            }

                            if (executeOk)
                                break;
                        }
                    }
                    // Yields the CPU between polls. Nothing signals the worker, so an idle worker
                    // keeps waking to check the queue.
                    Thread.Sleep(1);
                }
                catch (Exception exception)
                {
                    // Any exception from Connect, a send or a cast is logged and the loop goes on
                    // with the next item. The failing item has already been dequeued and is not
                    // retried, and this path skips the short sleep.
                    Logger.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Essentially this method syncs the inList with the outList depending on the type of change that has been performed.
        /// </summary>
        private void SyncList<T>(ListChangedType listChangedType, IEnumerable<T> inList, ref List<T> outList) where T : class, IId_Object
        {
            // Cases other than Reset, ItemAdded, ItemChanged and ItemDeleted leave outList
            // untouched but still raise ListChanged.
            switch (listChangedType)
            {
                case ListChangedType.Reset:
                    // Clears the list in place instead of assigning a new one, so the instance
                    // handed out by SocialMediaApps or DomainEmailSettingsList stays current. A
                    // null inList leaves the cache empty.
                    outList.Clear();
                    if (inList != null)
                    {
                        outList.AddRange(inList);
                    }
                    break;
                case ListChangedType.ItemAdded:
                // ItemAdded and ItemChanged share one upsert. For cached ids {1, 2} and inList ids
                // {2, 3}, item 2 is synced in place through Sync and item 3 is appended, giving
                // {1, 2, 3}, with the original object for 2 kept.
                case ListChangedType.ItemChanged:
                    if (inList != null)
                    {
                        foreach (var inItem in inList)
                        {
                            // If we can't find an item with the same Id, it's a new one.
                            T outItem = HelperClass.GetItemById(inItem.Id, outList);
                            if (outItem == null)
                            {
                                // The incoming object itself is stored, so later changes the
                                // caller makes to it also appear in the cache.
                                outList.Add(inItem);
                            }
                            else
                            {
                                // Sync the single item.
                                outItem.Sync(inItem);
                            }
                        }
                    }
                    break;
                case ListChangedType.ItemDeleted:
                    if (inList != null)
                    {
                        foreach (var inItem in inList)
                        {
                            // The items in inList only carry an Id, so look up the stored item by Id.
                            T outItem = HelperClass.GetItemById(inItem.Id, outList);
                            // If no cached item has the id, outItem is null and Remove finds
                            // nothing to remove unless a null entry is stored.
                            outList.Remove(outItem);
                        }
                    }
                    break;
            }
            // Raised on every call, including a Reset, a delete that matched nothing, and a null
            // inList.
            OnListChanged(new ItemChangedEventArgs<Type>(typeof (T)));
        }

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed on another thread between
        /// the null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void OnListChanged(ItemChangedEventArgs<Type> args)
        {
            var handler = ListChanged;
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// Streams the reply with its XmlReader and deserializes each element named
        /// SocialMediaAccount at any depth through ReadSubtree. It returns an empty list, not null,
        /// when none are present.
        /// </summary>
        private static List<SocialMediaAccount> GetSocialMediaAccounts(Message answer)
        {
            List<SocialMediaAccount> socialMediaAccounts = new List<SocialMediaAccount>();
            var reader = answer.GetXmlReader();
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "SocialMediaAccount")
                {
                    var socialMediaAccount = SocialMediaAccount.Deserialize(reader.ReadSubtree());
                    socialMediaAccounts.Add(socialMediaAccount);
                }
            }
            return socialMediaAccounts;
        }

        /// <summary>
        /// Used by UpdateSmartphone; GetSmartphoneListByGroupIdList and AddSmartphoneListToGroups
        /// repeat the same loop inline. Returns an empty list when the reply has no Smartphone
        /// elements.
        /// </summary>
        private static List<Smartphone> GetSmartphones(Message answer)
        {
            List<Smartphone> smartphoneList = new List<Smartphone>();
            var reader = answer.GetXmlReader();
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Smartphone")
                {
                    var smartphone = Smartphone.Deserialize(reader.ReadSubtree());
                    smartphoneList.Add(smartphone);
                }
            }
            return smartphoneList;
        }
    }
}
