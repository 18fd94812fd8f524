// Stand-in for the ASE server (not part of this code): a small program that listens on the address and port of
// its command line and answers the clients' XML messages from one generic in-memory store of what earlier
// requests created. Create/Add/Update requests store the objects they carry (new ones get an id), Delete/Remove
// requests take them out, or take ids out of the target's list for a link such as AddGroupsToSite, and Get
// requests answer with the stored objects of that kind (those with the ids asked for, when ids are given).
// Every answer carries the request's MessageId and <Result>Ok</Result>; after each change the matching
// *ListChanged notification is pushed to every connected client. StatusRequest and the clients' own replies
// are not answered; an "Unknown Message" reply is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Cylerio.ASE.CommunicationLibrary;
using Cylerio.ASE.DataModel.Communication;

namespace Cylerio.ASE.Stubs
{
    public class AseServerStandIn
    {
        /// <summary>Keyword in a request's name, element name of that kind's objects, its change notification</summary>
        private static readonly string[][] Kinds =
        {
            new[] { "DomainEmailSettings", "DomainEmailSettings", null },
            new[] { "BackupASEServer", "BackupASEServer", null },
            new[] { "ASEServer", "ASEServer", "ASEServerListChanged" },
            new[] { "MSServer", "MSServer", "MSServerListChanged" },
            new[] { "SmtpServer", "SmtpServer", "SmtpServerListChanged" },
            new[] { "SmsAccount", "SmsAccount", "SmsAccountListChanged" },
            new[] { "SmartphoneApp", "SmartphoneApp", "SmartphoneAppListChanged" },
            new[] { "Smartphone", "Smartphone", null },
            new[] { "SocialMediaApp", "SocialMediaApp", null },
            new[] { "SocialMediaAccount", "SocialMediaAccount", null },
            new[] { "Template", "Template", "TemplateListChanged" },
            new[] { "GisInformation", "GisInformation", null },
            new[] { "ConfigurationSettings", "ConfigurationSettings", "ConfigurationSettingsChanged" },
            new[] { "DatabaseConnectionSettings", "DatabaseConnectionSettings", null },
            new[] { "GisSettings", "GisSettings", null },
            new[] { "Domain", "Domain", "DomainListChanged" },
            new[] { "Site", "Site", "SiteListChanged" },
            new[] { "Group", "Group", "GroupListChanged" },
            new[] { "Email", "E-mail", "EmailListChanged" },
            new[] { "Sms", "Sms", "SmsListChanged" },
            new[] { "Event", "Event", null }
        };

        private readonly Dictionary<string, List<XmlElement>> _store = new Dictionary<string, List<XmlElement>>();
        private readonly XmlDocument _storeDocument = new XmlDocument();
        private readonly List<MessageProcessor> _clients = new List<MessageProcessor>();
        private TcpListener _listener;

        /// <summary>How many "Unknown Message" replies the clients sent</summary>
        public int UnknownMessages { get; private set; }

