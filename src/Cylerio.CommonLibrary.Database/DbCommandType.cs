/*
 * Chooses between running a command for its affected row count and running it for a single scalar
 * value.
 */
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.Database
{
    [ComVisible(false)]
    public enum DbCommandType
    {
        ExecuteNonQuery,
        ExecuteScalar
    }
}
