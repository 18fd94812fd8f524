/*
 * Base for objects identified by an integer Id that raise change notifications through
 * NotifyPropertyChangedObject; Sync copies the Id, and subclasses extend it.
 */
using System.Runtime.InteropServices;
using Cylerio.CommonLibrary.DataObjects;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class IdObject : NotifyPropertyChangedObject, IId_Object
    {
        public int Id { get; set; }

        public IdObject()
        { }

        public IdObject(int id)
        {
            Id = id;
        }

        public virtual void Sync(IId_Object idObject)
        {
            Id = idObject.Id;
        }
    }
}
