/*
 * Adds an optional, settable integer alias to the base id contract.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IId_Alias_Object : IId_Object
    {
        int? Alias { get; set; }
    }
}
