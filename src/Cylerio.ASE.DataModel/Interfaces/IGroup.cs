/*
 * Declares a group: name, description, optional domain, default flag, program type, read-only
 * member counts per channel, and the ids of its sites.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Alerts;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IGroup : IId_Alias_Object
    {
        string Name { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Nullable, so a group can exist without a domain.
        /// </summary>
        int? DomainId { get; set; }
        bool IsDefaultGroup { get; set; }
        int SmsCount { get; }
        int EmailCount { get; }
        int SmartphoneCount { get; }
        int SocialMediaAccountsCount { get; }
        ProgramType ProgramType { get; set; }
        IList<int> SiteList { get; }
    }
}
