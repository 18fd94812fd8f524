/*
 * Supported database back ends. Access is zero, so it is the default.
 */
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.Database
{
    [ComVisible(false)]
    public enum DatabaseType
    {
        Access,

        Access2007,

        MSSQL,

        MySQL
    }
}
