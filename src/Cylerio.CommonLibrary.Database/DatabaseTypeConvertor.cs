/*
 * Maps DatabaseType to and from the names used in the settings XML.
 */
namespace Cylerio.CommonLibrary.Database
{
    /// <summary>
    /// Converts database type to string and vice versa
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DatabaseTypeConvertor
    {
        /// <summary>
        /// Only the four listed types have names; any other value gives null.
        /// </summary>
        public static string ToString(DatabaseType type)
        {
            switch (type)
            {
                case DatabaseType.Access:
                    return "Access";
                case DatabaseType.Access2007:
                    return "Access2007";
                case DatabaseType.MSSQL:
                    return "MSSQL";
                case DatabaseType.MySQL:
                    return "MySQL";
            }
            return null;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Access", null and any unknown or differently
        /// cased text all give Access. For each of the four named types, ToEnum(ToString(t))
        /// returns t.
        /// </summary>
        public static DatabaseType ToEnum(string type)
        {
            switch (type)
            {
                case "Access2007":
                    return DatabaseType.Access2007;
                case "MSSQL":
                    return DatabaseType.MSSQL;
                case "MySQL":
                    return DatabaseType.MySQL;
                default:
                    return DatabaseType.Access;
            }
        }
    }
}
