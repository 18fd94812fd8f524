/*
 * Kinds of ALTER TABLE operation, numbered implicitly with Add as zero.
 */
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.Database
{
    [ComVisible(false)]
    public enum AlterTableType
    {
        Add,
        Drop,
        Alter,
        Modify,
        Change
    }
}
