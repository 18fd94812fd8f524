/*
 * Orders output objects by Id, or by GroupId and then Id when the constructor flag is set, with
 * nulls placed before any object.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#endregion

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class OutputBaseObjectComparer<T> : IComparer<T> where T : OutputBaseObjectExt, new()
    {
        private readonly bool _compareGroupId;

        public OutputBaseObjectComparer(bool compareGroupId)
        {
            _compareGroupId = compareGroupId;
        }

        public int Compare(T x, T y)
        {
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (_compareGroupId)
            {
                // Group decides first: GroupId 1 with Id 9 sorts before GroupId 2 with Id 3, and
                // Id only breaks ties within a group.
                int result = x.GroupId.CompareTo(y.GroupId);

                if (result == 0)
                {
                    result = x.Id.CompareTo(y.Id);
                }

                return result;
            }
            return x.Id.CompareTo(y.Id);
        }
    }
}
