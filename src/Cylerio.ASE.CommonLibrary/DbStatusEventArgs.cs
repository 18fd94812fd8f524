/*
 * Event argument that carries a DbStatus value with accompanying error text; both are set once in
 * the constructor and exposed read-only, so handlers cannot change them.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public class DbStatusEventArgs : EventArgs
    {
        private readonly DbStatus _dbStatus;

        private readonly String _errorInfo;

        public DbStatusEventArgs(DbStatus dbStatus, String errorInfo)
        {
            _dbStatus = dbStatus;
            _errorInfo = errorInfo;
        }

        public String ErrorInfo
        {
            get { return _errorInfo; }
        }

        public DbStatus DbStatus
        {
            get { return _dbStatus; }
        }
    }
}
