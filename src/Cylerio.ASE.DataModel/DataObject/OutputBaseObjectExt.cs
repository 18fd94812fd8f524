/*
 * Extends the output base object with a required group id and an optional user id, hooking both
 * into the two XML write paths and the two per-child read paths. Each override runs the base step
 * first, so the base children always precede GroupId and UserId. Those two are written only when
 * complete is true.
 */
using System;
using System.Xml;

namespace Cylerio.ASE.DataModel.DataObject
{
    /// <summary>
    /// Contains extensions to OutputBaseObject
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class OutputBaseObjectExt : OutputBaseObject
    {
        private int _groupId;
        private int? _userId;

        public int GroupId
        {
            get { return _groupId; }
            set
            {
                if (_groupId != value)
                {
                    _groupId = value;
                    NotifyPropertyChanged("GroupId");
                }
            }
        }

        public int? UserId
        {
            get { return _userId; }
            set
            {
                if (_userId != value)
                {
                    _userId = value;
                    NotifyPropertyChanged("UserId");
                }
            }
        }

        public OutputBaseObjectExt(int id, double? latitude, double? longitude, double? radius, string description, string countryCode, string languageCode, int groupId, int? userId)
            : base(id, latitude, longitude, radius, description, countryCode, languageCode)
        {
            _groupId = groupId;
            _userId = userId;
        }

        public OutputBaseObjectExt()
        {
        }

        /// <summary>
        /// Called once per child element. The base properties are tried first, then GroupId and
        /// UserId, and a value that fails to parse leaves the property unchanged.
        /// </summary>
        protected static void ReadXmlOutputBaseObjectExtProperties(XmlElement xmlElement, OutputBaseObjectExt outputBaseObjectExt)
        {
            ReadXmlOutputBaseObjectProperties(xmlElement, outputBaseObjectExt);
            int result;
            if ((xmlElement.Name == "GroupId") && int.TryParse(xmlElement.InnerText, out result))
            {
                outputBaseObjectExt.GroupId = result;
            }
            // A null UserId is written as an empty element, which fails TryParse here, so UserId
            // stays null after a round trip.
            if ((xmlElement.Name == "UserId") && int.TryParse(xmlElement.InnerText, out result))
            {
                outputBaseObjectExt.UserId = result;
            }
        }

        /// <summary>
        /// Same dispatch for the XmlReader path, except that an unreadable number makes
        /// XmlConvert.ToInt32 throw.
        /// </summary>
        protected static void ReadXmlOutputBaseObjectExtProperties(XmlReader xmlReader, string elementName, OutputBaseObjectExt outputBaseObjectExt)
        {
            ReadXmlOutputBaseObjectProperties(xmlReader, elementName, outputBaseObjectExt);
            switch (elementName)
            {
                case "GroupId":
                    outputBaseObjectExt.GroupId = XmlConvert.ToInt32(xmlReader.Value);
                    break;
                case "UserId":
                    outputBaseObjectExt.UserId = XmlConvert.ToInt32(xmlReader.Value);
                    break;
            }
        }

        protected override void WriteXmlOutputBaseObjectProperties(XmlWriter xmlWriter, bool complete)
        {
            try
            {
                // Exceptions from the base part or from this part are logged and swallowed here,
                // after whatever was already written.
                base.WriteXmlOutputBaseObjectProperties(xmlWriter, complete);

                if (complete)
                {
                    xmlWriter.WriteElementString("GroupId", GroupId.ToString());
                    // ToString on a null UserId gives an empty string, producing an empty UserId
                    // element.
                    xmlWriter.WriteElementString("UserId", UserId.ToString());
                }
            }
            catch (Exception exception)
            {
                Cylerio.CommonLibrary.Logging.Logger.LogException(exception);
            }
        }

        protected override void WriteXmlOutputBaseObjectProperties(XmlElement element, bool complete)
        {
            base.WriteXmlOutputBaseObjectProperties(element, complete);
            if (complete)
            {
                XmlDocument document = element.OwnerDocument;
                XmlElement childElement = document.CreateElement("GroupId");
                childElement.InnerText = GroupId.ToString();
                element.AppendChild(childElement);

                childElement = document.CreateElement("UserId");
                childElement.InnerText = UserId.ToString();
                element.AppendChild(childElement);
            }
        }
    }
}
