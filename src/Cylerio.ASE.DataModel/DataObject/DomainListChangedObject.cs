/*
 * Pairs a kind of list change with the domains it applies to. The kind is fixed at construction,
 * while the list starts empty and callers fill it through DomainList, which returns the same list
 * each time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class DomainListChangedObject
    {
        private readonly List<Domain> _domainList = new List<Domain>();
        private readonly ListChangedType _listChangedType;

        public DomainListChangedObject(ListChangedType listChangedType)
        {
            _listChangedType = listChangedType;
        }

        public List<Domain> DomainList
        {
            get { return _domainList; }
        }

        public ListChangedType ListChangedType
        {
            get { return _listChangedType; }
        }
    }
}
