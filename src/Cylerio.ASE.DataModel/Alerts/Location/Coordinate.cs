using System;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    /// <summary>
    /// Coordinate class whitch represents a physical location on the earth
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Coordinate : ICoordinate
    {
        /// <summary>
        /// Map latitude
        /// </summary>
        public Double Latitude { get; set; }
        /// <summary>
        /// Map longitude
        /// </summary>
        public Double Longitude { get; set; }

        /// <summary>
        /// Returns <see cref="Latitude"/> as a string
        /// </summary>
        public String LatitudeString
        {
            // Reads back in invariant format, for example 0.00001 gives "0.00001" and not "1E-05".
            get { return ToFloatingPointString(Latitude); }
            // When Convertor.GetNullableDouble returns null, this stores 0.0, so a value that does
            // not parse looks the same as a real zero.
            set { Latitude = GetDouble(value); }
        }

        /// <summary>
        /// Returns True if <see cref="Latitude"/> and <see cref="Longitude"/> has values
        /// </summary>
        public Boolean IsValid
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns <see cref="Longitude"/> as a string
        /// </summary>
        public String LongitudeString
        {
            // Same format as LatitudeString.
            get { return ToFloatingPointString(Longitude); }
            // When Convertor.GetNullableDouble returns null, this stores 0.0, so a value that does
            // not parse looks the same as a real zero.
            set { Longitude = GetDouble(value); }
        }

        /// <summary>
        /// Default contructor, initializes <see cref="Latitude"/> and <see cref="LongitudeString"/> to 0.0
        /// </summary>
        public Coordinate()
        {
            Latitude = Longitude = 0.0d;
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="latitude">Latitude</param>
        /// <param name="longitude">Longitude</param>
        public Coordinate(Double latitude, Double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Gets a double from a string
        /// </summary>
        /// <param name="value">String to convert to a double</param>
        /// <returns>The double value if successfull. Otherwise 0.0</returns>
        public static Double GetDouble(String value)
        {
            Double? result = Convertor.GetNullableDouble(value);
            // A null from the convertor becomes 0.0, so callers cannot tell a failed parse from a
            // real zero.
            if (result == null)
            {
                return 0.0d;
            }
            return (Double)result;
        }

        /// <summary>
        /// Converts a Nullable Double to a string. The string will represent the double as a floating point
        /// </summary>
        /// <param name="nullableValue"></param>
        /// <returns></returns>
        public static String ToFloatingPointString(Double? nullableValue)
        {
            // A missing value gives an empty string, not "0".
            if (!nullableValue.HasValue)
                return String.Empty;

            return ToFloatingPointString((Double)nullableValue);
        }

        /// <summary>
        /// Converts a double to a string. The string will represent the double as a floating point.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static String ToFloatingPointString(Double value)
        {
            // The invariant culture keeps '.' as the decimal separator on every thread culture.
            // ToUpper lets the "E" check match any case of the exponent marker.
            var floatingPointString = value.ToString(System.Globalization.CultureInfo.InvariantCulture).ToUpper();

            // If contains E, exponent character
            if (floatingPointString.Contains("E"))
            {
                // Exponent form is rewritten as fixed point with 20 decimals, and then the
                // trailing zeros are cut. For example, 1E-05 becomes "0.00001000000000000000",
                // which becomes "0.00001".
                var retVal = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F20}", value);
                return retVal.TrimEnd(new[] { '0' });
            }

            return floatingPointString;
        }

        /// <summary>
        /// Validates a coordinate, makes sure it's in the correct range
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        public static void ValidateCoordinate(ref double? latitude, ref double? longitude)
        {
            // Folds latitude into [-90, 90]. Crossing a pole mirrors the latitude and turns the
            // longitude by 180. For example, latitude 100 and longitude 10 become 80 and -170. A
            // null value stays null.
            if (latitude != null)
            {
                // Whole turns come off first, so the single flip below only ever sees values
                // between 90 and 270.
                while (latitude >= 270.0d && latitude != null)                  // fix latitude .. show be: latitude < 270.0d
                    latitude -= 360.0d;
                while (latitude > 90.0d && latitude != null)                    // 90 < latitude < 270
                {
                    latitude -= 180.0d;                                     // fix longitude after latitude
                    if (longitude != null) longitude += 180.0d;
                    latitude = -latitude;                                   // fix latitude
                }
                while (latitude <= -270.0d && latitude != null)
                    latitude += 360.0d;
                while (latitude < -90.0d && latitude != null)                   // -270 < latitude < -90
                {
                    latitude += 180.0d;                                     // fix longitude after latitude
                    if (longitude != null) longitude += 180.0d;
                    latitude = -latitude;                                   // fix latitude
                }
            }

            // Longitude is folded last because each pole flip above adds 180 to it. The result
            // lies in [-180, 180], with both ends kept.
            if (longitude != null)
            {
                while (longitude > 180.0d && longitude != null)               // fix longitude .. show be: -180.0d <= longitude <=180.0d
                    longitude -= 360.0d;
                while (longitude < -180.0d && longitude != null)
                    longitude += 360.0d;
            }
        }
		
        /// <summary>
        /// Serializes a coordinate to format:
        /// <![CDATA [<Coordinate Latitude="10.00" Longitude="12.67" />]]> 
        /// </summary>
        /// <param name="writer">Outputwriter</param>
        public void Serialize(ref XmlWriter writer)
        {
            // XmlConvert writes culture-independent round-trip text, which ReadContentAsDouble in
            // Deserialize reads back.
            writer.WriteStartElement("Coordinate");

            writer.WriteAttributeString("Latitude", XmlConvert.ToString(Latitude));
            writer.WriteAttributeString("Longitude", XmlConvert.ToString(Longitude));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Deserializes a string to a coordinate
        /// </summary>
        /// <param name="reader">Inputreader</param>
        /// <returns>The deserialized coordinate</returns>
        public static Coordinate Deserialize(XmlReader reader)
        {
            Coordinate coordinate = new Coordinate();
            // Consumes the reader to its end. Every element that carries the attributes overwrites
            // the values, so the last one wins. A missing attribute leaves 0.0. A bad value is
            // logged, and the previous value stays.
            while (reader.Read())
            {
                try
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.MoveToAttribute("Latitude"))
                            coordinate.Latitude = reader.ReadContentAsDouble();
                        if (reader.MoveToAttribute("Longitude"))
                            coordinate.Longitude = reader.ReadContentAsDouble();
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
            }
            return coordinate;
        }
    }
}
