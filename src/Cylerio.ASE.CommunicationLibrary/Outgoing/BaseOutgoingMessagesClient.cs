/*
 * Turns calls on the subscription facade into request messages for a remote server and converts
 * the answers back into return values. Nearly every method takes the same path: it gets a fresh id
 * from Message.GenerateMessageId and has a static *MessageLibrary builder create the request with
 * _serverId. It then calls SendAndWaitForAnswer on the shared MessageProcessor and maps the answer
 * to a bool, the raw Message, the answer's XmlMessage string, or objects deserialized from the
 * answer's XML. The two readonly fields set in the constructor are the only shared state, so the
 * methods depend on no call order. Each method catches every exception, logs it through Logger and
 * returns its failure value (false, null or -1), so callers never see the exception itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.CommunicationLibrary.MessageLibraries;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Communication;
using Cylerio.ASE.DataModel.Configuration;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.Emails;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.ASE.DataModel.Sms;
using Cylerio.ASE.DataModel.Smartphones;
using Cylerio.ASE.DataModel.SocialMedia;
using Cylerio.CommonLibrary.Database;
using Cylerio.CommonLibrary.Logging;
using Cylerio.ASE.DataModel.Alerts.Location;
using Alert = Cylerio.ASE.DataModel.Alerts.Alert;
using Email = Cylerio.ASE.DataModel.Emails.Email;
using Message = Cylerio.ASE.DataModel.Communication.Message;

namespace Cylerio.ASE.CommunicationLibrary.Outgoing
{
    /// <summary>
    /// The class holds no mutable state, so one instance can serve any mix of domain, site, group,
    /// contact, server, template and configuration requests. ComVisible(false) keeps this type out
    /// of the COM type library even if the assembly is exported to COM.
    /// </summary>
    [ComVisible(false)]
    public class BaseOutgoingMessagesClient : ISubscriptionFacade
    {
        /// <summary>
        /// Set once in the constructor and passed as the first argument to every message builder,
        /// so each outgoing request carries the same server id.
        /// </summary>
        readonly string _serverId;
        /// <summary>
        /// The only channel to the remote side. Every method sends through SendAndWaitForAnswer,
        /// except SendStatusRequestMessage, which uses Send and takes no answer.
        /// </summary>
        readonly MessageProcessor _messageProcessor;

        /// <summary>
        /// Neither argument is checked here. A null processor shows up only when a method first
        /// uses it: the NullReferenceException is caught and logged there, and that method returns
        /// its failure value.
        /// </summary>
        public BaseOutgoingMessagesClient(MessageProcessor messageProcessor, string serverId)
        {
            _messageProcessor = messageProcessor;
            _serverId = serverId;
        }

        /// <summary>
        /// Pattern for the bool methods: the answer's content is never read, so any non-null answer
        /// counts as success. Example: an answer whose XML reports an error still yields true,
        /// while a null answer or any exception while building or sending yields false.
        /// </summary>
        public bool CreateDomain(DataModel.DataObject.Domain domain)
        {
            try
            {
                // Each request gets its own id, so two calls never share a message id even when
                // they carry the same domain.
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainMessageLibrary.CreateCreateDomainMessage(_serverId, messageId, domain);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                // Only the presence of an answer is tested, not its MessageType or body.
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so builder errors, serialization errors
                // and transport errors all reach the caller as the same false.
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same contract as CreateDomain: true for any non-null answer, false for a null answer or
        /// a caught exception.
        /// </summary>
        public bool UpdateDomain(DataModel.DataObject.Domain domain)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainMessageLibrary.CreateUpdateDomainMessage(_serverId, messageId, domain);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The id list goes to the builder unchanged; a null or empty list is not handled here, and
        /// any exception the builder throws ends in false.
        /// </summary>
        public bool DeleteDomains(List<int> ids)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainMessageLibrary.CreateDeleteDomainMessage(_serverId, messageId, ids);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }
        
        /// <summary>
        /// Pattern for the list getters: an empty list means an answer arrived but held no usable
        /// items (or no answer came), while null means an exception was caught. Callers that need
        /// to tell "nothing found" from "failed" must check for null, not for Count == 0.
        /// </summary>
        public List<DataModel.DataObject.Domain> GetDomains(IList<int> list)
        {
            try
            {
                // Created before sending, so the method returns an empty list rather than null
                // when the answer is null or has no message element.
                var domains = new List<DataModel.DataObject.Domain>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainMessageLibrary.CreateGetDomainsMessage(_serverId, messageId, list);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    // GetMessageElement yields the element whose children are the serialized
                    // domains; when it is null the list stays empty.
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        // Cast<XmlElement> throws InvalidCastException if any child node is not an
                        // element, such as a comment or text node; the catch then turns the whole
                        // call into null. Children that DeSerializeObject returns null for are
                        // dropped: three children with one unreadable give a list of two.
                        domains.AddRange(xmlElement.Cast<XmlElement>().Select(DataModel.DataObject.Domain.DeSerializeObject).Where(domain => domain != null));
                    }
                }

                return domains;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            // Reached only after an exception, because the try block returns on every other path.
            return null;
        }

        /// <summary>
        /// Returns the raw answer so the caller can read its contents itself. The null test is only
        /// a pass-through: a null answer and a caught exception both give null.
        /// </summary>
        public Message DomainListChanged(DomainListChangedObject domainListChangedObject)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainMessageLibrary.CreateAsDomainListChangedMessage(_serverId, messageId, domainListChangedObject);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// All three criteria go to the builder unchanged. The device count is not extracted here;
        /// the caller must parse it from the returned answer.
        /// </summary>
        public Message GetNumberOfDevicesByGisInformation(int msDomainId, Gis gisInformation, ProgramType programType)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainMessageLibrary.CreateGetNumberOfDevicesByGisInformationMessage(_serverId, messageId, msDomainId, gisInformation, programType);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Raw-answer variant for sites: no deserialization happens here, unlike GetAvailableSites,
        /// which returns Site objects.
        /// </summary>
        public Message GetSitesBySiteIds(IList<int> siteIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateGetSitesBySiteIdsMessage(_serverId, messageId, siteIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same empty-versus-null contract as GetDomains. Only the single id is sent; any filtering
        /// happens on the remote side.
        /// </summary>
        public List<Site> GetAvailableSites(int id)
        {
            try
            {
                var sites = new List<Site>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateGetAvailableSitesMessage(_serverId, messageId, id);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        // Each child element goes through Site.DeSerializeObject, and null results
                        // are filtered out before being added.
                        sites.AddRange(xmlElement.Cast<XmlElement>().Select(Site.DeSerializeObject).Where(site => site != null));
                    }
                }

                return sites;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Shares CreateGetSitesMessage with GetSitesByMsSiteIds. The false flag is the only thing
        /// that separates this request from that one, so swapping the flag changes how the remote
        /// side reads the id list.
        /// </summary>
        public Message GetSitesByMsDomainIds(IList<int> domainIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateGetSitesMessage(_serverId, messageId, domainIdList, false);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same builder as GetSitesByMsDomainIds but with the flag set to true, so the id list is
        /// sent under the other interpretation.
        /// </summary>
        public Message GetSitesByMsSiteIds(IList<int> msSiteIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateGetSitesMessage(_serverId, messageId, msSiteIdList, true);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True for any non-null answer; the created site is not read back, so any id assigned
        /// remotely is not returned here.
        /// </summary>
        public bool CreateSite(Site site)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateCreateSiteMessage(_serverId, messageId, site);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// True for any answer, even one that reports the update was refused.
        /// </summary>
        public bool UpdateSite(Site site)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateUpdateSiteMessage(_serverId, messageId, site);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The ids go out in one request; the result says only whether an answer came, not how many
        /// sites were deleted.
        /// </summary>
        public bool DeleteSites(List<int> ids)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateDeleteSiteMessage(_serverId, messageId, ids);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Forwards a list-change notification and hands back the whole answer, or null when there
        /// is none or an exception was caught.
        /// </summary>
        public Message SiteListChanged(SiteListChangedObject siteListChangedObject)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SiteMessageLibrary.CreateAsSiteListChangedMessage(_serverId, messageId, siteListChangedObject);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The cast gives the null argument the IList&lt;int&gt; type so it binds to that parameter
        /// of CreateGetGroupsMessage; the builder receives null rather than an empty list.
        /// </summary>
        public Message GetGroups()
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateGetGroupsMessage(_serverId, messageId, (IList<int>) null);

                // The processor's result is returned directly, so a null answer passes through as
                // null without a separate check.
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same as the parameterless GetGroups, but with an explicit id list; passing null here
        /// sends the same request as GetGroups().
        /// </summary>
        public Message GetGroups(IList<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateGetGroupsMessage(_serverId, messageId, groupIdList);
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The programType argument travels with the domain ids; the answer is returned as is for
        /// the caller to parse.
        /// </summary>
        public Message GetGroupsByMsDomainIds(IList<int> msDomainIdList, ProgramType programType)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateGetGroupsByMsDomainIdsMessage(_serverId, messageId, msDomainIdList, programType);
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The null test before returning is equivalent to returning the answer directly: null in,
        /// null out.
        /// </summary>
        public Message GetGroupsByMsSiteIds(IList<int> msSiteIdList, ProgramType programType)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateGetGroupsByMsSiteIdsMessage(_serverId, messageId, msSiteIdList, programType);

                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// C# overload resolution matters here: a caller passing a List&lt;int&gt; binds to
        /// DeleteGroups(List&lt;int&gt;), which returns the answer XML as a string. Only an
        /// argument typed as IList&lt;int&gt; reaches this bool version. Both send the same delete
        /// request.
        /// </summary>
        public bool DeleteGroups(IList<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateDeleteGroupMessage(_serverId, messageId, groupIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Bool overload without a site. The two-argument CreateGroup returns the answer Message
        /// instead.
        /// </summary>
        public bool CreateGroup(Group group)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateCreateGroupMessage(_serverId, messageId, group);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The nullable msSiteId is forwarded as is, including null. The answer is returned
        /// directly, so the caller can read it, for example for an id assigned remotely.
        /// </summary>
        public Message CreateGroup(Group group, int? msSiteId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateCreateGroupMessage(_serverId, messageId, group, msSiteId);
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same request as UpdateAndReturnGroup, but only whether an answer arrived is reported.
        /// </summary>
        public bool UpdateGroup(Group group)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateUpdateGroupMessage(_serverId, messageId, group);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Builds exactly the same update request as UpdateGroup, but returns the answer's
        /// XmlMessage so the caller can read what the remote side sent back. The result is null
        /// when there is no answer or an exception was caught.
        /// </summary>
        public string UpdateAndReturnGroup(Group group)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateUpdateGroupMessage(_serverId, messageId, group);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Chosen over the IList&lt;int&gt; overload whenever the argument's static type is
        /// List&lt;int&gt;. It returns the raw answer XML rather than a bool.
        /// </summary>
        public string DeleteGroups(List<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateDeleteGroupMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns deserialized groups for one id and program type, with the empty-list-versus-null
        /// contract of GetDomains.
        /// </summary>
        public List<Group> GetAvailableGroups(int id, ProgramType programType)
        {
            try
            {
                var groups = new List<Group>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateGetAvailableGroupsMessage(_serverId, messageId, id, programType);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        // Unreadable group elements become null in Group.DeSerializeObject and are
                        // skipped rather than failing the call.
                        groups.AddRange(xmlElement.Cast<XmlElement>().Select(Group.DeSerializeObject).Where(group => group != null));
                    }
                }

                return groups;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Raw-answer counterpart of GetAvailableGroups, keyed by the MS site id; nothing is
        /// deserialized here.
        /// </summary>
        public Message GetAvailableGroupsByMsSiteId(int msSiteId, ProgramType programType)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateGetAvailableGroupsByMsSiteIdMessage(_serverId, messageId, msSiteId, programType);

                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The single group id is wrapped in a one-element list because the builder takes a list.
        /// Example: AddGroupToSite(4, 9) sends site 4 with group list [9].
        /// </summary>
        public bool AddGroupToSite(int siteId, int groupId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateAddGroupsToSiteMessage(_serverId, messageId, siteId, new List<int> {groupId});
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Mirror of AddGroupToSite: the one group id becomes a one-element list for the remove
        /// builder.
        /// </summary>
        public bool RemoveGroupFromSite(int siteId, int groupId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateRemoveGroupsFromSiteMessage(_serverId, messageId, siteId, new List<int> {groupId});
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// ToList copies the ids into a List&lt;int&gt; for the builder. A null groupIdList makes
        /// ToList throw ArgumentNullException, which is caught, so the method returns null.
        /// </summary>
        public string AddGroupsToSiteByMsSiteId(int msSiteId, IList<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateAddGroupsToSiteByMsSiteIdsMessage(_serverId, messageId, msSiteId, groupIdList.ToList());
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same copy-to-List step as AddGroupsToSiteByMsSiteId; a null list ends in null through
        /// the catch.
        /// </summary>
        public string RemoveGroupsFromSiteByMsSiteId(int msSiteId, IList<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GroupMessageLibrary.CreateRemoveGroupsFromSiteByMsSiteIdsMessage(_serverId, messageId, msSiteId, groupIdList.ToList());
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Unlike most methods, the message id is generated inline in the builder call; the effect
        /// is the same, a fresh id per request.
        /// </summary>
        public List<SmtpServer> GetSmtpServers(IList<int> smtpServerIdList)
        {
            try
            {
                var smtpServerList = new List<SmtpServer>();

                Message newMessage = SmtpServerMessageLibrary.CreateGetSmtpServersMessage(_serverId, Message.GenerateMessageId(), smtpServerIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        // Servers that fail to deserialize are dropped. Example: two children,
                        // both valid, give a list of two; zero children give an empty list.
                        smtpServerList.AddRange(xmlElement.Cast<XmlElement>().Select(SmtpServer.DeSerializeObject).Where(server => server != null));
                    }
                }

                return smtpServerList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True only when an answer came back, with no look at its content.
        /// </summary>
        public bool CreateSmtpServer(SmtpServer smtpServer)
        {
            try
            {
                Message newMessage = SmtpServerMessageLibrary.CreateCreateSmtpServerMessage(_serverId, Message.GenerateMessageId(), smtpServer);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same contract as CreateSmtpServer: true for any answer, false for none or an exception.
        /// </summary>
        public bool UpdateSmtpServer(SmtpServer smtpServer)
        {
            try
            {
                Message newMessage = SmtpServerMessageLibrary.CreateUpdateSmtpServerMessage(_serverId, Message.GenerateMessageId(), smtpServer);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes by id list; the bool reports only that an answer arrived.
        /// </summary>
        public bool DeleteSmtpServer(List<int> idList)
        {
            try
            {
                Message newMessage = SmtpServerMessageLibrary.CreateDeleteSmtpServerMessage(_serverId, Message.GenerateMessageId(), idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same contract as GetSmtpServers, but the request is built from a single id instead of a
        /// list.
        /// </summary>
        public List<SmtpServer> GetAvailableSmtpServers(int id)
        {
            try
            {
                var smtpServerList = new List<SmtpServer>();

                Message newMessage = SmtpServerMessageLibrary.CreateGetAvailableSmtpServersMessage(_serverId, Message.GenerateMessageId(), id);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        smtpServerList.AddRange(xmlElement.Cast<XmlElement>().Select(SmtpServer.DeSerializeObject).Where(server => server != null));
                    }
                }

                return smtpServerList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The siteId argument goes to the site-based builder, and the single server id is wrapped
        /// in a one-element list.
        /// </summary>
        public bool AddSmtpServerToDomain(int siteId, int smtpServerId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmtpServerMessageLibrary.CreateAddSmtpServersToSiteMessage(_serverId, messageId, siteId, new List<int> {smtpServerId});
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Counterpart of AddSmtpServerToDomain using the remove builder; one server id becomes a
        /// one-element list.
        /// </summary>
        public bool RemoveSmtpServerFromSite(int siteId, int smtpServerId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmtpServerMessageLibrary.CreateRemoveSmtpServersFromSiteMessage(_serverId, messageId, siteId, new List<int> {smtpServerId});
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// All four arguments are forwarded unchanged to the confirmation builder; success means
        /// only that an answer arrived.
        /// </summary>
        public bool AddEmailToConfirm(int alias, Email email, int smtpServerAlias, int templateId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateAddEmailToConfirmMessage(_serverId, messageId, alias, email, smtpServerAlias, templateId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The Guid is the only input; true for any answer, even one that rejects the confirmation.
        /// </summary>
        public bool ConfirmEmail(Guid emailGuid)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateConfirmEmailMessage(_serverId, messageId, emailGuid);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Adds the email to the group identified by alias; the result does not say whether the
        /// address was already present.
        /// </summary>
        public bool AddEmailToGroupByAlias(int alias, Email email)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateAddEmailToGroupByAliasMessage(_serverId, messageId, alias, email);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns the answer XML rather than a bool, so the caller can read the remote result;
        /// null for no answer or an exception.
        /// </summary>
        public string AddEmailToGroup(Email email)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateAddEmailToGroupMessage(_serverId, messageId, email);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The list goes out in a single request; the answer Message is returned directly, null
        /// included.
        /// </summary>
        public Message AddEmailListToGroup(int groupId, List<Email> emailList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateAddEmailListToGroupMessage(_serverId, messageId, groupId, emailList);
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Uses the delete-emails builder with the given ids and returns the raw answer XML.
        /// </summary>
        public string RemoveEmailsFromGroup(List<int> emailIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateDeleteEmailsMessage(_serverId, messageId, emailIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The list of group aliases and the single address go out together in one request; true
        /// for any answer.
        /// </summary>
        public bool DeleteEmailByGroupAliasAndEmailAddress(List<int> groupAliases, string emailAddress)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateDeleteEmailByGroupAliasAndEmailAddressMessage(_serverId, messageId, groupAliases, emailAddress);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The method takes the address first, but the builder takes the group ids first; the
        /// arguments are reordered here, and any change to either signature must keep them matched.
        /// </summary>
        public string DeleteEmailsByEmailAddressAndGroupId(string emailAddress, List<int> groupIds)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateDeleteEmailByGroupIdsAndEmailAddressMessage(_serverId, messageId, groupIds, emailAddress);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the answer XML of the update request; it sends the same request as
        /// UpdateAndReturnEmail.
        /// </summary>
        public string UpdateEmail(Email email)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateUpdateEmailMessage(_serverId, messageId, email);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Builds the same request with CreateUpdateEmailMessage as UpdateEmail and also returns
        /// the answer's XmlMessage, so both methods give the same result for the same email.
        /// </summary>
        public string UpdateAndReturnEmail(Email email)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateUpdateEmailMessage(_serverId, messageId, email);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches the emails of one MS site and deserializes them, with the same
        /// empty-list-versus-null contract as GetDomains.
        /// </summary>
        public List<Email> GetEmailListFromDefaultGroupByMsSiteId(int msSiteId)
        {
            try
            {
                var emailList = new List<Email>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateGetEmailsFromSiteMessage(_serverId, messageId, msSiteId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        // Email.DeSerializeObject results that are null are filtered out, so
                        // unreadable entries shrink the list instead of failing the call.
                        emailList.AddRange(xmlElement.Cast<XmlElement>().Select(Email.DeSerializeObject).Where(email => email != null));
                    }
                }

                return emailList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The nullable startIndex and count are forwarded unchanged, nulls included, so paging is
        /// left entirely to the builder and the remote side.
        /// </summary>
        public Message GetEmailsByGroupIds(List<int> groupListId, int? startIndex, int? count)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateGetEmailListByGroupIdListMessage(_serverId, messageId, groupListId, startIndex, count);
                Message message = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (message != null)
                {
                    return message;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches by email ids and returns the whole answer; the null check is a plain
        /// pass-through.
        /// </summary>
        public Message GetEmailList(List<int> emailIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateGetEmailListMessage(_serverId, messageId, emailIdList);
                Message message = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (message != null)
                {
                    return message;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Note the argument order: the builder takes msSiteId before emailAddress and description,
        /// unlike this method's parameters.
        /// </summary>
        public bool AddEmailToSite(string emailAddress, string description, int msSiteId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateAddEmailToSiteMessage(_serverId, messageId, msSiteId, emailAddress, description);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Again the site id is moved ahead of the address when calling the builder; true for any
        /// answer.
        /// </summary>
        public bool DeleteEmailBySiteId(string emailAddress, int msSiteId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EmailMessageLibrary.CreateDeleteEmailFromSiteMessage(_serverId, messageId, msSiteId, emailAddress);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// All six values, including the url info and keyword strings, are forwarded unchanged;
        /// success means only that an answer arrived.
        /// </summary>
        public bool AddSmsToConfirm(int alias, Sms sms, string urlInfo, string keyword, int smsAccountAlias, int templateId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateAddSmsToConfirmMessage(_serverId, messageId, alias, sms, urlInfo, keyword, smsAccountAlias, templateId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Needs no Sms object: the phone number plus keyword, url info, account alias and template
        /// id make up the request.
        /// </summary>
        public bool ConfirmSms(string phoneNumber, string keyword, string urlInfo, int smsAccountAlias, int templateId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateConfirmSmsMessage(_serverId, messageId, phoneNumber, keyword, urlInfo, smsAccountAlias, templateId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The alias-based overload of AddSmsToGroup. The overload taking only an Sms uses a
        /// different builder and returns the answer XML instead of a bool.
        /// </summary>
        public bool AddSmsToGroup(int alias, Sms sms, string urlInfo, int smsAccountAlias, int templateId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateAddSmsToGroupByAliasMessage(_serverId, messageId, alias, sms, urlInfo, smsAccountAlias, templateId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Like DeleteEmailByGroupAliasAndEmailAddress, but it also carries url info, account alias
        /// and template id.
        /// </summary>
        public bool DeleteSmsByGroupAliasAndPhoneNumber(List<int> groupAliases, string phoneNumber, string urlInfo, int smsAccountAlias, int templateId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateDeleteSmsByGroupAliasesAndPhoneNumberMessage(_serverId, messageId, groupAliases, phoneNumber, urlInfo, smsAccountAlias, templateId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The overload taking only an Sms; it builds with CreateAddSmsToGroupMessage and returns
        /// the answer's XmlMessage or null.
        /// </summary>
        public string AddSmsToGroup(Sms sms)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message message = SmsMessageLibrary.CreateAddSmsToGroupMessage(_serverId, messageId, sms);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(message);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// One request for the whole list; the answer is returned directly so the caller can
        /// inspect per-item results.
        /// </summary>
        public Message AddSmsListToGroup(int groupId, List<Sms> smsList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message message = SmsMessageLibrary.CreateAddSmsListToGroupMessage(_serverId, messageId, groupId, smsList);
                return _messageProcessor.SendAndWaitForAnswer(message);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the raw answer XML of the delete; null when there is no answer or an exception
        /// was caught.
        /// </summary>
        public string DeleteSmsList(List<int> smsIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateDeleteSmsListMessage(_serverId, messageId, smsIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The processor's result is returned directly, so null means no answer or a caught
        /// exception.
        /// </summary>
        public Message UpdateSms(Sms sms)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message message = SmsMessageLibrary.CreateUpdateSmsMessage(_serverId, messageId, sms);
                return _messageProcessor.SendAndWaitForAnswer(message);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends the whole list in one update request and returns the answer unchanged.
        /// </summary>
        public Message UpdateSmsListByGroupIdAndPhoneNumber(List<Sms> smsList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message message = SmsMessageLibrary.CreateUpdateSmsListByGroupIdAndPhoneNumberMessage(_serverId, messageId, smsList);
                return _messageProcessor.SendAndWaitForAnswer(message);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// As with AddEmailToSite, the builder takes msSiteId first, then phone number and
        /// description.
        /// </summary>
        public bool AddSmsToSite(string phoneNumber, string description, int msSiteId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateAddSmsToSiteMessage(_serverId, messageId, msSiteId, phoneNumber, description);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The site id goes ahead of the phone number in the builder call; true for any answer.
        /// </summary>
        public bool DeleteSmsBySiteId(string phoneNumber, int msSiteId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateDeleteSmsFromSiteMessage(_serverId, messageId, msSiteId, phoneNumber);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Delete counterpart of UpdateSmsListByGroupIdAndPhoneNumber, built from the same kind of
        /// list.
        /// </summary>
        public Message DeleteSmsListByGroupIdAndPhoneNumber(List<Sms> smsList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message message = SmsMessageLibrary.CreateDeleteSmsListByGroupIdAndPhoneNumberMessage(_serverId, messageId, smsList);
                return _messageProcessor.SendAndWaitForAnswer(message);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the Sms entries of one MS site with the empty-list-versus-null contract;
        /// unreadable entries are dropped.
        /// </summary>
        public List<Sms> GetSmsListFromDefaultGroupByMsSiteId(int msSiteId)
        {
            try
            {
                var smsList = new List<Sms>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateGetSmsListFromSiteMessage(_serverId, messageId, msSiteId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        smsList.AddRange(xmlElement.Cast<XmlElement>().Select(Sms.DeSerializeObject).Where(sms => sms != null));
                    }
                }

                return smsList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Paging values are passed through as nullable ints, exactly as in GetEmailsByGroupIds.
        /// </summary>
        public Message GetSmsByGroupIdList(List<int> groupIdList, int? startIndex, int? count)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateGetSmsListByGroupIdListMessage(_serverId, messageId, groupIdList, startIndex, count);
                Message message = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (message != null)
                {
                    return message;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Fetches by sms ids and returns the raw answer for the caller to parse.
        /// </summary>
        public Message GetSmsList(List<int> smsIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsMessageLibrary.CreateGetSmsListMessage(_serverId, messageId, smsIdList);
                Message message = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (message != null)
                {
                    return message;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Deserializes the accounts from the answer element. An empty list means none came back;
        /// null means an exception was caught.
        /// </summary>
        public List<SmsAccount> GetSmsAccounts(IList<int> smsAccountIdList)
        {
            try
            {
                var smsAccountList = new List<SmsAccount>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsAccountMessageLibrary.CreateGetSmsAccountsMessage(_serverId, messageId, smsAccountIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        smsAccountList.AddRange(xmlElement.Cast<XmlElement>().Select(SmsAccount.DeSerializeObject).Where(smsAccount => smsAccount != null));
                    }
                }

                return smsAccountList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Raw-answer lookup of the accounts for one MS domain id.
        /// </summary>
        public Message GetSmsAccountsByMsDomainId(int msDomainId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsAccountMessageLibrary.CreateGetSmsAccountsByMsDomainIdMessage(_serverId, messageId, msDomainId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True for any answer; the account passed in is not updated from the reply.
        /// </summary>
        public bool CreateSmsAccount(SmsAccount smsAccount)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsAccountMessageLibrary.CreateCreateSmsAccountMessage(_serverId, messageId, smsAccount);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same contract as CreateSmsAccount.
        /// </summary>
        public bool UpdateSmsAccount(SmsAccount smsAccount)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsAccountMessageLibrary.CreateUpdateSmsAccountMessage(_serverId, messageId, smsAccount);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes by id list; the result reports only that an answer arrived.
        /// </summary>
        public bool DeleteSmsAccount(List<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmsAccountMessageLibrary.CreateDeleteSmsAccountMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The request carries only the server id and message id; true for any answer, whatever it
        /// reports.
        /// </summary>
        public bool CreateDatabase()
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DbMessageLibrary.CreateCreateDbMessage(_serverId, messageId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns whether an answer arrived; the out values carry the status. The status is filled
        /// only when the answer's MessageType is "GetDbStatus"; otherwise the method returns true
        /// with the defaults.
        /// </summary>
        public bool GetDbStatus(out DbStatus dbStatus, out string errorInfo)
        {
            // The out parameters are assigned before the try so they are defined on every path,
            // including the catch and a null answer.
            errorInfo = null;
            dbStatus = DbStatus.NotConnected;
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DbMessageLibrary.CreateGetDbStatusMessage(_serverId, messageId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    // Example: an answer of another type leaves dbStatus as NotConnected and
                    // errorInfo as null while the method still returns true.
                    if (totalAnswer.MessageType == "GetDbStatus")
                    {
                        DbMessageLibrary.GetGetDbStatusData(totalAnswer.GetMessageElement(), out dbStatus, out errorInfo);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns null unless an answer arrives with MessageType "GetConfigurationSettings". Only
        /// then is the reader parsed into a settings object.
        /// </summary>
        public ConfigurationSettings GetConfigurationSettings(ConfigurationType configurationType)
        {
            ConfigurationSettings configurationSettings = null;
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = ConfigurationMessageLibrary.CreateGetConfigurationSettingsMessage(_serverId, messageId, configurationType);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                // Both conditions are required: a null answer or an answer of another type skips
                // parsing and leaves the local null.
                if (totalAnswer != null && totalAnswer.MessageType == "GetConfigurationSettings")
                {
                    // Unlike the list getters, the answer is read through GetXmlReader and parsed
                    // by the library's matching Get method.
                    ConfigurationMessageLibrary.GetGetConfigurationSettingsData(totalAnswer.GetXmlReader(), out configurationSettings);
                }

                return configurationSettings;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True for any answer; the settings are not read back.
        /// </summary>
        public bool UpdateConfigurationSettings(ConfigurationSettings configurationSettings)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = ConfigurationMessageLibrary.CreateUpdateConfigurationSettingsMessage(_serverId, messageId, configurationSettings);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The version text is not extracted; the answer's XmlMessage is returned whole, so the
        /// caller must parse it.
        /// </summary>
        public string GetAseVersion()
        {
            try
            {

                Message newMessage = ConfigurationMessageLibrary.CreateGetAseVersionMessage(_serverId, Message.GenerateMessageId());
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the whole status answer; null for no answer or an exception.
        /// </summary>
        public Message GetAseStatuses()
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = ConfigurationMessageLibrary.CreateGetAseStatusesMessage(_serverId, messageId);
                Message message = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (message != null)
                {
                    return message;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same guard as GetConfigurationSettings: the answer must have MessageType
        /// "GetDatabaseConnectionSettings", otherwise null is returned.
        /// </summary>
        public DatabaseConnectionSettings GetDatabaseConnectionSettings()
        {
            DatabaseConnectionSettings databaseConnectionSettings = null;
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = ConfigurationMessageLibrary.CreateGetDatabaseConnectionSettingsMessage(_serverId, messageId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null && totalAnswer.MessageType == "GetDatabaseConnectionSettings")
                {
                    ConfigurationMessageLibrary.GetGetDatabaseConnectionSettingsData(totalAnswer.GetXmlReader(), out databaseConnectionSettings);
                }

                return databaseConnectionSettings;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True for any answer, with no check of whether the remote side accepted the new
        /// connection settings.
        /// </summary>
        public bool UpdateDatabaseConnectionSettings(DatabaseConnectionSettings databaseConnectionSettings)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = ConfigurationMessageLibrary.CreateUpdateDatabaseConnectionSettingsMessage(_serverId, messageId, databaseConnectionSettings);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Parses the GIS settings only from an answer typed "GetGisSettings"; any other answer
        /// yields null.
        /// </summary>
        public GisSettings GetGisSettings()
        {
            GisSettings gisSettings = null;
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = ConfigurationMessageLibrary.CreateGetGisSettingsMessage(_serverId, messageId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null && totalAnswer.MessageType == "GetGisSettings")
                {
                    ConfigurationMessageLibrary.GetGetGisSettingsData(totalAnswer.GetXmlReader(), out gisSettings);
                }

                return gisSettings;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same contract as the other configuration updates: any answer means true.
        /// </summary>
        public bool UpdateGisSettings(GisSettings gisSettings)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = ConfigurationMessageLibrary.CreateUpdateGisSettingsMessage(_serverId, messageId, gisSettings);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Only asks the remote side to start synchronization; true means an answer arrived, not
        /// that synchronization finished.
        /// </summary>
        public bool SynchronizeWithMs()
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = MsMessageLibrary.CreateSynchronizeWithMSMessage(_serverId, messageId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        public List<DataModel.Alerts.Event> GetEvents(IList<int> eventIdList)
        {
            try
            {
                var eventList = new List<DataModel.Alerts.Event>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = EventMessageLibrary.CreateGetEventsMessage(_serverId, messageId, eventIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        eventList.AddRange(xmlElement.Cast<XmlElement>().Select(DataModel.Alerts.Event.DeSerializeObject).Where(@event => @event != null));
                    }
                }

                return eventList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True for any answer; the request carries no filter.
        /// </summary>
        public bool DeleteAllEvents()
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = EventMessageLibrary.CreateDeleteAllEventsMessage(_serverId, messageId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The interface argument is cast to the concrete Alert type. Any other IAlertExternal
        /// implementation throws InvalidCastException, which is caught, so the method returns null.
        /// </summary>
        public string SetAlert(IAlertExternal alert)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AlertMessageLibrary.CreateAlertMessage(_serverId, messageId, (Alert)alert);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends only when the list has at least one message. A null or empty list never reaches
        /// the remote side; instead a locally built Failed answer is returned as XML.
        /// </summary>
        public string SetMessage(MessageList messageList)
        {
            try
            {
                // The null test on messageList comes first, so a null list goes to the else branch
                // instead of throwing. A null MessageList1 would still throw here and end in null
                // through the catch.
                if (messageList != null && messageList.MessageList1.Count > 0)
                {
                    string messageId = Message.GenerateMessageId();
                    Message newMessage = AlertMessageLibrary.CreateMessageMessage(_serverId, messageId, messageList);
                    Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                    if (totalAnswer != null)
                    {
                        return totalAnswer.XmlMessage;
                    }
                }
                else
                {
                    // Built locally with a fresh id, a null reference argument and
                    // AnswerResult.Failed, so callers get the same XML answer format for this
                    // input error as for a remote reply.
                    Message newMessage = AlertMessageLibrary.CreateMessageAnswer(_serverId, Message.GenerateMessageId(), null, AnswerResult.Failed, new List<string> {"No messages defined"});
                    return newMessage.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the answer XML of the email message request, or null.
        /// </summary>
        public string SetEmailMessage(EmailMessage emailMessage)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AlertMessageLibrary.CreateEmailMessageMessage(_serverId, messageId, emailMessage);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True for any answer; no alert ids are sent.
        /// </summary>
        public bool DeleteAllAlerts()
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AlertMessageLibrary.CreateDeleteAllAlertsMessage(_serverId, messageId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The alert id is sent as a string and the status comes back as the raw answer XML.
        /// </summary>
        public string GetAlertStatus(string id)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AlertMessageLibrary.CreateGetStatusMessage(_serverId, messageId, id);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Maps the kind string to an OutputType before sending. An unknown kind throws
        /// ArgumentException, which this method's own catch logs, so the caller gets null rather
        /// than the exception.
        /// </summary>
        public string GetMessage(string messageId, string kind)
        {
            try
            {
                OutputType outputType;
                // The match is exact and case sensitive: "sms" and "e-mail" are accepted, while
                // "SMS" or "email" fall to the default branch.
                switch (kind)
                {
                        case"sms":
                        outputType = OutputType.Sms;
                        break;
                    case "e-mail":
                        outputType = OutputType.Email;
                        break;
                    default:
                        // This throw never leaves the method; the catch below logs it and the
                        // method returns null.
                        throw new ArgumentException(string.Format("Kind is invalid: {0}", kind), "kind");
                }

                // The request gets its own fresh id, while the messageId parameter is the id of
                // the message being fetched; the builder receives both.
                string messageIdOriginal = Message.GenerateMessageId();
                Message newMessage = AlertMessageLibrary.CreateGetMessageMessage(_serverId, messageIdOriginal, messageId, outputType);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Wraps a single message in a new MessageList and sends it as an ordinary message request;
        /// the answer XML is returned as the preview.
        /// </summary>
        public string GetPreview(DataModel.Alerts.Message message)
        {
            try
            {
                var messageList = new MessageList();
                // This overwrites MessageId on the caller's object, so after the call the caller's
                // message keeps the id "preview".
                message.MessageId = "preview";
                messageList.AddMessage(message);
                Message newMessage = AlertMessageLibrary.CreateMessageMessage(_serverId, Message.GenerateMessageId(), messageList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The interface argument is cast to Gis. Another IGis implementation throws
        /// InvalidCastException, which ends in null through the catch.
        /// </summary>
        public string AddGisInformationToAlert(string alertId, IGis gisInformation)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AlertMessageLibrary.CreateAddGisInformationToAlertMessage(_serverId, messageId, alertId, (Gis)gisInformation);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer.XmlMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Fire-and-forget: the request goes out through Send and no answer is awaited or returned.
        /// </summary>
        public void SendStatusRequestMessage()
        {
            try
            {
                // When the processor has no network stream the call returns without building or
                // sending anything.
                if (_messageProcessor.NetworkStream == null)
                {
                    return;
                }
                string messageId = Message.GenerateMessageId();
                Message newMessage = MainServerBackupMessageLibrary.CreateStatusRequestMessage(_serverId, messageId);
                _messageProcessor.Send(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        
        /// <summary>
        /// True for any answer, with the same contract as the other create methods.
        /// </summary>
        public bool CreateAseServer(AseServer aseServer)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateCreateAseServerMessage(_serverId, messageId, aseServer);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes by id list; true for any answer.
        /// </summary>
        public bool DeleteAseServers(IList<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateDeleteAseServersMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Updates one server; the bool reports only that an answer arrived.
        /// </summary>
        public bool UpdateAseServer(AseServer aseServer)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateUpdateAseServerMessage(_serverId, messageId, aseServer);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Internal batch variant of UpdateAseServer: the whole list goes out in one request.
        /// </summary>
        internal bool UpdateAseServers(IList<AseServer> aseServers)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateUpdateAseServersMessage(_serverId, messageId, aseServers);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Unlike GetDomains, this returns null when there is no answer or the answer has no
        /// message element, not an empty list. An answer with zero children still gives an empty
        /// list.
        /// </summary>
        public List<AseServer> GetAseServers(IList<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateGetAseServersMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        // Nulls from AseServer.DeSerializeObject are removed before ToList, so the
                        // list holds only parsed servers.
                        return xmlElement.Cast<XmlElement>().Select(AseServer.DeSerializeObject).Where(aseServer => aseServer != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same null-or-list contract as GetAseServers, looked up by server names.
        /// </summary>
        public List<AseServer> GetAseServersByName(IList<string> serverNameList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateGetAseServersByNameMessage(_serverId, messageId, serverNameList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(AseServer.DeSerializeObject).Where(aseServer => aseServer != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns deserialized servers, or null when there is no answer, no message element or an
        /// exception.
        /// </summary>
        public List<AseServer> GetAvailableBackupAseServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateGetAvailableAseServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(AseServer.DeSerializeObject).Where(aseServer => aseServer != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }
        
        /// <summary>
        /// Sends the pair of server name ids; true for any answer.
        /// </summary>
        public bool CreateBackupAseServer(int serverNameId, int backupServerNameId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateCreateBackupAseServerMessage(_serverId, messageId, serverNameId, backupServerNameId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Batch form of CreateBackupAseServer; the result does not say which entries succeeded.
        /// </summary>
        public bool CreateBackupAseServers(IList<BackupAseServer> backupServers)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateCreateBackupAseServersMessage(_serverId, messageId, backupServers);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// One request for all given pairs; true for any answer.
        /// </summary>
        public bool DeleteBackupAseServers(IList<BackupAseServer> backupServers)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateDeleteBackupAseServersMessage(_serverId, messageId, backupServers);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes by the ids of the main servers; true for any answer.
        /// </summary>
        public bool DeleteBackupAseServersByAseServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateDeleteBackupAseServersByAseServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Counterpart keyed by backup server ids.
        /// </summary>
        public bool DeleteBackupAseServersByBackupAseServers(IList<int> backupServerNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateDeleteBackupAseServersByBackupAseServersMessage(_serverId, messageId, backupServerNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Batch update; any answer counts as success.
        /// </summary>
        public bool UpdateBackupAseServers(IList<BackupAseServer> backupServers)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateUpdateBackupAseServersMessage(_serverId, messageId, backupServers);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns null for no answer or no message element, as GetAseServers does; unreadable
        /// entries are filtered out.
        /// </summary>
        public List<BackupAseServer> GetBackupAseServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateGetBackupAseServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(BackupAseServer.DeSerializeObject).Where(backupAse => backupAse != null).ToList();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The dictionary goes to the builder as is; its two int values per entry are interpreted
        /// there, not here.
        /// </summary>
        public bool AddMsServersToAseServer(int serverNameId, IDictionary<int, int> msServerList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateAddMsServersToAseServerMessage(_serverId, messageId, serverNameId, msServerList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Each key/value pair is forwarded unchanged in one request; true for any answer.
        /// </summary>
        public bool RemoveMsServersFromAseServers(IList<KeyValuePair<int, int>> serverIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateRemoveMsServersFromAseServersMessage(_serverId, messageId, serverIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes the links for the given server name ids; true for any answer.
        /// </summary>
        public bool RemoveAseMsServersByAseServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateRemoveAseMsServersByAseServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same removal keyed by MS server ids instead.
        /// </summary>
        public bool RemoveAseMsServersByMsServer(IList<int> msServerIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateRemoveAseMsServersByMsServersMessage(_serverId, messageId, msServerIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// The index map is forwarded unchanged; the bool reports only that an answer arrived.
        /// </summary>
        public bool UpdateAseMsServerIndexes(int serverNameId, IDictionary<int, int> msServerIndexList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateUpdateAseMsServersIndexesMessage(_serverId, messageId, serverNameId, msServerIndexList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Adds all template ids to one server in a single request.
        /// </summary>
        public bool AddTemplatesToAseServer(int serverNameId, IList<int> templateIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateAddTemplatesToAseServerMessage(_serverId, messageId, serverNameId, templateIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Pairs of ints go to the builder unchanged; true for any answer.
        /// </summary>
        public bool RemoveTemplatesFromAseServers(IList<KeyValuePair<int, int>> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateRemoveTemplatesFromAseServersMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes template links for the given servers.
        /// </summary>
        public bool RemoveAseServersTemplatesByAseServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateRemoveAseServersTemplatesByAseServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes server links for the given templates.
        /// </summary>
        public bool RemoveAseServersTemplatesByTemplates(IList<int> templateIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = AseServerMessageLibrary.CreateRemoveAseServersTemplatesByTemplatesMessage(_serverId, messageId, templateIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Unlike the other server creates, this returns the whole answer, so the caller can read
        /// the result itself.
        /// </summary>
        public Message CreateMsServer(MsServer msServer)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = MsServerMessageLibrary.CreateCreateMsServerMessage(_serverId, messageId, msServer);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Deletes by id list; true for any answer.
        /// </summary>
        public bool DeleteMsServers(IList<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = MsServerMessageLibrary.CreateDeleteMsServersMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same contract as UpdateAseServer.
        /// </summary>
        public bool UpdateMsServer(MsServer msServer)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = MsServerMessageLibrary.CreateUpdateMsServerMessage(_serverId, messageId, msServer);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same null-or-list contract as GetAseServers, for MS servers.
        /// </summary>
        public List<MsServer> GetMsServers(IList<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = MsServerMessageLibrary.CreateGetMsServersMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(MsServer.DeSerializeObject).Where(msServer => msServer != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns deserialized MS servers available for the given server name ids, or null.
        /// </summary>
        public List<MsServer> GetAvailableMsServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = MsServerMessageLibrary.CreateGetAvailableMsServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(MsServer.DeSerializeObject).Where(msServer => msServer != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same shape as GetAvailableMsServers, with a different builder.
        /// </summary>
        public List<MsServer> GetMsServersByAseServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = MsServerMessageLibrary.CreateGetMsServersByAseServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(MsServer.DeSerializeObject).Where(msServer => msServer != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the template id taken from the answer's first child element named "Id", or -1
        /// when there is no answer, no message element, no Id element, or an exception.
        /// </summary>
        public int CreateTemplate(Template template)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = TemplateMessageLibrary.CreateCreateTemplateMessage(_serverId, messageId, template);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        // Starts at -1 so an answer without an Id element returns -1.
                        var id = -1;
                        // Only the first matching element is used; the break stops after one
                        // parse.
                        foreach (XmlElement idElement in xmlElement.Cast<XmlElement>().Where(e => e.Name == "Id"))
                        {
                            // TryParse sets id to 0 when the text does not parse. Example: an Id
                            // of "abc" returns 0, not -1, while "17" returns 17.
                            Int32.TryParse(idElement.InnerText, out id);
                            break;
                        }

                        return id;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return -1;
        }

        /// <summary>
        /// Deletes by id list; true for any answer.
        /// </summary>
        public bool DeleteTemplates(IList<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = TemplateMessageLibrary.CreateDeleteTemplatesMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// True for any answer; the template is not read back.
        /// </summary>
        public bool UpdateTemplate(Template template)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = TemplateMessageLibrary.CreateUpdateTemplateMessage(_serverId, messageId, template);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns the templates, or null for no answer or no message element.
        /// </summary>
        public List<Template> GetTemplates(IList<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = TemplateMessageLibrary.CreateGetTemplatesMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(Template.DeSerializeObject).Where(template => template != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same contract as GetTemplates, built with the available-templates request.
        /// </summary>
        public List<Template> GetAvailableTemplates(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = TemplateMessageLibrary.CreateGetAvailableTemplatesMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(Template.DeSerializeObject).Where(template => template != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Same contract again, for templates linked to the given servers.
        /// </summary>
        public List<Template> GetTemplatesByAseServers(IList<int> serverNameIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = TemplateMessageLibrary.CreateGetTemplatesByAseServersMessage(_serverId, messageId, serverNameIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    XmlElement xmlElement = totalAnswer.GetMessageElement();
                    if (xmlElement != null)
                    {
                        return xmlElement.Cast<XmlElement>().Select(Template.DeSerializeObject).Where(template => template != null).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Sends all smartphones with all group ids in one request and returns the answer
        /// unchanged.
        /// </summary>
        public Message AddSmartphoneListToGroups(List<Smartphone> smartphone, List<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateAddSmartphoneListToGroupsMessage(_serverId, messageId, smartphone, groupIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The unique app name travels beside the smartphone and group ids; the answer is returned
        /// for the caller to parse.
        /// </summary>
        public Message AddSmartphoneToGroup(Smartphone smartphone, string smartphoneUniqueAppName, List<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateAddSmartphoneToGroupMessage(_serverId, messageId, smartphone, smartphoneUniqueAppName, groupIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The device is named by its unique identifier string only.
        /// </summary>
        public Message DeleteSmartphone(string uniqueIdentifier)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateDeleteSmartphoneMessage(_serverId, messageId, uniqueIdentifier);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Removes the given ids from one group in a single request.
        /// </summary>
        public Message RemoveSmartphoneListFromGroup(List<int> smartphoneIdList, int groupId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateRemoveSmartphoneListFromGroupMessage(_serverId, messageId, smartphoneIdList, groupId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Forwards the location list for one device and returns the answer.
        /// </summary>
        public Message UpdateSmartphoneGisInformation(string uniqueIdentifier, LocationList locationList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateUpdateSmartphoneGisInformationMessage(_serverId, messageId, uniqueIdentifier, locationList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The site list and app name are forwarded unchanged with the smartphone.
        /// </summary>
        public Message UpdateSmartphoneToSite(Smartphone smartphone, string smartphoneUniqueAppName, SiteList siteList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateUpdateSmartphoneToSiteMessage(_serverId, messageId, smartphone, smartphoneUniqueAppName, siteList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The paging arguments pass through as nullable ints; the processor's result is returned
        /// directly.
        /// </summary>
        public Message GetSmartphoneListByGroupIdList(IList<int> idList, int? startIndex, int? count)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateGetSmartphoneListByGroupIdListMessage(_serverId, messageId, idList, startIndex, count);
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the answer of the update request, or null.
        /// </summary>
        public Message UpdateSmartphone(Smartphone smartphone)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneMessageLibrary.CreateUpdateSmartphoneMessage(_serverId, messageId, smartphone);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }        

        /// <summary>
        /// Parses the answer with an XmlReader instead of child elements: every element in the
        /// document whose name equals SmartphoneAppTag is deserialized and added. An empty list
        /// means no matching elements; null means an exception was caught.
        /// </summary>
        public List<SmartphoneApp> GetSmartphoneApps(List<int> smartphoneAppIdList)
        {
            try
            {
                var smsAccountList = new List<SmartphoneApp>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneAppMessageLibrary.CreateGetSmartphoneAppListMessage(_serverId, messageId, smartphoneAppIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                if (totalAnswer != null)
                {
                    XmlReader xmlReader = totalAnswer.GetXmlReader();

                    // The loop walks the whole answer in document order, so matching tags at any
                    // depth are collected, not only direct children.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == DataModel.TagLibrary.SmartphoneAppTag)
                        {
                            // ReadSubtree limits Deserialize to the current element and its
                            // contents. Unlike the DeSerializeObject getters, the result is added
                            // without a null filter.
                            SmartphoneApp smartphoneApp = SmartphoneApp.Deserialize(xmlReader.ReadSubtree());
                            smsAccountList.Add(smartphoneApp);
                        }
                    }
                }

                return smsAccountList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// True for any answer; the parameter is named smsAccount but holds a SmartphoneApp.
        /// </summary>
        public bool CreateSmartphoneApp(SmartphoneApp smsAccount)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneAppMessageLibrary.CreateCreateSmartphoneAppMessage(_serverId, messageId, smsAccount);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same contract as CreateSmartphoneApp.
        /// </summary>
        public bool UpdateSmartphoneApp(SmartphoneApp smsAccount)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneAppMessageLibrary.CreateUpdateSmartphoneAppMessage(_serverId, messageId, smsAccount);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Deletes apps by id list; true for any answer.
        /// </summary>
        public bool DeleteSmartphoneApp(List<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SmartphoneAppMessageLibrary.CreateDeleteSmartphoneAppsMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same reader-based parsing as GetSmartphoneApps, matching SocialMediaAppTag at any depth.
        /// </summary>
        public List<SocialMediaApp> GetSocialMediaApps(List<int> socialMediaAppIdList)
        {
            try
            {
                var socialMediaAppList = new List<SocialMediaApp>();
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAppMessageLibrary.CreateGetSocialMediaAppListMessage(_serverId, messageId, socialMediaAppIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                if (totalAnswer != null)
                {
                    XmlReader xmlReader = totalAnswer.GetXmlReader();

                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == DataModel.TagLibrary.SocialMediaAppTag)
                        {
                            SocialMediaApp socialMediaApp = SocialMediaApp.Deserialize(xmlReader.ReadSubtree());
                            socialMediaAppList.Add(socialMediaApp);
                        }
                    }
                }

                return socialMediaAppList;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }
        
        /// <summary>
        /// Returns the app parsed from the first SocialMediaAppTag element of the answer. The
        /// result is null if the answer has no such element, no answer came, or an exception was
        /// caught.
        /// </summary>
        public SocialMediaApp CreateSocialMediaApp(SocialMediaApp socialMediaApp)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                // The boolean argument is passed as false on this path; its meaning lies in the
                // builder.
                Message newMessage = SocialMediaAppMessageLibrary.CreateCreateSocialMediaAppMessage(_serverId, messageId, socialMediaApp, false);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                if (totalAnswer != null)
                {
                    XmlReader xmlReader = totalAnswer.GetXmlReader();

                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == DataModel.TagLibrary.SocialMediaAppTag)
                        {
                            // Returns at the first match, so later app elements in the same answer
                            // are ignored.
                            return SocialMediaApp.Deserialize(xmlReader.ReadSubtree());
                        }
                    }

                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }
        
        /// <summary>
        /// Wraps the app in a one-element list because the builder takes a list. It returns the
        /// first app parsed back from the answer, or null when none is parsed or an exception is
        /// caught.
        /// </summary>
        public SocialMediaApp UpdateSocialMediaApp(SocialMediaApp socialMediaApp)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAppMessageLibrary.CreateUpdateSocialMediaAppMessage(_serverId, messageId, new List<SocialMediaApp>() { socialMediaApp });
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                List<SocialMediaApp> apps;
                // The answer is parsed without a null check, so a missing answer raises an
                // exception inside the try and ends in null.
                SocialMediaAppMessageLibrary.GetUpdateSocialMediaAppData(totalAnswer.GetXmlReader(), out apps);

                // Both the null and empty cases return null; with several apps in the answer only
                // index 0 is returned.
                if (apps != null && apps.Count > 0)
                {
                    return apps[0];
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Deletes by id list; the bool reports only that an answer arrived.
        /// </summary>
        public bool DeleteSocialMediaApp(List<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAppMessageLibrary.CreateDeleteSocialMediaAppsMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// All accounts and all group ids go out in one request; the answer is returned as is.
        /// </summary>
        public Message AddSocialMediaAccountListToGroups(List<SocialMediaAccount> socialMediaAccounts, List<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAccountMessageLibrary.CreateAddSocialMediaAccountListToGroupsMessage(_serverId, messageId, socialMediaAccounts, groupIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }
        
        /// <summary>
        /// The unique app name is forwarded with the account and group ids.
        /// </summary>
        public Message AddSocialMediaAccountToGroup(SocialMediaAccount socialMediaAccount, string socialMediaAccountUniqueAppName, List<int> groupIdList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAccountMessageLibrary.CreateAddSocialMediaAccountToGroupMessage(_serverId, messageId, socialMediaAccount, socialMediaAccountUniqueAppName, groupIdList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Removes the listed account ids from one group.
        /// </summary>
        public Message RemoveSocialMediaAccountListFromGroup(List<int> socialMediaAccountIdList, int groupId)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAccountMessageLibrary.CreateRemoveSocialMediaAccountListFromGroupMessage(_serverId, messageId, socialMediaAccountIdList, groupId);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }
        
        /// <summary>
        /// The site list is forwarded unchanged with the account.
        /// </summary>
        public Message UpdateSocialMediaAccountToSite(SocialMediaAccount socialMediaAccount, SiteList siteList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAccountMessageLibrary.CreateUpdateSocialMediaAccountToSiteMessage(_serverId, messageId, socialMediaAccount, siteList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The paging values are nullable and forwarded unchanged; the processor's result is
        /// returned directly.
        /// </summary>
        public Message GetSocialMediaAccountListByGroupIdList(IList<int> idList, int? startIndex, int? count)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAccountMessageLibrary.CreateGetSocialMediaAccountListByGroupIdListMessage(_serverId, messageId, idList, startIndex, count);
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The whole list goes out in one update request; the answer is returned for the caller to
        /// read.
        /// </summary>
        public Message UpdateSocialMediaAccount(List<SocialMediaAccount> socialMediaAccounts)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = SocialMediaAccountMessageLibrary.CreateUpdateSocialMediaAccountMessage(_serverId, messageId, socialMediaAccounts);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return totalAnswer;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The kind and the id list select what is fetched; the answer is not parsed here.
        /// </summary>
        public Message GetGisInformationObjectByKindList(OutputType kind, List<int> kindIds)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = GisInformationObjectMessageLibrary.CreateGetGisInformationObjectListByKindMessage(_serverId, messageId, kind, kindIds);
                return _messageProcessor.SendAndWaitForAnswer(newMessage);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// The list is taken from the answer by GetUpdateDomainEmailSettingsData. There is no
        /// separate null check on the answer, so a missing answer ends in null through the catch.
        /// </summary>
        public List<DomainEmailSettings> GetDomainEmailSettingsList(List<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainEmailSettingsMessageLibrary.CreateGetDomainEmailSettingsListMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                List<DomainEmailSettings> settings;

                // Whatever the parser puts into settings is returned directly, including null.
                DomainEmailSettingsMessageLibrary.GetUpdateDomainEmailSettingsData(totalAnswer.GetXmlReader(), out settings);
                return settings;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }
        
        /// <summary>
        /// The single settings object is wrapped in a one-element list. The first settings parsed
        /// from the answer are returned, or null when none are parsed or an exception is caught.
        /// </summary>
        public DomainEmailSettings CreateDomainEmailSettings(DomainEmailSettings domainEmailSettings)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainEmailSettingsMessageLibrary.CreateCreateDomainEmailSettingsMessage(_serverId, messageId, new List<DomainEmailSettings>() { domainEmailSettings });
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                List<DomainEmailSettings> settings;
                DomainEmailSettingsMessageLibrary.GetUpdateDomainEmailSettingsData(totalAnswer.GetXmlReader(), out settings);

                // Index 0 is used because exactly one item was sent; extra items in the answer are
                // ignored.
                if(settings != null && settings.Count > 0)
                {
                    return settings[0];
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }
        
        /// <summary>
        /// Same wrap-send-parse path as CreateDomainEmailSettings, using the update builder.
        /// </summary>
        public DomainEmailSettings UpdateDomainEmailSettings(DomainEmailSettings domainEmailSettings)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainEmailSettingsMessageLibrary.CreateUpdateDomainEmailSettingsMessage(_serverId, messageId, new List<DomainEmailSettings>() { domainEmailSettings });
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);

                List<DomainEmailSettings> settings;
                DomainEmailSettingsMessageLibrary.GetUpdateDomainEmailSettingsData(totalAnswer.GetXmlReader(), out settings);

                if(settings != null && settings.Count > 0)
                {
                    return settings[0];
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Deletes by id list; true for any answer, false for none or an exception.
        /// </summary>
        public bool DeleteDomainEmailSettings(List<int> idList)
        {
            try
            {
                string messageId = Message.GenerateMessageId();
                Message newMessage = DomainEmailSettingsMessageLibrary.CreateDeleteDomainEmailSettingsListMessage(_serverId, messageId, idList);
                Message totalAnswer = _messageProcessor.SendAndWaitForAnswer(newMessage);
                if (totalAnswer != null)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return false;
        }
    }
}
