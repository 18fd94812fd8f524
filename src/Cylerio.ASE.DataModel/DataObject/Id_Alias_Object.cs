/*
 * Adds an optional integer alias to IdNameObject; Sync copies Id, then Name, then Alias, each step
 * only when the source has that type.
 */
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class Id_Alias_Object : IdNameObject, IId_Alias_Object
    {
        private int? _alias;
        public int? Alias
        {
            get { return _alias; }
            set
            {
                // Lifted nullable comparison: two nulls count as equal, so setting null over null
                // raises nothing.
                if (!(_alias == value))
                {
                    _alias = value;
                    NotifyPropertyChanged("Alias");
                }
            }
        }

        public Id_Alias_Object()
        { }

        public Id_Alias_Object(int id, int? alias, string name) : base(id, name)
        {
            // Set on the field, so construction raises no "Alias" notification.
            _alias = alias;
        }

        public override void Sync(IId_Object idObject)
        {
            base.Sync(idObject);

            Id_Alias_Object idAliasObject = idObject as Id_Alias_Object;
            if (idAliasObject != null)
            {
                Alias = idAliasObject.Alias;
            }
        }
    }
}
