/*
 * Routes SMS jobs to one shared account object per account id and drops accounts once they have no
 * jobs left. AddSmsJob registers an account on first use and queues jobs on it. SetRemovalFlag
 * acts as a nested hold counter that defers cleanup until every hold is released. The
 * account-finished event removes an account at once only when no hold is active. All access to the
 * account list happens under syncObject.
 */
namespace Cylerio.ASE.DataModel.Sms
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Cylerio.ASE.DataModel.Errors;
    using Cylerio.ASE.DataModel.EventArgs;
    using Cylerio.CommonLibrary.Logging;
    #endregion

    [ComVisible(false)]
    public class SmsManager
    {
        private readonly IList<ISmsAccount> _smsAccountList = new List<ISmsAccount>();
        private readonly object syncObject = new object();

        /// <summary>
        /// Number of outstanding SetRemovalFlag(true) calls; accounts are removed only while this
        /// is zero.
        /// </summary>
        private int _count;

        public void Dispose()
        {
        }

        /// <summary>
        /// A null job is ignored. A null account records an error on the job and forces the job
        /// done instead of queueing it. Otherwise the job goes to the account already registered
        /// with the same Id; the passed instance is registered only when no match exists.
        /// </summary>
        public void AddSmsJob(SmsJob job, SmsAccount smsAccount)
        {
            int id;
            SmsAccount currentSmsAccount = null;
            try
            {
                if (job == null)
                {
                    return;
                }

                if (smsAccount == null)
                {
                    id = job.Id;
                    job.AddError(new Error(id.ToString(), "Sms Account", "SmsAccount Not Found"));
                    job.ForceJobDone();
                    return;
                }

                lock (syncObject)
                {
                    // The loop casts every registered account to SmsAccount. Reusing the matching
                    // account means all jobs for one id share one account object.
                    foreach (SmsAccount tempAccount in _smsAccountList)
                    {
                        if (tempAccount.Id == smsAccount.Id)
                        {
                            currentSmsAccount = tempAccount;
                        }
                    }

                    if (currentSmsAccount == null)
                    {
                        AddSmsAccount(smsAccount);
                        currentSmsAccount = smsAccount;
                    }

                    currentSmsAccount.AddJobToList(job);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// For example, true, true, false leaves the count at 1 and removes nothing. The next false
        /// brings it to 0 and removes every account whose JobCount is 0.
        /// </summary>
        public void SetRemovalFlag(bool flag)
        {
            lock (syncObject)
            {
                try
                {
                    if (flag)
                    {
                        _count++;
                    }
                    else
                    {
                        _count--;
                        if (_count == 0)
                        {
                            // Remove the sms accounts that have no jobs left
                            IList<ISmsAccount> removalList = new List<ISmsAccount>();
                            // Candidates are collected first because removing from _smsAccountList
                            // while enumerating it would throw.
                            foreach (SmsAccount tempAccount in _smsAccountList)
                            {
                                if (tempAccount.JobCount == 0)
                                {
                                    removalList.Add(tempAccount);
                                }
                            }
                            foreach (ISmsAccount removalAccount in removalList)
                            {
                                RemoveSmsAccount(removalAccount);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        private void AddSmsAccount(ISmsAccount smsAccount)
        {
            _smsAccountList.Add(smsAccount);
            smsAccount.SmsAccountFinishedEvent += HandleSmsAccountFinishedEvent;   
        }

        /// <summary>
        /// Unsubscribes before disposing, so a disposed account no longer calls back into this
        /// manager.
        /// </summary>
        private void RemoveSmsAccount(ISmsAccount smsAccount)
        {
            _smsAccountList.Remove(smsAccount);
            smsAccount.SmsAccountFinishedEvent -= HandleSmsAccountFinishedEvent;
            smsAccount.Dispose();
        }

        private void HandleSmsAccountFinishedEvent(object sender, ItemChangedEventArgs<ISmsAccount> e)
        {
            SmsAccount smsAccount = e.Item as SmsAccount;
            if (smsAccount == null)
            {
                return;
            }
            lock (syncObject)
            {
                // While a hold is active, the account stays registered. It is removed later, when
                // SetRemovalFlag(false) brings the count to zero, if it still has no jobs.
                if (_count == 0 && smsAccount.JobCount == 0)
                {
                    RemoveSmsAccount(smsAccount);
                }
            }
        }
    }
}
