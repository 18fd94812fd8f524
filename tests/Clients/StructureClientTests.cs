/*
 * End-to-end tests of domains, sites and groups through the shared Client. Each change is
 * confirmed by the list-changed event the server pushes back and by reading the data again.
 * Handlers collect the events under a lock, and each WaitUntil waits for the running count of
 * changes made so far. The checks also cover the ListChangedType and List carried by the events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.Alerts.Location;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.ASE.DataModel.EventArgs;
using Xunit;

namespace Cylerio.ASE.CommunicationLibrary.Tests.Clients
{
    /// <summary>J3, J4, J5 end to end, and J20: the pushed changes raise the client's events</summary>
    public class StructureClientTests : ClientTestBase
    {
        [Fact]
        public void Domains()
        {
            var changes = new List<ListChangedEventArgs<Domain>>();
            Client.DomainListChanged += (sender, e) => { lock (changes) changes.Add(e); };

            // The create must raise exactly one event, of type ItemAdded.
            Assert.True(Client.CreateDomain(new Domain(0, "North", 12)));
            WaitUntil(() => changes.Count == 1);
            Assert.Equal(ListChangedType.ItemAdded, changes[0].ListChangedType);
            var domain = Client.GetDomains().Single();
            // 12 from the constructor comes back as MsgServerDomainId, and the first domain gets
            // Id 1.
            Assert.Equal(new object[] { 1, "North", 12 }, new object[] { domain.Id, domain.Name, domain.MsgServerDomainId });

            domain.Name = "North Sea";
            Assert.True(Client.UpdateDomain(domain));
            // The update is the second event, and the new name is read back by id.
            WaitUntil(() => changes.Count == 2);
            Assert.Equal("North Sea", Client.GetDomains(new List<int> { 1 }).Single().Name);

            // The outgoing client returns the answer message itself rather than a parsed result.
            // Its MessageType echoes the request name.
            var counts = Client.BaseOutgoingMessagesClient.GetNumberOfDevicesByGisInformation(12, new Gis(true), ProgramType.MS);
            Assert.Equal("GetNumberOfDevicesByGisInformation", counts.MessageType);

            Assert.True(Client.DeleteDomains(new List<int> { 1 }));
            WaitUntil(() => changes.Count == 3);
            // The third event comes from the delete and is of type ItemDeleted.
            Assert.Equal(ListChangedType.ItemDeleted, changes[2].ListChangedType);
            Assert.Empty(Client.GetDomains());
        }

        [Fact]
        public void SitesAndGroups()
        {
            var siteChanges = new List<ListChangedEventArgs<Site>>();
            var groupChanges = new List<ListChangedEventArgs<Group>>();
            Client.SiteListChanged += (sender, e) => { lock (siteChanges) siteChanges.Add(e); };
            Client.GroupListChanged += (sender, e) => { lock (groupChanges) groupChanges.Add(e); };

            // A site and a group are created; only the events count as confirmation, since these
            // create calls return nothing that is checked.
            Client.CreateSite(new Site(0, 77, "Harbour", 0, 0, 0, 1, true, true, false, false));
            Client.CreateGroup(new Group(0, "Staff", "all staff", 42, ProgramType.AS, 1));
            WaitUntil(() => siteChanges.Count == 1 && groupChanges.Count == 1);
            var site = Client.GetSites().Single();
            var group = Client.GetGroups().Single();
            Assert.Equal("Harbour", site.Name);
            // Availability is checked from both sides: the group is available to the site for
            // ProgramType.AS, and the site is available to the group.
            Assert.Equal("Staff", Client.GetAvailableGroups(site.Id, ProgramType.AS).Single().Name);
            Assert.Equal("Harbour", Client.GetAvailableSites(group.Id).Single().Name);

            Assert.True(Client.AddGroupToSite(site.Id, group.Id));
            // Linking a group to a site raises a site event only, so just the site count is
            // awaited.
            WaitUntil(() => siteChanges.Count == 2);
            // GroupList of the site read back by id must hold the one linked group.
            Assert.Equal(new[] { group.Id }, Client.GetSites(new List<int> { site.Id }).Single().GroupList);
            Client.RemoveGroupFromSite(site.Id, group.Id);
            // Removing the link is the third site event and leaves GroupList empty.
            WaitUntil(() => siteChanges.Count == 3);
            Assert.Empty(Client.GetSites().Single().GroupList);

            site.Name = "Port";
            Client.UpdateSite(site);
            group.Description = "everyone";
            Client.UpdateGroup(group);
            // The site update is the fourth site event and the group update the second group
            // event.
            WaitUntil(() => siteChanges.Count == 4 && groupChanges.Count == 2);
            // The fourth site event carries the renamed site in its List, so the pushed data is
            // checked as well as the event count.
            Assert.Equal("Port", siteChanges[3].List.Single().Name);
            Assert.Equal("everyone", Client.GetGroups(new List<int> { group.Id }).Single().Description);

            Client.DeleteSites(new List<int> { site.Id });
            Client.DeleteGroups(new List<int> { group.Id });
            WaitUntil(() => siteChanges.Count == 5 && groupChanges.Count == 3);
            Assert.Empty(Client.GetSites());
            Assert.Empty(Client.GetGroups());
            // The outgoing client's SiteListChanged is called directly with a bare ItemAdded
            // object; only a non-null answer is required.
            Assert.NotNull(Client.BaseOutgoingMessagesClient.SiteListChanged(new SiteListChangedObject(ListChangedType.ItemAdded)));
        }
    }
}
