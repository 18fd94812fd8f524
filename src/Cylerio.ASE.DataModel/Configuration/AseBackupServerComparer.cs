/*
 * Orders backup servers by Number ascending, with null placed before any server.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#endregion

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class AseBackupServerComparer : IComparer<AseBackupServer>
    {
        public int Compare(AseBackupServer x, AseBackupServer y)
        {
            if (x == null)
            {
                // Two nulls compare equal; a null alone sorts first.
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }

            return x.Number.CompareTo(y.Number);
        }
    }
}
