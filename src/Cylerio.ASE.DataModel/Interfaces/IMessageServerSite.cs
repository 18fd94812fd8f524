/*
 * Read-only pairing of a site id with a name.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    [ComVisible(false)]
    public interface IMessageServerSite
    {
        int SiteId { get; }
        string Name { get; }
    }
}
