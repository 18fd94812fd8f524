/*
 * A polygon as an ordered list of coordinates, read from and written to a Polygon element that
 * holds one Coordinate element per point.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    /// <summary>
    /// A polygon with a number of node points
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Polygon
    {
        /// <summary>
        /// The list is created once and never replaced; callers change the points through Points.
        /// </summary>
        private readonly List<Coordinate> _points = new List<Coordinate>();

        public List<Coordinate> Points
        {
            get { return _points; }
        }

        public static Polygon Deserialize(XmlReader reader)
        {
            Polygon polygon = new Polygon();

            while (reader.Read())
            {
                try
                {
                    // Each Coordinate element, at any depth, adds a point in document order. A
                    // point whose reading throws is logged and left out.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Coordinate")
                    {
                        polygon.Points.Add(Coordinate.Deserialize(reader.ReadSubtree()));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            return polygon;
        }

        public void Serialize(ref XmlWriter writer)
        {
            writer.WriteStartElement("Polygon");

            // Points are written in list order, so a polygon that is read back keeps its node
            // order.
            foreach (Coordinate coordinate in _points)
            {
                coordinate.Serialize(ref writer);
            }

            writer.WriteEndElement();
        }
    }
}