        public static void Main(string[] args)
        {
            var standIn = new AseServerStandIn();
            int port = standIn.Start(IPAddress.Parse(args[0]), int.Parse(args[1]));
            Console.WriteLine("ASE server stand-in listening on " + args[0] + ":" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public int Start(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(client => { client.NetworkStream.Close(); client.Dispose(); });
                _clients.Clear();
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient tcpClient;
                try { tcpClient = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                var client = new MessageProcessor(false) { NetworkStream = tcpClient.GetStream() };
                client.MessageReceived += (sender, e) => Handle(client, e.Item);
                lock (_clients) _clients.Add(client);
            }
        }

        private void Handle(MessageProcessor client, Message request)
        {
            XmlElement body = request.GetMessageElement();
            if (body == null)
            {
                if (request.XmlMessage.Contains("Unknown Message"))
                {
                    UnknownMessages++;
                    Console.WriteLine("Unknown Message answered to " + request.MessageId);
                }
                return;
            }
            if (body.Name == "StatusRequest") return;

            var answer = Message.CreateMessageElement("ase", request.MessageId, body.Name);
            StandardAnswerMessage.AddErrorInfo(answer, AnswerResult.Ok, null);
            string[] kind = KindOf(body.Name);
            var pushes = new List<Tuple<string[], string, List<XmlElement>>>();
            lock (_store)
            {
                List<XmlElement> objects = ObjectsIn(body);
                if (kind == null) { }
                else if (objects.Count == 0 && (body.Name.StartsWith("Add") && body.Name.Contains("To") || body.Name.StartsWith("Remove") && body.Name.Contains("From")))
                {
                    pushes.Add(Link(body, kind[0]));
                }
                else if (body.Name.StartsWith("Create") || body.Name.StartsWith("Add") || body.Name.StartsWith("Update"))
                {
                    XmlElement firstId = null;
                    foreach (XmlElement item in objects)
                    {
                        string[] itemKind = Kinds.First(k => k[1] == item.Name);
                        List<XmlElement> stored = Stored(item.Name);
                        XmlElement old = stored.FirstOrDefault(s => Key(s) != null && Key(s) == Key(item)) ?? (Key(item) == null ? stored.FirstOrDefault() : null);
                        var copy = (XmlElement)_storeDocument.ImportNode(item, true);
                        if (old != null) stored[stored.IndexOf(old)] = copy;
                        else { GiveId(copy, stored); stored.Add(copy); }
                        pushes.Add(Tuple.Create(itemKind, old != null ? "Changed" : "Added", new List<XmlElement> { copy }));
                        answer.AppendChild(answer.OwnerDocument.ImportNode(copy, true));
                        firstId = firstId ?? copy["Id"];
                    }
                    if (firstId != null) answer.AppendChild(answer.OwnerDocument.ImportNode(firstId, true));
                }
                else if (body.Name.StartsWith("Delete") || body.Name.StartsWith("Remove"))
                {
                    var ids = ReferencedIds(body, kind);
                    List<XmlElement> stored = Stored(kind[1]);
                    var removed = stored.Where(s => ids.Contains(Key(s)) || (ids.Count == 0 && body.Name.StartsWith("DeleteAll"))).ToList();
                    stored.RemoveAll(removed.Contains);
                    pushes.Add(Tuple.Create(kind, "Removed", removed));
                }
                else
                {
                    var ids = ReferencedIds(body, kind);
                    foreach (XmlElement item in Stored(kind[1]).Where(s => ids.Count == 0 || ids.Contains(Key(s))))
                        answer.AppendChild(answer.OwnerDocument.ImportNode(item, true));
                }
            }
            // Sent as a "wait for answer": it finds the request under the same MessageId and takes it out of the
            // processor's cache at once, so that a client's "Unknown Message" reply to this answer is not dropped as a repeat
            client.SendAndWaitForAnswer(new Message("ase", request.MessageId, answer.OwnerDocument.InnerXml));
            pushes.ForEach(push => Push(push.Item1, push.Item3, push.Item2));
        }

        /// <summary>The kind whose keyword stands first in the request's name; the longer keyword on a tie</summary>
        private static string[] KindOf(string name)
        {
            return Kinds.Where(k => name.Contains(k[0])).OrderBy(k => name.IndexOf(k[0], StringComparison.Ordinal)).ThenByDescending(k => k[0].Length).FirstOrDefault();
        }

        private List<XmlElement> Stored(string elementName)
        {
            List<XmlElement> list;
            if (!_store.TryGetValue(elementName, out list)) _store[elementName] = list = new List<XmlElement>();
            return list;
        }

        /// <summary>The outermost elements of a known kind that carry fields, not just an id</summary>
        private static List<XmlElement> ObjectsIn(XmlElement body)
        {
            Func<XmlNode, bool> isObject = e => Kinds.Any(k => k[1] == e.Name) && e.ChildNodes.Cast<XmlNode>().Any(n => n is XmlElement);
            return body.GetElementsByTagName("*").Cast<XmlElement>()
                       .Where(e => isObject(e) && !Ancestors(e, body).Any(isObject)).ToList();
        }

        private static IEnumerable<XmlNode> Ancestors(XmlNode node, XmlNode top)
        {
            for (XmlNode parent = node.ParentNode; parent != null && parent != top; parent = parent.ParentNode) yield return parent;
        }

        /// <summary>An object's key: its Id, else its UniqueIdentifier; null for a settings object that stands alone</summary>
        private static string Key(XmlElement item)
        {
            return item["Id"] != null ? item["Id"].InnerText : item["UniqueIdentifier"] != null ? item["UniqueIdentifier"].InnerText : null;
        }

        private static void GiveId(XmlElement item, List<XmlElement> stored)
        {
            int id;
            if (item["Id"] != null && (!int.TryParse(item["Id"].InnerText, out id) || id <= 0))
            {
                item["Id"].InnerText = (stored.Select(s => int.TryParse(Key(s), out id) ? id : 0).DefaultIfEmpty(0).Max() + 1).ToString();
            }
        }

        /// <summary>The ids a request names for its kind: in Id, UniqueIdentifier, {keyword}Id, the kind's own element or one named like the request</summary>
        private static HashSet<string> ReferencedIds(XmlElement body, string[] kind)
        {
            var names = new HashSet<string>(new[] { "Id", "UniqueIdentifier", kind[0] + "Id", kind[1], body.Name }, StringComparer.OrdinalIgnoreCase);
            var ids = new HashSet<string>();
            foreach (XmlElement e in body.GetElementsByTagName("*"))
            {
                if (e.HasAttribute("Id") && e.Name == kind[1]) ids.Add(e.GetAttribute("Id"));
                else if (names.Contains(e.Name) && !e.ChildNodes.Cast<XmlNode>().Any(n => n is XmlElement) && e.InnerText.Length > 0) ids.Add(e.InnerText);
            }
            return ids;
        }

        /// <summary>Adds or removes the item ids of a link request in the target's {item}List, where the target has one</summary>
        private Tuple<string[], string, List<XmlElement>> Link(XmlElement body, string itemKeyword)
        {
            string[] target = KindOf(body.Name.Substring(body.Name.IndexOf(body.Name.StartsWith("Add") ? "To" : "From", StringComparison.Ordinal)));
            XmlElement targetId = target == null ? null : body[target[0] + "Id"];
            XmlElement targetObject = targetId == null ? null : Stored(target[1]).FirstOrDefault(s => Key(s) == targetId.InnerText);
            XmlElement list = targetObject == null ? null : targetObject[itemKeyword + "List"];
            var changed = new List<XmlElement>();
            if (list != null && !list.ChildNodes.OfType<XmlText>().Any())
            {
                foreach (XmlElement itemId in body.GetElementsByTagName(itemKeyword + "Id"))
                {
                    foreach (XmlElement old in list.ChildNodes.Cast<XmlElement>().Where(e => e.InnerText == itemId.InnerText).ToList()) list.RemoveChild(old);
                    if (body.Name.StartsWith("Add")) list.AppendChild(list.OwnerDocument.ImportNode(itemId, true));
                }
                changed.Add(targetObject);
            }
            return Tuple.Create(target, "Changed", changed);
        }

        private void Push(string[] kind, List<XmlElement> objects, string change)
        {
            if (kind == null || kind[2] == null || objects.Count == 0) return;
            var notification = Message.CreateMessageElement("ase", Message.GenerateMessageId(), kind[2]);
            var changeElement = (XmlElement)notification.AppendChild(notification.OwnerDocument.CreateElement(change));
            objects.ForEach(o => changeElement.AppendChild(notification.OwnerDocument.ImportNode(o, true)));
            var message = new Message("ase", notification.ParentNode.Attributes["MessageId"].Value, notification.OwnerDocument.InnerXml);
            lock (_clients) _clients.ForEach(client => client.Send(message));
        }
    }
}
