/*
 * Represents one SMS provider account and sends queued SMS jobs through a provider-specific
 * gateway on its own background thread. Jobs are added to jobList under syncObject, which also
 * starts the worker. The worker repeatedly copies the list, sends each job's pending items,
 * removes finished jobs and raises SmsAccountFinishedEvent once each time the list becomes empty.
 * The gateway is rebuilt when the provider changes, in Set and in Sync. Set supplies the message
 * length limit and network settings, which the constructor does not have. Accounts are also
 * written to and read from XML elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Sms.Gateways;
using Cylerio.CommonLibrary;
using Cylerio.CommonLibrary.Logging;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Sms
{
    [ComVisible(false)]
    public class SmsAccount : Id_Alias_Object, IDisposable, ISmsAccount
    {
        /// <summary>
        /// Raised on the worker thread, not on the caller's thread.
        /// </summary>
        public event EventHandler<ItemChangedEventArgs<ISmsAccount>> SmsAccountFinishedEvent;

        private ProviderType provider;
        private Gateway gateway;
        private string userName;
        private string password;
        private string from;
        /// <summary>
        /// With _maxSleepTime, it bounds the backoff delay in milliseconds used after unexpected
        /// gateway exceptions; sleepTime holds the current delay.
        /// </summary>
        private int _initialSleepTime;
        private int _maxSleepTime;
        private string parameters;
        /// <summary>
        /// Passed to each gateway constructor. It stays 0 until Set is called.
        /// </summary>
        private int _maxCharsOfSmsMessage;
        private int? domainId;

        private readonly List<SmsJob> jobList;
        private Thread workerThread;
        private readonly object syncObject;
        /// <summary>
        /// Read by the worker loop. Setting it true ends the loop once the current pass completes.
        /// </summary>
        private bool stopThread;
        protected int sleepTime;
        /// <summary>
        /// Makes SmsAccountFinishedEvent fire once per change from busy to idle, not on every idle
        /// poll.
        /// </summary>
        private bool _smsAccountFinished;

        #region Properties
        public ProviderType Provider
        {
            get { return provider; }
            set
            {
                // Only a real change rebuilds the gateway. The rebuild replaces the previous
                // gateway object, together with any network settings set on it.
                if (provider != value)
                {
                    provider = value;
                    SetGateway();
                }
            }
        }

        public string Parameters
        {
            get { return parameters; }
            set
            {
                if (parameters != value)
                {
                    parameters = value;
                    // Also pushed to the gateway, because SerializeObject writes the gateway's
                    // parameters rather than this field.
                    if (gateway != null)
                    {
                        gateway.Parameters = parameters;
                    }
                }
            }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string From
        {
            get { return from; }
            set { from = value; }
        }

        public int MaximumNumberOfSms
        {
            get { return maximumNumberOfSms; }
            set { maximumNumberOfSms = value; }
        }

        public int JobCount
        {
            get
            {
                // Locked because the worker removes jobs from the list concurrently.
                lock (syncObject)
                {
                    return jobList.Count;
                }
            }
        }

        /// <summary>
        /// Set from outside. The account counts as removable only when this is 0.
        /// </summary>
        public int Count { get; set; }

        public bool CanBeRemoved
        {
            get
            {
                return Count == 0;
            }
        }

        public int? DomainId
        {
            get { return domainId; }
            set { domainId = value; }
        }
        #endregion Properties

        /// <summary>
        /// Defaults to the CM provider, empty parameters and credentials, and 0 as the item limit
        /// passed to GetItemsToDo.
        /// </summary>
        public SmsAccount(int id,
                          string name,
                          string from)
            : this(id,
                   name,
                   ProviderType.CM,
                   "",
                   "",
                   "",
                   from,
                   0,
                   alias: null,
                   domainId: null)
        {
        }

        private int maximumNumberOfSms = 500;

        public SmsAccount(int id,
                          string name,
                          ProviderType provider,
                          string parameters,
                          string userName,
                          string password,
                          string from,
                          int maximumNumberOfSms,
                          int? alias = null,
                          int? domainId = null)
            : base(id,
                   alias,
                   name)
        {
            this.provider = provider;
            this.parameters = parameters;
            this.userName = userName;
            this.password = password;
            this.from = from;
            this.maximumNumberOfSms = maximumNumberOfSms;
            this.domainId = domainId;

            // jobList and syncObject are created before SetGateway, and the gateway is built with
            // _maxCharsOfSmsMessage still 0.
            jobList = new List<SmsJob>();
            syncObject = new object();

            SetGateway();
        }

        public void Dispose()
        {
            // Clears the queued jobs under the lock, then signals the worker to stop. The thread
            // is not joined and still works through any jobs it had already copied.
            lock (syncObject)
            {
                jobList.Clear();
            }
            stopThread = true;
        }

        public void Set(int initialSleepTime,
                         int maxSleepTime,
                         int maxCharsOfSmsMessage,
                         NetworkSettings networkSettings)
        {
            // Resets sleepTime to its initial value. SetGateway runs again so that the new gateway
            // gets the message length limit before it receives the network settings.
            _initialSleepTime = initialSleepTime;
            sleepTime = initialSleepTime;
            _maxSleepTime = maxSleepTime;
            _maxCharsOfSmsMessage = maxCharsOfSmsMessage;

            SetGateway();
            if (gateway != null)
            {
                gateway.NetworkSettings = networkSettings;
            }
        }

        public void StartThread()
        {
            // A new thread is started only when none exists or the last one has ended. stopThread
            // is cleared first so that an earlier Dispose does not end the new thread at once.
            if (workerThread == null || !workerThread.IsAlive)
            {
                stopThread = false;
                workerThread = new Thread(DoSmsJobs)
                {
                    IsBackground = true,
                    Name = "SmsAccountThread"
                };
                workerThread.Start();
            }
        }

        public void AddJobToList(SmsJob job)
        {
            try
            {
                lock (syncObject)
                {
                    // A job already in the list is not added twice. StartThread runs under the
                    // lock, so two concurrent AddJobToList calls cannot both start a thread.
                    if (!jobList.Contains(job))
                    {
                        jobList.Add(job);
                        StartThread();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public void RemoveJob(SmsJob job)
        {
            lock (syncObject)
            {
                if (job != null)
                {
                    jobList.Remove(job);
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Serializes this instance
        /// </summary>
        /// <returns>XML element</returns>
        public XmlElement SerializeObject(XmlDocument document, bool baseOnly = false)
        {
            try
            {
                // Id, Name and From are always written. baseOnly leaves out the provider,
                // credentials, limit, parameters, alias and domain id.
                var element = document.CreateElement(TagLibrary.SmsAccountTag);

                var elementId = document.CreateElement(TagLibrary.IdTag);
                elementId.InnerText = Id.ToString();
                element.AppendChild(elementId);

                var elementName = document.CreateElement(TagLibrary.NameTag);
                elementName.InnerText = Name;
                element.AppendChild(elementName);

                if (!baseOnly)
                {
                    var newElement = document.CreateElement(TagLibrary.ProviderTag);
                    // The provider is stored as its numeric byte value, which DeSerializeObject
                    // reads back with Byte.TryParse.
                    newElement.InnerText = ((byte) provider).ToString();
                    element.AppendChild(newElement);

                    var elementUserName = document.CreateElement(TagLibrary.UserNameTag);
                    elementUserName.InnerText = userName;
                    element.AppendChild(elementUserName);

                    var elementPassword = document.CreateElement(TagLibrary.PasswordTag);
                    elementPassword.InnerText = password;
                    element.AppendChild(elementPassword);
                }

                var elementFrom = document.CreateElement(TagLibrary.FromTag);
                elementFrom.InnerText = from;
                element.AppendChild(elementFrom);

                if (!baseOnly)
                {
                    var elementMaximumNumberOfSms = document.CreateElement(TagLibrary.MaximumNumberOfSmsTag);
                    elementMaximumNumberOfSms.InnerText = maximumNumberOfSms.ToString();
                    element.AppendChild(elementMaximumNumberOfSms);

                    var elementParameters = document.CreateElement(TagLibrary.ParametersTag);
                    // Parameters come from the gateway, so the element is empty when no gateway
                    // exists.
                    if (gateway != null)
                    {
                        elementParameters.InnerText = gateway.Parameters;
                    }
                    element.AppendChild(elementParameters);

                    // Alias and domain id are written only when they have values, so reading
                    // leaves them null otherwise.
                    if (Alias.HasValue)
                    {
                        var aliasElement = document.CreateElement(TagLibrary.AliasTag);
                        aliasElement.InnerText = Alias.ToString();
                        element.AppendChild(aliasElement);
                    }

                    if (domainId.HasValue)
                    {
                        var domainElement = document.CreateElement(TagLibrary.DomainIdTag);
                        domainElement.InnerText = domainId.ToString();
                        element.AppendChild(domainElement);
                    }
                }
                return element;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            return null;
        }

        public static SmsAccount DeSerializeObject(XmlElement element)
        {
            try
            {
                // Any other element name, or null, yields null. Values start at defaults, so a
                // missing child keeps, for example, provider CM and a limit of 0.
                if (element != null && element.Name == TagLibrary.SmsAccountTag)
                {
                    var id = 0;
                    int? alias = null;
                    var name = "";
                    var provider = ProviderType.CM;
                    var userName = "";
                    var password = "";
                    var parameters = "";
                    var from = "";
                    var maximumNumberOfSms = 0;
                    int? domainId = null;

                    foreach (XmlElement childNode in element)
                    {
                        var elementName = childNode.Name;
                        switch (elementName)
                        {
                            case TagLibrary.IdTag:
                                Int32.TryParse(childNode.InnerText, out id);
                                break;
                            case TagLibrary.NameTag:
                                name = childNode.InnerText;
                                break;
                            case TagLibrary.ProviderTag:
                                byte value;
                                if (!Byte.TryParse(childNode.InnerText, out value))
                                {
                                    // continue moves on to the next child, keeping the default
                                    // provider when the text is not a byte; the alias and domain
                                    // id cases work the same way.
                                    continue;
                                }
                                provider = (ProviderType)value;
                                break;
                            case TagLibrary.UserNameTag:
                                userName = childNode.InnerText;
                                break;
                            case TagLibrary.PasswordTag:
                                password = childNode.InnerText;
                                break;
                            case TagLibrary.ParametersTag:
                                parameters = childNode.InnerText;
                                break;
                            case TagLibrary.FromTag:
                                from = childNode.InnerText;
                                break;
                            case TagLibrary.MaximumNumberOfSmsTag:
                                Int32.TryParse(childNode.InnerText, out maximumNumberOfSms);
                                break;
                            case TagLibrary.AliasTag:
                                int smsAlias;
                                if (!Int32.TryParse(childNode.InnerText, out smsAlias))
                                {
                                    continue;
                                }
                                alias = smsAlias;
                                break;
                            case TagLibrary.DomainIdTag:
                                int smsDomainId;
                                if (!Int32.TryParse(childNode.InnerText, out smsDomainId))
                                {
                                    continue;
                                }
                                domainId = smsDomainId;
                                break;
                            // Unknown children are logged and otherwise ignored.
                            default:
                                Logger.LogError("Unknown element '" + elementName + "' encountered while deserializing.", TagLibrary.SmsAccountTag, "DeSerializeObject");
                                break;
                        }
                    }
                    // The new account has no network settings or message length limit until Set is
                    // called.
                    return new SmsAccount(id, name, provider, parameters, userName, password, from, maximumNumberOfSms, alias, domainId);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            return null;
        }

        public override void Sync(IId_Object idObject)
        {
            // An argument of another type is ignored. Fields are assigned directly, which bypasses
            // the Provider and Parameters setters. SetGateway is therefore called explicitly, and
            // the old gateway's network settings are copied onto the new one.
            var smsAccount = idObject as SmsAccount;
            if (smsAccount == null)
            {
                return;
            }
            Name = smsAccount.Name;
            userName = smsAccount.UserName;
            password = smsAccount.Password;
            from = smsAccount.From;
            provider = smsAccount.Provider;
            maximumNumberOfSms = smsAccount.maximumNumberOfSms;
            Alias = smsAccount.Alias;
            parameters = smsAccount.parameters;
            domainId = smsAccount.DomainId;
            var networkSettings = gateway != null ? gateway.NetworkSettings : null;
            SetGateway();
            if (gateway != null)
            {
                gateway.NetworkSettings = networkSettings;
            }
        }

        private void DoSmsJobs()
        {
            // Polls until stopThread is set. The job list is copied under the lock and processed
            // outside it, so AddJobToList and RemoveJob are not blocked while sending.
            while (!stopThread)
            {
                try
                {
                    SmsJob[] jobArray = null;
                    lock (syncObject)
                    {
                        if (jobList.Count > 0)
                        {
                            jobArray = jobList.ToArray();
                        }
                    }
                    if (jobArray != null && jobArray.Length > 0)
                    {
                        _smsAccountFinished = false;
                        foreach (SmsJob job in jobArray)
                        {
                            DoSmsJob(job);
                            // Only jobs that report done are removed. Others stay in the list and
                            // are handled again on the next pass.
                            if (job.IsJobDone)
                            {
                                RemoveJob(job);
                            }
                        }
                    }
                    else
                    {
                        if (_smsAccountFinished == false)
                        {
                            OnSmsAccountFinishedEvent(new ItemChangedEventArgs<ISmsAccount>(this));
                            _smsAccountFinished = true;
                        }
                        // Sleeps 1 ms between empty polls.
                        Thread.Sleep(1);
                    }
                }
                catch (Exception e)
                {
                    // An exception is logged and the loop continues, so the thread ends only
                    // through stopThread.
                    Logger.LogException(e);
                }
            }
        }

        private void DoSmsJob(SmsJob job)
        {
            // Fetches at most maximumNumberOfSms items from the job. Nothing is done when none are
            // returned.
            var itemsToDo = job.GetItemsToDo(maximumNumberOfSms);
            if (itemsToDo.Count < 1)
            {
                return;
            }
            string erroDescription = null;
            bool error = false;
            bool somethingIsWrong = false;
            bool sendOneByOne = false;
            try
            {
                var wrongPhoneNumberList = new List<ISms>();
                foreach (ISms smsItem in itemsToDo)
                {
                    // A number passes only if it is 9 to 18 characters long and made only of
                    // digits and '+', in any position. For example, "+1234567890" (11 characters)
                    // passes, while "12345678" fails on length.
                    var phoneNumberIsCorrect = true;
                    var phoneNumber = smsItem.PhoneNumber;
                    if (string.IsNullOrEmpty(phoneNumber))
                    {
                        phoneNumberIsCorrect = false;
                    }
                    else if (phoneNumber.Length < 9 || phoneNumber.Length > 18) // length of international number
                    {
                        phoneNumberIsCorrect = false;
                    }
                    else if (phoneNumber.Any(character => !char.IsDigit(character) && character != '+')) // only digits and + are allowed
                    {
                        phoneNumberIsCorrect = false;
                    }
                    if (!phoneNumberIsCorrect)
                    {
                        // Each rejected number is recorded as an error and counted as done with
                        // error, then dropped from the items to send.
                        var smsError = new SmsError(job.Id.ToString(), "Sms", "Phone number is invalid");
                        smsError.AddressList.Add(smsItem.PhoneNumber);
                        job.AddError(smsError);
                        job.IncreaseDoneWithErrorListCount(1);
                        wrongPhoneNumberList.Add(smsItem);
                    }
                }
                foreach (ISms wrongItem in wrongPhoneNumberList)
                {
                    itemsToDo.Remove(wrongItem);
                }
                if (itemsToDo.Count == 0)
                {
                    return;
                }
                // The sender text is cut to 11 characters. The field itself is changed, so the
                // shorter value persists for later jobs and for serialization.
                if (from.Length > 11)
                {
                    from = from.Remove(11);
                }
                // In batch mode, itemListToSend is the same list object as itemsToDo, so clearing
                // it after a success or a final error empties itemsToDo and ends the loop. In
                // one-by-one mode, each pass takes the first item off itemsToDo and sends it
                // alone.
                do
                {
                    error = false;
                    IList<ISms> itemListToSend;
                    if (sendOneByOne)
                    {
                        itemListToSend = new List<ISms> { itemsToDo[0] };
                        itemsToDo.RemoveAt(0);
                    }
                    else
                    {
                        itemListToSend = itemsToDo;
                    }

                    try
                    {
                        // The gateway returns null or empty on success and an error text
                        // otherwise.
                        erroDescription = gateway.DoSmsJob(job, itemListToSend, userName, password, @from);

                        // error is empty if the sms is sent
                        if (string.IsNullOrEmpty(erroDescription))
                        {
                            job.AddSuccessfulItems(itemListToSend);
                            itemListToSend.Clear();
                        }
                        else
                        {
                            // An error text counts as a final failure: the items are counted as
                            // done with error and are not retried.
                            error = true;
                            somethingIsWrong = false;
                        }
                        // Any normal gateway return, whether a success or an error text, resets
                        // the backoff delay.
                        sleepTime = _initialSleepTime;
                    }
                    catch (SmsException smsException)
                    {
                        // On a batch, Wrong_Recipients switches to one-by-one mode without
                        // recording an error. On a single item, it becomes a final error and the
                        // mode returns to batch. Example: for A, B, C with B rejected, the batch
                        // fails, A is sent alone, B fails, and C is sent as a new batch.
                        if (smsException.SmsErrorCode == SmsErrorCode.Wrong_Recipients)
                        {
                            if (itemListToSend.Count > 1)
                            {
                                sendOneByOne = true;
                            }
                            else
                            {
                                sendOneByOne = false;
                                error = true;
                                somethingIsWrong = false;
                                erroDescription = Error.FormatException(smsException);
                            }
                        }
                        else
                        {
                            error = true;
                            somethingIsWrong = false;
                            erroDescription = Error.FormatException(smsException);
                        }
                        Logger.LogException(smsException);
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are treated as temporary: the items go to the job's
                        // retry list instead of being counted as failed. The thread waits with a
                        // doubling delay capped at _maxSleepTime; for example, starting at 500
                        // with a 2000 cap, it sleeps 500, 1000, 2000, 2000 ms.
                        error = true;
                        erroDescription = Error.FormatException(e);
                        somethingIsWrong = true;
                        Thread.Sleep(sleepTime);
                        sleepTime = sleepTime * 2;
                        if (sleepTime > _maxSleepTime)
                        {
                            sleepTime = _maxSleepTime;
                        }
                        Logger.LogException(e);
                    }

                    if (error)
                    {
                        // The error lists the numbers of all items in the attempt that just
                        // failed.
                        var smsError = new SmsError(job.Id.ToString(), "Sms", erroDescription);
                        foreach (ISms item in itemListToSend)
                        {
                            smsError.AddressList.Add(item.PhoneNumber);
                        }
                        job.AddError(smsError);
                        if (somethingIsWrong)
                        {
                            job.AddToRetryList(itemListToSend);
                        }
                        else
                        {
                            job.IncreaseDoneWithErrorListCount(itemListToSend.Count);
                        }
                        // In batch mode this also empties itemsToDo and ends the loop. In
                        // one-by-one mode only the single-item list is affected.
                        if (!sendOneByOne)
                        {
                            itemListToSend.Clear();
                        }
                    }
                } while (itemsToDo.Count > 0);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private void SetGateway()
        {
            // An unknown provider leaves the current gateway unchanged, which is null if the
            // constructor meets one. A newly built gateway has no network settings, so Set and
            // Sync assign them afterwards.
            switch (provider)
            {
                case ProviderType.Mollie:
                    gateway = new MollieGateway(_maxCharsOfSmsMessage);
                    break;
                case ProviderType.CM:
                    gateway = new CMGateway(_maxCharsOfSmsMessage);
                    break;
                case ProviderType.CSoft:
                    gateway = new CSoftGateway(_maxCharsOfSmsMessage);
                    break;
                case ProviderType.MessageBird:
                    gateway = new MessageBirdGateway(_maxCharsOfSmsMessage);
                    break;
                default:
                    break;
            }
            if (gateway != null)
            {
                gateway.Parameters = parameters;
            }
        }

        private void OnSmsAccountFinishedEvent(ItemChangedEventArgs<ISmsAccount> args)
        {
            if (SmsAccountFinishedEvent != null)
            {
                SmsAccountFinishedEvent(this, args);
            }
        }
    }
}
