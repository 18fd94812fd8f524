/*
 * Creates an area from a description, returning it, and adds an area, returning a bool.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    [ComVisible(false)]
    public interface IGis
    {
        IArea CreateArea(string description);
        bool AddArea(IArea area);
    }
}
