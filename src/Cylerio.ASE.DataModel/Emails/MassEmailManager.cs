/*
 * Routes email jobs to SMTP server objects kept in a shared list, reusing one instance per server
 * Id so that the server gets every job meant for it. All access to the list and to the removal
 * counter goes through syncObject. SetRemovalFlag works as a nesting counter: while it is above
 * zero, idle servers stay registered. When it drops back to zero, servers without jobs are removed
 * and disposed. A server that reports itself finished is removed right away only if the counter is
 * zero.
 */
using System;
using System.Collections.Generic;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.Logging;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Emails
{
    [ComVisible(false)]
    public class MassEmailManager
    {
        /// <summary>
        /// Guards smtpServerList and _count across callers and the servers' finished events.
        /// </summary>
        private readonly object syncObject = new object();
        private readonly List<ISmtpServer> smtpServerList;
        /// <summary>
        /// Number of SetRemovalFlag(true) calls not yet matched by a false call. Removal happens
        /// only when it is zero.
        /// </summary>
        private int _count;

        public MassEmailManager()
        {
            smtpServerList = new List<ISmtpServer>();
        }

        public void Dispose()
        {
        }

        public void AddEmailJob(EmailJob job, List<SmtpServer> smtpServers)
        {
            // A null job is ignored. With no servers, the job gets an error and is forced done
            // without being sent.
            if (job == null)
            {
                return;
            }

            if (smtpServers == null || smtpServers.Count == 0)
            {
                job.AddError(new Error(job.Id.ToString(), TagLibrary.SmtpServerTag, "SmtpServers Not Found"));
                job.ForceJobDone();
                return;
            }

            lock (syncObject)
            {
                try
                {
                    foreach (var smtpServer in smtpServers)
                    {
                        SmtpServer smtpToUse = null;
                        // Looks for a registered server with the same Id; if several match, the
                        // last one is used. The passed-in object is registered only when none
                        // matches, so later jobs for that Id go to the first registered instance.
                        foreach (SmtpServer smtp in smtpServerList)
                        {
                            if (smtp.Id == smtpServer.Id)
                            {
                                smtpToUse = smtp;
                            }
                        }

                        if (smtpToUse == null)
                        {
                            AddSmtpServer(smtpServer);
                            smtpToUse = smtpServer;
                        }
                        smtpToUse.AddJobToList(job);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            }
        }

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
                        // False calls must pair with earlier true calls; for example, true, true,
                        // false leaves the count at 1 and removes nothing.
                        _count--;
                        if (_count == 0)
                        {
                            // Idle servers are collected first because removing from
                            // smtpServerList while enumerating it would throw.
                            IList<ISmtpServer> removeList = new List<ISmtpServer>();
                            foreach (SmtpServer smtp in smtpServerList)
                            {
                                if (smtp.JobCount == 0)
                                {
                                    removeList.Add(smtp);
                                }
                            }
                            foreach (ISmtpServer smtpServer in removeList)
                            {
                                RemoveSmtpServer(smtpServer);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            }
        }

        private void AddSmtpServer(ISmtpServer smtpServer)
        {
            smtpServerList.Add(smtpServer);
            // Subscribing here and unsubscribing in RemoveSmtpServer keeps the handler attached
            // only while the server is in the list.
            smtpServer.SmtpServerFinishedEvent += HandleSmtpServerFinishedEvent;
        }

        private void RemoveSmtpServer(ISmtpServer smtpServer)
        {
            smtpServerList.Remove(smtpServer);
            smtpServer.SmtpServerFinishedEvent -= HandleSmtpServerFinishedEvent;
            smtpServer.Dispose();
        }

        private void HandleSmtpServerFinishedEvent(object sender, ItemChangedEventArgs<ISmtpServer> args)
        {
            // Events whose item is not an SmtpServer are ignored.
            var smtpServer = args.Item as SmtpServer;
            if (smtpServer == null)
            {
                return;
            }
            lock (syncObject)
            {
                if (_count == 0 && smtpServer.JobCount == 0)
                {
                    RemoveSmtpServer(smtpServer);
                }
            }
        }
    }
}
