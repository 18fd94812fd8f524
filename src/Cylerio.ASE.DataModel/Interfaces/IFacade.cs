using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Interfaces
{
    /// <summary>
    /// The outgoing face of the GUI client; nothing calls through it
    /// </summary>
    [ComVisible(false)]
    public interface IFacade
    {
    }
}
