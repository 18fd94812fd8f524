/*
 * Holds an identifier, the identifier of the alert it belongs to and a GIS text for an alert area,
 * and writes them as XML elements into an element the caller has already opened.
 */
using System;
using System.Xml;
using Cylerio.CommonLibrary;
using Cylerio.CommonLibrary.Logging;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    [ComVisible(false)]
    public class ExtendedAreaInfo
    {
        public int Id { get; set; }
        public int AlertId { get; set; }
        public string GisInformation { get; set; }

        public ExtendedAreaInfo()
        {
        }

        /// <summary>
        /// Serializes this instance to the specified XML-writer
        /// </summary>
        /// <param name="xmlWriter">The XML-writer to write to</param>
        public void SerializeObject(XmlWriter xmlWriter)
        {
            // Writes three bare sibling elements with no start or end tag of its own, so the
            // caller must wrap them. A writer exception is logged and swallowed, which can leave
            // only some of the three elements written.
            try
            {
                xmlWriter.WriteElementString(TagLibrary.IdTag, Id.ToString());
                xmlWriter.WriteElementString(TagLibrary.AlertIdTag, AlertId.ToString());
                xmlWriter.WriteElementString(TagLibrary.GisInformationTag, GisInformation);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public static ExtendedAreaInfo Deserialize(XmlReader xmlReader)
        {
            ExtendedAreaInfo extendedAreaInfo = null;

            return extendedAreaInfo;
        }
    }
}
