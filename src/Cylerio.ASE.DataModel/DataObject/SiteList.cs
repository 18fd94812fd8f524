/*
 * Collects site ids with their program type, keeping each id and type pair once while letting one
 * id appear under several types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cylerio.ASE.DataModel.DataObject
{
    public class SiteList : ISiteList
    {

        public List<KeyValuePair<int, Alerts.ProgramType>> Sites
        {
            get
            {
                return _sites;
            }
        }
                
        /// <summary>
        /// Always returns true, whether or not a pair was added. Sites returns the live list, so
        /// entries added through it skip this duplicate check.
        /// </summary>
        public bool AddSite(int id, String strProgramType)
        {

            Alerts.ProgramType programType = Alerts.ProgramTypeConvertor.ToEnum(strProgramType);
            int existingSite = Sites.Where(site => site.Key == id && site.Value == programType).Count();
            if (existingSite == 0)
                _sites.Add(new KeyValuePair<int, Alerts.ProgramType>(id, programType));

            return true;
        }

        readonly List<KeyValuePair<int, Alerts.ProgramType>> _sites = new List<KeyValuePair<int, Alerts.ProgramType>>();

    }
}
