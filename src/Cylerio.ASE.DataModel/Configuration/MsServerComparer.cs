namespace Cylerio.ASE.DataModel.Configuration
{
    using System;    
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class wich is used to compare two MsServer objects with each other
    /// </summary>
    [ComVisible(false)]
    public class MsServerComparer : IComparer<MsServer>
    {
        /// <summary>
        /// Compare the two MsServer objects
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(MsServer x, MsServer y)
        {
            // Null sorts before any server.
            if(x == null)
            {
                if (y == null)
                    return 0;

                return -1;
            }

            if(y == null)
            {
                return 1;
            }

            // The comparison is by text, id first, so an id of 10 sorts before 9.
            return x.ToString().CompareTo(y.ToString());
        }
    }
}
