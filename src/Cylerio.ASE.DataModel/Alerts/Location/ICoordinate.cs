/*
 * Exposes a coordinate's latitude and longitude as settable doubles.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    [ComVisible(false)]
    public interface ICoordinate
    {
        double Latitude { get; set; }
        double Longitude { get; set; }
    }
}
