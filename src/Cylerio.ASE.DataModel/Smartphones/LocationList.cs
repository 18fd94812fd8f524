/*
 * Gathers named locations as GisInformationObject entries and can stamp one output kind onto all
 * of them.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cylerio.ASE.CommonLibrary;
using Cylerio.ASE.DataModel.DataObject;

namespace Cylerio.ASE.DataModel.Smartphones
{
    [ComVisible(false)]
    public class LocationList : ILocationList
    {
        private readonly List<GisInformationObject> _gisInformationObjects = new List<GisInformationObject>();
        public List<GisInformationObject> GisInformationObjects
        {
            get { return _gisInformationObjects; }
        }

        /// <summary>
        /// The radius may be any object and becomes a nullable double; duplicates are kept, and the
        /// method always returns true.
        /// </summary>
        public bool AddLocation(double latitude, double longitude, object radius, string name)
        {
            name = Convertor.TrimPhpDotNetUtf8(name);

            double? realRadius = Convertor.GetNullableDouble(radius);
            _gisInformationObjects.Add(new GisInformationObject(latitude, longitude, realRadius, name));

            return true;
        }

        /// <summary>
        /// Sets Kind only on locations already in the list; ones added later keep their own value.
        /// </summary>
        public void SetKind(OutputType kind)
        {
            foreach (GisInformationObject gisInformationObject in GisInformationObjects)
            {
                gisInformationObject.Kind = kind;
            }
        }
    }
}
