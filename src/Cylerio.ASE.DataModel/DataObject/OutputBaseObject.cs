/*
 * Base for output records that adds an optional location (latitude, longitude, radius), a
 * description and country and language codes to an id. Derived types serialize these through two
 * paths, an XmlWriter one and an XmlElement one. They read the values back one child element at a
 * time with the matching Read methods, calling them for each child they visit. The virtual Write
 * methods let subclasses append their own fields after the base ones, and Clone and
 * SyncOutputBaseObject copy the same set of values.
 */
using System;
using System.Xml;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.DataObject
{
    /// <summary>
    /// Base class for output objects such as Email
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OutputBaseObject : IdObject, IOutputBaseObject
    {
        private double? _latitude;
        private double? _longitude;
        private double? _radius;
        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public double? Latitude
        {
            get { return _latitude; }
            set
            {
                if (_latitude != value)
                {
                    _latitude = value;
                    NotifyPropertyChanged("Latitude");
                }
            }
        }

        public double? Longitude
        {
            get { return _longitude; }
            set
            {
                if (_longitude != value)
                {
                    _longitude = value;
                    NotifyPropertyChanged("Longitude");
                }
            }
        }

        public double? Radius
        {
            get { return _radius; }
            set
            {
                if (_radius != value)
                {
                    _radius = value;
                    NotifyPropertyChanged("Radius");
                }
            }
        }

        /// <summary>
        /// Two letter country code
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Two letter language code
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// Assigns the fields directly, so construction raises no change notifications.
        /// </summary>
        public OutputBaseObject(int id, double? latitude, double? longitude, double? radius, string description, string countryCode, string languageCode) : base(id)
        {
            _latitude = latitude;
            _longitude = longitude;
            _radius = radius;
            _description = description;
            CountryCode = countryCode;
            LanguageCode = languageCode;
        }

        /// <summary>
        /// Leaves every value unset, for readers that fill the object property by property.
        /// </summary>
        public OutputBaseObject()
        {
        }

        /// <summary>
        /// Writes flat child elements into whatever element the caller has open. Id comes first and
        /// only when complete is true, while Description, the coordinates and the codes are skipped
        /// when null or empty. An exception is logged and swallowed, leaving whatever was already
        /// written in the writer.
        /// </summary>
        protected virtual void WriteXmlOutputBaseObjectProperties(XmlWriter xmlWriter, bool complete)
        {
            try
            {
                if (complete)
                {
                    xmlWriter.WriteElementString("Id", Id.ToString());
                }

                if (!String.IsNullOrEmpty(Description))
                {
                    xmlWriter.WriteElementString("Description", Description);
                }

                if (Latitude.HasValue)
                {
                    xmlWriter.WriteElementString("Latitude", XmlConvert.ToString(Latitude.Value));
                }
                if (Longitude.HasValue)
                {
                    xmlWriter.WriteElementString("Longitude", XmlConvert.ToString(Longitude.Value));
                }
                if (Radius.HasValue)
                {
                    xmlWriter.WriteElementString("Radius", XmlConvert.ToString(Radius.Value));
                }
                if (!String.IsNullOrEmpty(CountryCode))
                {
                    xmlWriter.WriteElementString("CountryCode", CountryCode);
                }
                if (!String.IsNullOrEmpty(LanguageCode))
                {
                    xmlWriter.WriteElementString("LanguageCode", LanguageCode);
                }
            }
            catch (Exception exception)
            {
                Cylerio.CommonLibrary.Logging.Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Appends children in its own order: Description always, even when empty, then the set
        /// coordinates and the non-empty codes, and Id last when complete is true. Unlike the
        /// XmlWriter variant it has no catch, so exceptions reach the caller.
        /// </summary>
        protected virtual void WriteXmlOutputBaseObjectProperties(XmlElement element, bool complete)
        {
            XmlDocument document = element.OwnerDocument;
            XmlElement childElement = document.CreateElement("Description");
            childElement.InnerText = Description;
            element.AppendChild(childElement);

            if (Latitude != null)
            {
                childElement = document.CreateElement("Latitude");
                childElement.InnerText = XmlConvert.ToString(Latitude.Value);
                element.AppendChild(childElement);
            }

            if (Longitude != null)
            {
                childElement = document.CreateElement("Longitude");
                childElement.InnerText = XmlConvert.ToString(Longitude.Value);
                element.AppendChild(childElement);
            }

            if (Radius != null)
            {
                childElement = document.CreateElement("Radius");
                childElement.InnerText = XmlConvert.ToString(Radius.Value);
                element.AppendChild(childElement);
            }

            if (!String.IsNullOrEmpty(CountryCode))
            {
                childElement = document.CreateElement("CountryCode");
                childElement.InnerText = CountryCode;
                element.AppendChild(childElement);
            }

            if (!String.IsNullOrEmpty(LanguageCode))
            {
                childElement = document.CreateElement("LanguageCode");
                childElement.InnerText = LanguageCode;
                element.AppendChild(childElement);
            }

            if (complete)
            {
                childElement = document.CreateElement("Id");
                childElement.InnerText = Id.ToString();
                element.AppendChild(childElement);
            }
        }

        protected static void ReadXmlOutputBaseObjectProperties(XmlElement xmlElement, OutputBaseObject outputBaseObject)
        {
            int result;
            if ((xmlElement.Name == "Id") && (int.TryParse(xmlElement.InnerText, out result)))
            {
                outputBaseObject.Id = result;
            }
            if (xmlElement.Name == "Latitude")
            {
                outputBaseObject.Latitude = XmlConvert.ToDouble(xmlElement.InnerText);
            }
            if (xmlElement.Name == "Longitude")
            {
                outputBaseObject.Longitude = XmlConvert.ToDouble(xmlElement.InnerText);
            }
            if (xmlElement.Name == "Radius")
            {
                outputBaseObject.Radius = XmlConvert.ToDouble(xmlElement.InnerText);
            }
            if (xmlElement.Name == "Description")
            {
                outputBaseObject.Description = xmlElement.InnerText;
            }
            if (xmlElement.Name =="CountryCode")
            {
                outputBaseObject.CountryCode = xmlElement.InnerText;
            }
            if (xmlElement.Name == "LanguageCode")
            {
                outputBaseObject.LanguageCode = xmlElement.InnerText;
            }
        }

        /// <summary>
        /// Reads xmlReader.Value, so the caller must position the reader on the element's text
        /// content and pass the element's name separately. Unlike the XmlElement variant, a bad Id
        /// also throws here, because XmlConvert.ToInt32 has no fallback.
        /// </summary>
        protected static void ReadXmlOutputBaseObjectProperties(XmlReader xmlReader, string elementName, OutputBaseObject outputBaseObject)
        {
            switch (elementName)
            {
                case "Id":
                    outputBaseObject.Id = XmlConvert.ToInt32(xmlReader.Value);
                    break;
                case "Description":
                    outputBaseObject.Description = xmlReader.Value;
                    break;
                case "Latitude":
                    outputBaseObject.Latitude = XmlConvert.ToDouble(xmlReader.Value);
                    break;
                case "Longitude":
                    outputBaseObject.Longitude = XmlConvert.ToDouble(xmlReader.Value);
                    break;
                case "Radius":
                    outputBaseObject.Radius = XmlConvert.ToDouble(xmlReader.Value);
                    break;
                case "CountryCode":
                    outputBaseObject.CountryCode = xmlReader.Value;
                    break;
                case "LanguageCode":
                    outputBaseObject.LanguageCode = xmlReader.Value;
                    break;
            }
        }

        /// <summary>
        /// Copies only the base values into a new OutputBaseObject; Email overrides this to keep
        /// its own fields.
        /// </summary>
        public virtual OutputBaseObject Clone()
        {
            return new OutputBaseObject(Id, Latitude, Longitude, Radius, Description, CountryCode, LanguageCode);
        }

        /// <summary>
        /// Copies through the property setters, so each value that actually changes raises its
        /// notification, and then passes the same object on to Sync.
        /// </summary>
        public void SyncOutputBaseObject(OutputBaseObject outputBaseObject)
        {
            Latitude = outputBaseObject.Latitude;
            Longitude = outputBaseObject.Longitude;
            Radius = outputBaseObject.Radius;
            Description = outputBaseObject.Description;
            CountryCode = outputBaseObject.CountryCode;
            LanguageCode = outputBaseObject.LanguageCode;
            Sync(outputBaseObject);
        }
    }
}
