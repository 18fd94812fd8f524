/*
 * Event data pairing a list with the kind of change, using the framework's ListChangedType. Both
 * are fixed at construction, but the list is the caller's own object and not a copy, so later
 * changes to it show through List.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.EventArgs
{
    [ComVisible(false)]
    public class ListChangedEventArgs<T> : System.EventArgs
    {
        private readonly List<T> _list;
        private readonly ListChangedType _listChangedType;

        public ListChangedEventArgs(List<T> list, ListChangedType listChangedType)
        {
            _list = list;
            _listChangedType = listChangedType;
        }

        public List<T> List
        {
            get { return _list; }
        }

        public ListChangedType ListChangedType
        {
            get { return _listChangedType; }
        }
    }
}
