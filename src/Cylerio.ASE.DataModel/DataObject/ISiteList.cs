/*
 * Lists sites as id and program type pairs, and adds a site whose program type is given as text.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public interface ISiteList
    {
        List<KeyValuePair<int, Alerts.ProgramType>> Sites { get; }

        bool AddSite(int id, string strProgramType);
    }
}
