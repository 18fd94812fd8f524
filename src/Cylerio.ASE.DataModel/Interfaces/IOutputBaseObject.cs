/*
 * Settable id and description shared by output objects such as SMS.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IOutputBaseObject
    {
        int Id { get; set; }
        string Description { get; set; }
    }
}
