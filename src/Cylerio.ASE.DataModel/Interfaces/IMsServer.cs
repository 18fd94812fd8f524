/*
 * Server entry with a settable name and URL on top of the base id contract.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IMsServer : IId_Object
    {
        string Name { get; set; }
        string Url { get; set; }
    }
}
