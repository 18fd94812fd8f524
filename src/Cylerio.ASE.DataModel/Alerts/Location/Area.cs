/*
 * Area describes one location as an optional circle, point, polygon and description, in any
 * combination. SetCircle and SetPoint replace their shape, while AddPolygonCoordinate creates the
 * polygon on first use and appends nodes in call order. Serialize writes an Area element with only
 * the parts that are present, in the fixed order Description, Circle, Point, Polygon. Deserialize
 * reads the same shape back and hands each shape element to that shape's own Deserialize through a
 * subtree reader.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    /// <summary>
    /// external object for: Area
    /// </summary>
    [ComVisible(false)]
    public class Area : IArea
    {
        #region fields
        Circle _circle;
        string _description;
        #endregion

        #region properties
        /// <summary>
        /// circle - internal
        /// </summary>
        public Circle Circle { get { return _circle; } set { _circle = value; } }

        /// <summary>
        /// the precise location
        /// </summary>
        public Point Point { get; set; }

        /// <summary>
        /// polygon with a number of nodepoints
        /// </summary>
        public Polygon Polygon { get; set; }

        /// <summary>
        /// description of area
        /// </summary>
        public string Description { get { return _description; } set { _description = value; } }
        #endregion

        #region Ctor
        /// <summary>
        /// normal ctor
        /// </summary>
        public Area()
        {
        }

        /// <summary>
        /// normal ctor
        /// </summary>
        /// <param name="description">description of area</param>
        public Area(string description)
        {
            // Shapes stay null until set, so an area can carry just a description.
            _description = description;
        }
        #endregion

        #region SetCircle
        /// <summary>
        /// set circle information
        /// </summary>
        /// <param name="latitude">latitude</param>
        /// <param name="longitude">longitude</param>
        /// <param name="radius">radius</param>
        /// <returns>true</returns>
        public bool SetCircle(double latitude, double longitude, double radius)
        {
            // Replaces any earlier circle; always returns true.
            _circle = new Circle(latitude, longitude, radius);
            return true;
        }
        #endregion

        #region AddPolygonCoordinate
        /// <summary>
        /// add polygon coordinate
        /// </summary>
        /// <param name="latitude">latitude</param>
        /// <param name="longitude">longitude</param>
        /// <returns>true</returns>
        public bool AddPolygonCoordinate(double latitude, double longitude)
        {
            // The polygon is created on the first coordinate; setting Polygon to null starts a
            // fresh one on the next call.
            if (Polygon == null)
            {
                Polygon = new Polygon();
            }

            // Points are appended in call order, with no check for repeated or closing
            // coordinates.
            Polygon.Points.Add(new Coordinate(latitude, longitude));
            return true;
        }
        #endregion

        #region SetPoint
        /// <summary>
        /// set point for precise location
        /// </summary>
        /// <param name="latitude">latitude</param>
        /// <param name="longitude">longitude</param>
        /// <returns>true</returns>
        public bool SetPoint(double latitude, double longitude)
        {
            // Replaces any earlier point; always returns true.
            Point = new Point(latitude, longitude);
            return true;
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// Deserialize - stateless
        /// </summary>
        /// <param name="reader">XmlReader</param>
        /// <returns>Area</returns>
        public static Area Deserialize(XmlReader reader)
        {
            // Each call builds a new Area and reads until the reader ends, so the reader passed in
            // is expected to cover one Area element, as the subtree reader from Gis.Deserialize
            // does.
            var area = new Area();
            // Remembers the most recent element name so that a following text node can be
            // attributed to it.
            string name = null;
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        name = reader.Name;
                        switch (reader.Name)
                        {
                            case "Circle":
                                // ReadSubtree confines the shape parser to this element, so it
                                // cannot read into the area's other children.
                                var circle = Location.Circle.Deserialize(reader.ReadSubtree());
                                // A null shape result leaves the area's current value unchanged.
                                if (circle != null)
                                {
                                    area.Circle = circle;
                                }
                                break;
                            case "Point":
                                var point = Location.Point.Deserialize(reader.ReadSubtree());
                                if (point != null)
                                {
                                    area.Point = point;
                                }
                                break;
                            case "Polygon":
                                var polygon = Location.Polygon.Deserialize(reader.ReadSubtree());
                                if (polygon != null)
                                {
                                    area.Polygon = polygon;
                                }
                                break;
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text)
                    {
                        // Only text whose latest element was Description is kept, and each text or
                        // CDATA node overwrites the previous one, so "a<![CDATA[b]]>" gives "b".
                        if (name == "Description")
                        {
                            area.Description = reader.Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one node is logged and reading continues, so a bad part stays
                    // unset instead of failing the whole area.
                    Logger.LogException(ex);
                }
            }
            // Never null; an empty reader yields an Area with every part null.
            return area;
        }
        #endregion

        #region Serialize
        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void Serialize(ref XmlWriter writer)
        {
            writer.WriteStartElement("Area");

            // A null or empty description is left out, so after a round trip an empty description
            // comes back as null.
            if (!String.IsNullOrEmpty(_description))
            {
                writer.WriteElementString("Description", _description);
            }

            // Each shape is written only when set, so an area with no shapes serializes as just
            // its description or an empty Area element.
            if (_circle != null)
                _circle.Serialize(ref writer);

            if (Point != null)
                Point.Serialize(ref writer);

            if (Polygon != null)
                Polygon.Serialize(ref writer);

            writer.WriteEndElement();
        }
        #endregion
    }
}
