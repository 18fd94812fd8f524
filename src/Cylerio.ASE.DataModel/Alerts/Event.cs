/*
 * An event with an id, a time and a description, converted to and from an XmlElement named by
 * TagLibrary.EventTag. In both directions an exception is logged and null is returned.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.DataObject;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// An event the ASE server logged
    /// </summary>
    [ComVisible(false)]
    public class Event : IdObject
    {
        public DateTime DateTime { get; set; }

        public string Description { get; set; }

        public XmlElement SerializeObject(XmlDocument document)
        {
            try
            {
                XmlElement element = document.CreateElement(TagLibrary.EventTag);
                XmlSerializerHelper.SerializeObject(element, TagLibrary.IdTag, Id);
                // The time is written in UTC form through XmlConvert, so a local time is converted
                // before writing, and it is read back with Kind Utc.
                XmlSerializerHelper.SerializeObject(element, "DateTime", XmlConvert.ToString(DateTime, XmlDateTimeSerializationMode.Utc));
                XmlSerializerHelper.SerializeObject(element, "Description", Description);
                return element;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return null;
        }

        /// <returns>null if the element is not an event</returns>
        public static Event DeSerializeObject(XmlElement element)
        {
            try
            {
                // A null element, or one with another name, falls through to the null return.
                if (element != null && element.Name == TagLibrary.EventTag)
                {
                    var evnt = new Event();
                    // Unknown children are ignored and missing ones leave the defaults; for
                    // example, no DateTime child gives DateTime.MinValue.
                    foreach (XmlElement child in element)
                    {
                        switch (child.Name)
                        {
                            case TagLibrary.IdTag:
                                evnt.Id = XmlSerializerHelper.DeserializeObject(child);
                                break;
                            case "DateTime":
                                evnt.DateTime = XmlConvert.ToDateTime(child.InnerText, XmlDateTimeSerializationMode.Utc);
                                break;
                            case "Description":
                                evnt.Description = child.InnerText;
                                break;
                        }
                    }
                    return evnt;
                }
            }
            catch (Exception ex)
            {
                // One unparsable child, such as a bad DateTime, discards the whole event: the
                // exception is logged and null is returned.
                Logger.LogException(ex);
            }
            return null;
        }
    }
}
