using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Smartphones
{
    [ComVisible(false)]
    public class SmartphoneComparer:IComparer<Smartphone>
    {
        /// <summary>
        /// Comparer for the Smartphone class checks on the following fields: 1. The UniqueIdentifier. If the string lengths
        /// are different, the lenghts are compared rather than the strings themselves. 2. If the two strings are the same
        /// length, the strings themselves are compared with String.CompareTo(). 
        /// </summary>
        /// <param name="x">Smartphone device to compare to another one</param>
        /// <param name="y">Smartphone device to compare to another one</param>
        /// <returns></returns>
        public int Compare(Smartphone x, Smartphone y)
        {
            // A null device and a null identifier rank the same. Both sort before any device with
            // an identifier, and two of them compare equal.
            if (x == null || x.UniqueIdentifier == null)
            {
                if (y == null || y.UniqueIdentifier == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null || y.UniqueIdentifier == null)
                {
                    return 1;
                }
                else
                {
                    // Length decides first, so "99" sorts before "100". Identifiers of digits of
                    // varying width therefore order numerically.
                    int lengthComparison = x.UniqueIdentifier.Length.CompareTo(y.UniqueIdentifier.Length);
                    if (lengthComparison != 0)
                    {
                        return lengthComparison;
                    }
                    else
                    {
                        // String.CompareTo is culture-sensitive, so equal-length identifiers may
                        // order differently under another culture.
                        return x.UniqueIdentifier.CompareTo(y.UniqueIdentifier);
                    }
                }
            }
        }
    }
}
