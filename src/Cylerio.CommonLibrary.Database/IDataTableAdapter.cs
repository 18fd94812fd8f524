/*
 * Table adapter: creates or deletes its table on its own connection or on a supplied one, returns
 * success as a bool, holds a tries limit and prints to XML in a folder.
 */
using System.Data.Common;
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.Database
{
    [ComVisible(false)]
    public interface IDataTableAdapter
    {
        int MaxNumberOfTries { get; set; }
        DbConnection Connection { get; set; }
        string ConnectionString { get; set; }

        bool CreateTable();
        bool DeleteTable();
        bool CreateTable(DbConnection dbConnection);
        bool DeleteTable(DbConnection dbConnection);
        
        void PrintToXml(string folderName);
    }
}
