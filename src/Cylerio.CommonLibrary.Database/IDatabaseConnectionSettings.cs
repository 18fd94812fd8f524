/*
 * Database connection settings with change notification. ConnectionString has no setter, unlike
 * the other properties.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.Database
{
    [ComVisible(false)]
    public interface IDatabaseConnectionSettings : INotifyPropertyChanged
    {
        DatabaseType DatabaseType { get; set; }
        string ServerName { get; set; }
        string DatabaseName { get; set; }
        string UserName { get; set; }
        string Password { get; set; }

        string ConnectionString { get; }
    }
}
