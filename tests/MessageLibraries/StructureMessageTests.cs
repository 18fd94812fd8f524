/*
 * Round-trip tests for the domain, site and group messages. Each object or id list is put into a
 * message with a Create method, taken back out through the Wire helper Received and the matching
 * Get method or DeSerializeObject, and compared field by field. A separate test shows that each
 * type's DeSerializeObject returns null for another type's element. That is why answers are
 * filtered for non-null results. The last test checks the ProgramType string conversion, and each
 * test builds its own objects.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Cylerio.ASE.CommunicationLibrary.MessageLibraries;
using Cylerio.ASE.DataModel.Alerts;
using Cylerio.ASE.DataModel.DataObject;
using Xunit;
using static Cylerio.ASE.CommunicationLibrary.Tests.Wire;
using Message = Cylerio.ASE.DataModel.Communication.Message;

namespace Cylerio.ASE.CommunicationLibrary.Tests.MessageLibraries
{
    /// <summary>J3, J4, J5: both halves of the domain, site and group messages.</summary>
    public class StructureMessageTests
    {
        /// <summary>
        /// Covers create, get by ids, the get answer and the list-changed notification for domains.
        /// </summary>
        [Fact]
        public void Domains()
        {
            List<Domain> created;
            // The third constructor argument, 12, is the MsgServerDomainId checked below.
            DomainMessageLibrary.GetCreateDomainData(Received(DomainMessageLibrary.CreateCreateDomainMessage("gui", "1", new Domain(0, "North", 12))), out created);
            Assert.Equal("North", created.Single().Name);
            Assert.Equal(12, created.Single().MsgServerDomainId);

            List<int> ids;
            DomainMessageLibrary.GetGetDomainsData(Received(DomainMessageLibrary.CreateGetDomainsMessage("gui", "2", new List<int> { 3, 4 })), out ids);
            Assert.Equal(new[] { 3, 4 }, ids);

            var answer = Received(DomainMessageLibrary.CreateGetDomainsAnswer("ase", "2", new List<Domain> { new Domain(3, "North", 12), new Domain(4, "South", 13) }, 0));
            var domains = answer.Cast<XmlElement>().Select(Domain.DeSerializeObject).Where(domain => domain != null).ToList();
            // Joining id, name and MsgServerDomainId for each domain, for example 3:North:12,
            // checks all three fields and the domain order in one comparison.
            Assert.Equal(new[] { "3:North:12", "4:South:13" }, domains.Select(d => d.Id + ":" + d.Name + ":" + d.MsgServerDomainId));

            List<Domain> changed;
            ListChangedType type;
            // The domains read from the answer are sent again, so a second round trip must keep
            // their ids 3 and 4.
            DomainMessageLibrary.GetDomainListChangedData(Received(DomainMessageLibrary.CreateDomainListChangedMessage("ase", "3", domains, ListChangedType.ItemDeleted)), out changed, out type);
            Assert.Equal(ListChangedType.ItemDeleted, type);
            Assert.Equal(new[] { 3, 4 }, changed.Select(d => d.Id));
        }

        [Fact]
        public void Sites()
        {
            // The arguments after the leading 0 map to MSSiteId 77, Name, the three default group
            // ids 5, 6 and 7, DomainId 2 and the four flags, in the order compared below.
            var site = new Site(0, 77, "Harbour", 5, 6, 7, 2, true, false, true, false);
            // GroupList is filled after construction and must still travel with the site.
            site.GroupList.Add(8);
            List<Site> created;
            SiteMessageLibrary.GetCreateSiteData(Received(SiteMessageLibrary.CreateCreateSiteMessage("gui", "1", site)), out created);
            var back = created.Single();
            // Comparing two object arrays checks ten fields in one assertion; on a mismatch the
            // array position shows which field differs.
            Assert.Equal(new object[] { 77, "Harbour", 5, 6, 7, 2, true, false, true, false },
                         new object[] { back.MSSiteId, back.Name, back.DefaultGroupId, back.DefaultGroupMsId, back.DefaultGroupAsId, back.DomainId, back.HasEmail, back.HasSms, back.HasSmartphone, back.HasSocialMedia });
            Assert.Equal(new[] { 8 }, back.GroupList);

            List<int> ids;
            SiteMessageLibrary.GetGetSitesBySiteIdsData(Received(SiteMessageLibrary.CreateGetSitesBySiteIdsMessage("gui", "2", new List<int> { 1, 9 })), out ids);
            Assert.Equal(new[] { 1, 9 }, ids);
            var answer = Received(SiteMessageLibrary.CreateGetSitesBySiteIdsAnswer("ase", "2", new List<Site> { site }));
            Assert.Equal("Harbour", answer.Cast<XmlElement>().Select(Site.DeSerializeObject).Single(s => s != null).Name);

            int groupId;
            // The available-sites request is created and read under different method names and
            // carries only the group id.
            SiteMessageLibrary.GetSiteListAvailableSitesData(Received(SiteMessageLibrary.CreateGetAvailableSitesMessage("gui", "3", 8)), out groupId);
            Assert.Equal(8, groupId);

            // the message server's form: its site id and name
            List<Site> msSites;
            // Only MSSiteId and Name are checked on the message server's form.
            SiteMessageLibrary.GetGetASSitesData(Received(SiteMessageLibrary.CreateGetASSitesAnswer("ase", "4", null, new List<Site> { site }, false)), out msSites);
            Assert.Equal(77, msSites.Single().MSSiteId);
            Assert.Equal("Harbour", msSites.Single().Name);
            // Two MessageServerSite values with equal fields collapse to one in a HashSet, so
            // their equality and hash code work by value.
            Assert.Single(new HashSet<MessageServerSite> { new MessageServerSite(77, "Harbour", 2), new MessageServerSite(77, "Harbour", 2) });

            List<Site> changed;
            ListChangedType type;
            SiteMessageLibrary.GetSiteListChangedData(Received(SiteMessageLibrary.CreateSiteListChangedMessage("ase", "5", new List<Site> { site }, ListChangedType.ItemAdded)), out changed, out type);
            Assert.Equal(ListChangedType.ItemAdded, type);
            Assert.Equal("Harbour", changed.Single().Name);
        }

        [Fact]
        public void Groups()
        {
            // The arguments are name, description, alias 42, ProgramType.MS_AS, domain 2, MS
            // domain 12, a flag, the site list {1} and the MS site list {77}.
            var group = new Group(0, "Staff", "all staff", 42, ProgramType.MS_AS, 2, 12, false, new[] { 1 }, new[] { 77 });
            List<Group> created;
            int? msSiteId;
            // The MS site id 77 is sent beside the group and comes back as a separate nullable out
            // value.
            GroupMessageLibrary.GetCreateGroupData(Received(GroupMessageLibrary.CreateCreateGroupMessage("gui", "1", group, 77)), out created, out msSiteId);
            Assert.Equal(77, msSiteId);
            Assert.Equal(new object[] { "Staff", "all staff", 42, ProgramType.MS_AS, 2, 12 },
                         new object[] { created[0].Name, created[0].Description, created[0].Alias, created[0].ProgramType, created[0].DomainId, created[0].MsDomainId });
            Assert.Equal(new[] { 1 }, created[0].SiteList);
            Assert.Equal(new[] { 77 }, created[0].MsSiteList);

            List<int> ids;
            ProgramType programType;
            // programType is filled by this call but not checked; it is checked after the
            // available-groups call.
            GroupMessageLibrary.GetGetGroupsData(Received(GroupMessageLibrary.CreateGetGroupsMessage("gui", "2", new List<int> { 5 })), out ids, out programType);
            Assert.Equal(new[] { 5 }, ids);
            var answer = Received(GroupMessageLibrary.CreateGetGroupsAnswer("ase", "2", new List<Group> { group }));
            Assert.Equal("Staff", answer.Cast<XmlElement>().Select(Group.DeSerializeObject).Single(g => g != null).Name);

            int siteId;
            GroupMessageLibrary.GetGetAvailableGroupsData(Received(GroupMessageLibrary.CreateGetAvailableGroupsMessage("gui", "3", 1, ProgramType.AS)), out siteId, out programType);
            Assert.Equal(1, siteId);
            Assert.Equal(ProgramType.AS, programType);

            List<int> groupIds;
            GroupMessageLibrary.GetAddGroupsToSiteData(Received(GroupMessageLibrary.CreateAddGroupsToSiteMessage("gui", "4", 1, new List<int> { 5, 6 })), out siteId, out groupIds);
            Assert.Equal(1, siteId);
            Assert.Equal(new[] { 5, 6 }, groupIds);
            // Removing by MS site ids fills siteId with 77, the MS site id passed in, and not with
            // the site id 1 from the call above.
            GroupMessageLibrary.GetRemoveGroupsFromSiteData(Received(GroupMessageLibrary.CreateRemoveGroupsFromSiteByMsSiteIdsMessage("gui", "5", 77, new List<int> { 6 })), out siteId, out groupIds);
            Assert.Equal(77, siteId);
            Assert.Equal(new[] { 6 }, groupIds);

            List<Group> changed;
            ListChangedType type;
            // The ItemChanged kind must come back unchanged along with the group.
            GroupMessageLibrary.GetGroupListChangedData(Received(GroupMessageLibrary.CreateGroupListChangedMessage("ase", "6", new List<Group> { group }, ListChangedType.ItemChanged, true)), out changed, out type);
            Assert.Equal(ListChangedType.ItemChanged, type);
            Assert.Equal("Staff", changed.Single().Name);
        }

        [Fact]
        public void DeSerializeObjectTakesOnlyItsOwnKind()
        {
            var doc = new XmlDocument();
            // Both elements are serialized into one document so that each can be offered to the
            // wrong DeSerializeObject.
            var site = new Site(1, 2, "s", 0, 0, 0, 1, false, false, false, false).SerializeObject(doc, false);
            var domain = new Domain(1, "d", 2).SerializeObject(doc);
            // Each DeSerializeObject returns null rather than throwing when given an element of
            // another type.
            Assert.Null(Domain.DeSerializeObject(site));
            Assert.Null(Site.DeSerializeObject(domain));
            Assert.Null(Group.DeSerializeObject(domain));
        }

        [Fact]
        public void ProgramTypeStringsRoundTrip()
        {
            // Each of the four values must map to a string and back to itself.
            foreach (ProgramType type in new[] { ProgramType.All, ProgramType.AS, ProgramType.MS, ProgramType.MS_AS })
            {
                Assert.Equal(type, ProgramTypeConvertor.ToEnum(ProgramTypeConvertor.ToString(type)));
            }
            Assert.Equal("MS_AS", ProgramTypeConvertor.ToString(ProgramType.MS_AS));
            // An unrecognized string falls back to All rather than throwing.
            Assert.Equal(ProgramType.All, ProgramTypeConvertor.ToEnum("unknown"));
        }
    }
}
