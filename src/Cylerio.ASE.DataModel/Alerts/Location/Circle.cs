/*
 * A circle given by a centre coordinate and a radius, read from and written to a Circle element
 * that holds Latitude, Longitude and Radius as attributes.
 */
using System;
using System.Xml;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    /// <summary>
    /// A circle around a coordinate; the radius in meters
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Circle
    {
        public Circle() { }

        public Circle(double latitude, double longitude, double radius)
        {
            Coordinate = new Coordinate(latitude, longitude);
            Radius = radius;
        }

        public Coordinate Coordinate { get; set; }

        public double Radius { get; set; }

        public static Circle Deserialize(XmlReader reader)
        {
            Circle circle = new Circle();
            // The coordinate is created up front so the attribute reads can fill it; attributes
            // that are absent leave 0.
            circle.Coordinate = new Coordinate();

            while (reader.Read())
            {
                try
                {
                    // Attributes are taken from every element the reader passes, so a later
                    // element's values override earlier ones. A value that fails to parse is
                    // logged, and the remaining attributes of that element are skipped.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.MoveToAttribute("Latitude"))
                            circle.Coordinate.Latitude = reader.ReadContentAsDouble();

                        if (reader.MoveToAttribute("Longitude"))
                            circle.Coordinate.Longitude = reader.ReadContentAsDouble();

                        if (reader.MoveToAttribute("Radius"))
                            circle.Radius = reader.ReadContentAsDouble();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            return circle;
        }

        public void Serialize(ref XmlWriter writer)
        {
            writer.WriteStartElement("Circle");

            if (Coordinate != null)
            {
                // XmlConvert writes culture-invariant numbers, such as 52.5 rather than 52,5. The
                // centre attributes are omitted when Coordinate is null, while Radius is always
                // written.
                writer.WriteAttributeString("Latitude", XmlConvert.ToString(Coordinate.Latitude));
                writer.WriteAttributeString("Longitude", XmlConvert.ToString(Coordinate.Longitude));
            }
            writer.WriteAttributeString("Radius", XmlConvert.ToString(Radius));

            writer.WriteEndElement();
        }
    }
}
