/*
 * Base contract with a read-only integer id and a Sync method that takes another object of this
 * kind.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IId_Object
    {
        int Id { get; }
        void Sync(IId_Object idObject);
    }
}
