/*
 * Adds a named location with typed latitude and longitude and an object-typed radius.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Smartphones
{
    [ComVisible(false)]
    public interface ILocationList
    {
        bool AddLocation(double latitude, double longitude, object radius, string name);
    }
}
