/*
 * Shapes an area as a circle, a polygon built corner by corner, or a point; each call returns a
 * bool.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    [ComVisible(false)]
    public interface IArea
    {
        bool SetCircle(double latitude, double longitude, double radius);
        bool AddPolygonCoordinate(double latitude, double longitude);
        bool SetPoint(double latitude, double longitude);
    }
}
