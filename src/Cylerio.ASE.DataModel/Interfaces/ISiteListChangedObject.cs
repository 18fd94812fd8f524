/*
 * Contract for a change to the list of message server sites: the affected sites, the kind of
 * change, and adding a site by id, domain and name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.DataObject;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface ISiteListChangedObject
    {
        bool AddSite(int id, int domainId, string name);

        List<MessageServerSite> SiteList { get; }

        ListChangedType ListChangedType { get; }
    }
}
