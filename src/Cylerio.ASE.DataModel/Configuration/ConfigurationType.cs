/*
 * One configuration type, All, and conversions between it and its string.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public enum ConfigurationType
    {
        All
    }

    /// <summary>
    /// Converts configuration type to string and vice versa
    /// </summary>
    [ComVisible(false)]
    public class ConfigurationTypeConvertor
    {
        public static string ToString(ConfigurationType type)
        {
            switch (type)
            {
                case ConfigurationType.All:
                    return "All";
            }
            // Any value outside the enum, such as a cast integer, gives null.
            return null;
        }

        public static ConfigurationType ToEnum(string type)
        {
            // Every input, null included, maps to All.
            return ConfigurationType.All;
        }
    }
}
