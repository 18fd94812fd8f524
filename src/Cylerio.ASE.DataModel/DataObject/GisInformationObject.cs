/*
 * Represents a named geographic point with an optional radius, tied to an output of a given Kind
 * identified by KindId, and converts it to and from XML. SerializeObject writes one element named
 * by TagLibrary.GisInformationTag, with a child per property. Deserialize reads those child names
 * back from whatever the reader holds. Both use XmlConvert, so numbers are written and parsed
 * independently of the current culture, and both log exceptions instead of passing them on.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class GisInformationObject : IdNameObject
    {
        public OutputType Kind { get; set; }

        public int KindId { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Radius { get; set; }

        public GisInformationObject(int id, string name, OutputType kind, int kindId, double latitude, double longitude, double? radius)
            : base(id, name)
        {
            Kind = kind;
            KindId = kindId;
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
        }

        /// <summary>
        /// Leaves Id, Kind and KindId at their default values.
        /// </summary>
        public GisInformationObject(double latitude, double longitude, double? radius, string name)
        {
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
            Name = name;
        }

        public GisInformationObject()
        {
        }

        public void SerializeObject(XmlWriter xmlWriter)
        {
            try
            {
                xmlWriter.WriteStartElement(TagLibrary.GisInformationTag);
                xmlWriter.WriteElementString("Id", Id.ToString());
                xmlWriter.WriteElementString("Name", Name);
                xmlWriter.WriteElementString("Kind", OutputTypeConverter.OutputTypeToString(Kind));
                xmlWriter.WriteElementString("KindId", KindId.ToString());
                xmlWriter.WriteElementString("Latitude", XmlConvert.ToString(Latitude));
                xmlWriter.WriteElementString("Longitude", XmlConvert.ToString(Longitude));
                // A null Radius writes no element at all, which Deserialize reads back as null
                // because the property starts out null.
                if (Radius.HasValue)
                    xmlWriter.WriteElementString("Radius", XmlConvert.ToString((double)Radius));
                xmlWriter.WriteEndElement();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Reads until the reader ends, so it should receive a reader covering a single object,
        /// such as a subtree. Text and CDATA belong to the last opened element, and unknown tags
        /// are ignored. A value that fails to parse is logged and leaves that property at its
        /// default; for example, Latitude "abc" keeps 0 while the other fields still load.
        /// </summary>
        public static GisInformationObject Deserialize(XmlReader xmlReader)
        {
            GisInformationObject result = new GisInformationObject();
            try
            {
                string currentTag = null;
                while (xmlReader.Read())
                {
                    try
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                currentTag = xmlReader.Name;
                                break;
                            case XmlNodeType.CDATA:
                            case XmlNodeType.Text:
                                switch (currentTag)
                                {
                                    case "Id":
                                        result.Id = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
                                    case "Name":
                                        result.Name = xmlReader.Value;
                                        break;
                                    case "Kind":
                                        // Parsing of the Kind text is left to OutputTypeConverter;
                                        // whatever it throws is caught per node like any other
                                        // parse error.
                                        result.Kind = OutputTypeConverter.StringToOutputType(xmlReader.Value);
                                        break;
                                    case "KindId":
                                        result.KindId = XmlConvert.ToInt32(xmlReader.Value);
                                        break;
                                    case "Latitude":
                                        result.Latitude = XmlConvert.ToDouble(xmlReader.Value);
                                        break;
                                    case "Longitude":
                                        result.Longitude = XmlConvert.ToDouble(xmlReader.Value);
                                        break;
                                    case "Radius":
                                        result.Radius = XmlConvert.ToDouble(xmlReader.Value);
                                        break;
                                }
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from Read itself end the loop; the object built so far is still returned.
                Logger.LogException(e);
            }

            return result;
        }
    }
}
