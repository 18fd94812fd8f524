using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.CommunicationLibrary.Parsers
{
    [ComVisible(false)]
    public static class HelperClass
    {
        /// <returns>the item with the id, null when the list has none</returns>
        public static T GetItemById<T>(int id, List<T> list) where T : class, IId_Object
        {
            // With duplicate ids the first in list order wins; no match or an empty list gives
            // null.
            return list.FirstOrDefault(item => item.Id == id);
        }
    }
}
