// Example: a GUI client against an ASE server (or the stand-in in stubs/AseServerStub).
// dotnet run --project example -- 127.0.0.1 13003
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Cylerio.ASE.CommunicationLibrary.Clients;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.DataObject;
using Email = Cylerio.ASE.DataModel.Emails.Email;

namespace Cylerio.ASE.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // args[0] must be an IP address and args[1] a port; if either is missing or malformed,
            // Main throws before any connection is tried.
            var endPoint = new IPEndPoint(IPAddress.Parse(args[0]), int.Parse(args[1]));
            var client = new GuiInterfaceClient(new[] { endPoint }, "example", 5000, 3);
            client.DomainListChanged += (sender, e) => Console.WriteLine("Domains " + e.ListChangedType + ": " + string.Join(", ", e.List.Select(d => d.Name)));
            client.SiteListChanged += (sender, e) => Console.WriteLine("Sites " + e.ListChangedType + ": " + string.Join(", ", e.List.Select(s => s.Name)));
            client.GroupListChanged += (sender, e) => Console.WriteLine("Groups " + e.ListChangedType + ": " + string.Join(", ", e.List.Select(g => g.Name)));
            client.EmailListChanged += (sender, e) => Console.WriteLine("E-mails " + e.ListChangedType + ": " + string.Join(", ", e.List.Select(m => m.EmailAddress)));
            // Waits with no timeout, checking every 100 ms, until the client reports that it is
            // connected.
            client.StartConnecting();
            while (!client.IsConnected) Thread.Sleep(100);

            client.CreateDomain(new Domain(0, "North", 1));
            client.CreateSite(new Site(0, 77, "Harbour", 0, 0, 0, 1, true, true, false, false));
            client.CreateGroup(new Group(0, "Staff", "all staff", 42, ProgramType.AS, 1));
            Group group;
            while ((group = (client.GetGroups() ?? new List<Group>()).FirstOrDefault(g => g.Name == "Staff")) == null) Thread.Sleep(100);
            client.AddEmailListToGroup(group.Id, new List<Email> { new Email(0, null, null, null, "desk", "NL", "nl", group.Id, null, "staff@example.org", null) });
            // A fixed pause with no check lies between adding the e-mail and reading the e-mail
            // list back below.
            Thread.Sleep(500);

            Console.WriteLine("Domain: " + string.Join(", ", client.GetDomains().Select(d => d.Id + " " + d.Name)));
            Console.WriteLine("Site: " + string.Join(", ", client.GetSites().Select(s => s.Id + " " + s.Name)));
            Console.WriteLine("Group: " + group.Id + " " + group.Name);
            Console.WriteLine("E-mail: " + string.Join(", ", client.GetEmailListByGroupIdList(new List<int> { group.Id }, null, null).Select(m => m.Id + " " + m.EmailAddress)));
            client.Dispose();
        }
    }
}
