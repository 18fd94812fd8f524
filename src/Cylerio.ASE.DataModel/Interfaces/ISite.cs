/*
 * Describes a site: optional external site id, domain id, read-only name, three default group ids,
 * per-channel availability flags and the ids of its groups.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface ISite : IId_Object
    {
        int? MSSiteId { get; set; }
        int DomainId { get; set; }
        string Name { get; }

        int DefaultGroupId { get; }

        int DefaultGroupMsId { get; }

        int DefaultGroupAsId { get; }

        bool HasEmail { get; set; }
        bool HasSms { get; set; }
        bool HasSmartphone { get; set; }
        bool HasSocialMedia { get; set; }

        IList<int> GroupList { get; }
    }
}
