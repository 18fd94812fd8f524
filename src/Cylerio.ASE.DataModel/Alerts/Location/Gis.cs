/*
 * Gis groups the areas of an alert with an optional IncludeNoGis flag, and is the type
 * Alert.SetGisInformation keeps. CreateArea returns a detached Area after passing the description
 * through Convertor.TrimPhpDotNetUtf8, and AddArea appends it; both calls are needed for an area
 * to be serialized. Serialize writes a Gis element with the flag, if set, followed by every area,
 * and Deserialize rebuilds it by delegating each Area element to Area.Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Cylerio.ASE.CommonLibrary;
using Logger=Cylerio.CommonLibrary.Logging.Logger;

namespace Cylerio.ASE.DataModel.Alerts.Location
{
    /// <summary>
    /// external object for: GIS
    /// </summary>
    [ComVisible(false)]
    public class Gis : IGis
    {
        /// <summary>
        /// normal ctor
        /// </summary>
        public Gis()
        {
        }

        /// <summary>
        /// normal ctor
        /// </summary>
        /// <param name="includeNoGis">includeNoGis</param>
        public Gis(bool? includeNoGis)
        {
            // Null means the flag is unset, and Serialize then leaves it out.
            IncludeNoGis = includeNoGis;
        }

        /// <summary>
        /// list of areas
        /// </summary>
        public List<Area> AreaList { get { return _areaList; } set { _areaList = value; } }
        /// <summary>
        /// Created at construction so AddArea and Serialize work at once; both iterate or append to
        /// whatever list AreaList was last set to.
        /// </summary>
        private List<Area> _areaList = new List<Area>();

        /// <summary>
        /// include No GIS
        /// </summary>
        public bool? IncludeNoGis { get; set; }

        #region Deserialize
        /// <summary>
        /// Deserialize - stateless
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static Gis Deserialize(XmlReader reader)
        {
            // Same reading pattern as Area.Deserialize: a new object per call, reading until the
            // given reader ends.
            var gis = new Gis();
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
                            case "Area":
                                var area = Area.Deserialize(reader.ReadSubtree());
                                if (area != null)
                                {
                                    gis.AreaList.Add(area);
                                }
                                break;
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.CDATA || reader.NodeType == XmlNodeType.Text)
                    {
                        if (name == TagLibrary.IncludeNoGisTag)
                        {
                            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other
                            // text throws FormatException, which is logged below and leaves the
                            // flag null.
                            gis.IncludeNoGis = XmlConvert.ToBoolean(reader.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
            return gis;
        }
        #endregion

        #region Serialize
        /// <summary>
        /// serialize
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void Serialize(ref XmlWriter writer)
        {
            writer.WriteStartElement("Gis");

            if (IncludeNoGis != null)
            {
                // XmlConvert writes the flag in lower case, "true" or "false", which Deserialize
                // reads back.
                writer.WriteElementString(TagLibrary.IncludeNoGisTag, XmlConvert.ToString(IncludeNoGis.Value));
            }

            foreach (var area in _areaList)
            {
                area.Serialize(ref writer);
            }

            writer.WriteEndElement();
        }
        #endregion

        #region CreateArea
        /// <summary>
        /// create Area
        /// </summary>
        /// <param name="description">description for area</param>
        /// <returns>Area</returns>
        public IArea CreateArea(string description)
        {
            // Only the description is passed through the converter; the new area is not added to
            // this Gis.
            description = Convertor.TrimPhpDotNetUtf8(description);
            return new Area(description);
        }
        #endregion

        #region AddArea
        /// <summary>
        /// add area
        /// </summary>
        /// <param name="area">Area</param>
        /// <returns>true</returns>
        public bool AddArea(IArea area)
        {
            // The as-cast turns an IArea that is not an Area into a null entry in the list, and
            // true is returned either way.
            _areaList.Add(area as Area);
            return true;
        }
        #endregion
    }
}
