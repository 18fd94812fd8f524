/*
 * Wraps a Coordinate and reads or writes it as a Point element with Latitude and Longitude
 * attributes. XmlConvert keeps the written numbers culture-invariant, so ReadContentAsDouble can
 * read them back. Deserialize always returns a point with a non-null Coordinate.
 */
using Cylerio.CommonLibrary.Logging;
using System;
using System.Xml;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    public class Point
    {
        public Point() { }

        public Point(double latitude, double longitude)
        {
            Coordinate = new Coordinate(latitude, longitude);
        }

        public Coordinate Coordinate { get; set; }

        public static Point Deserialize(XmlReader reader)
        {
            Point point = new Point();
            point.Coordinate = new Coordinate();

            
            while (reader.Read()) 
            { 
                try
                {
                    // Every element is checked, whatever its name, and a later one overwrites
                    // earlier values. Both reads share one try, so a bad Latitude is logged and
                    // that element's Longitude is skipped.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.MoveToAttribute("Latitude"))
                            point.Coordinate.Latitude = reader.ReadContentAsDouble();

                        if (reader.MoveToAttribute("Longitude"))
                            point.Coordinate.Longitude = reader.ReadContentAsDouble();
                    }
                }
                catch (Exception ex)
                { 
                    Logger.LogException(ex); 
                } 
            }
            
            return point;
        }

        public void Serialize(ref XmlWriter writer)
        {
            writer.WriteStartElement("Point");

            // With no coordinate, an empty Point element is written.
            if (Coordinate != null)
            {
                writer.WriteAttributeString("Latitude", XmlConvert.ToString(Coordinate.Latitude));
                writer.WriteAttributeString("Longitude", XmlConvert.ToString(Coordinate.Longitude));
            }

            writer.WriteEndElement();
        }

    }
}
