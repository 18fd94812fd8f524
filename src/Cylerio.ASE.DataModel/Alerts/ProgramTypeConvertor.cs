using System.Xml.Serialization;

namespace Cylerio.ASE.DataModel.Alerts
{
    /// <summary>
    /// Converts program type to string and vice versa
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ProgramTypeConvertor
    {
        /// <summary>
        /// Converts program type to string
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ToString(ProgramType type)
        {
            // Any value other than these four gives null.
            switch (type)
            {
                case ProgramType.All:
                    return "All";
                case ProgramType.AS:
                    return "AS";
                case ProgramType.MS:
                    return "MS";
                case ProgramType.MS_AS:
                    return "MS_AS";
            }
            return null;
        }

        /// <summary>
        /// Converts string to program type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ProgramType ToEnum(string type)
        {
            // Matching is case-sensitive. Null, "All" and any unknown string all map to All, so
            // the four named members round-trip through ToString.
            switch (type)
            {
                case "MS":
                    return ProgramType.MS;
                case "AS":
                    return ProgramType.AS;
                case "MS_AS":
                    return ProgramType.MS_AS;
                default:
                    return ProgramType.All;
            }
        }
    }
}
