/*
 * Adds a change-notifying name to the integer id of IdObject. Sync extends the base copy, so
 * copying from another IdNameObject brings the name along after the id.
 */
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class IdNameObject : IdObject
    {
        private string _name = null;
        public string Name
        {
            get { return _name; }
            set
            {
                // Notification is raised only when the value really changes, so assigning the same
                // name twice fires "Name" once.
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Read-only mirror of Name; no separate "Text" notification is raised when Name changes.
        /// </summary>
        public string Text
        {
            get { return Name; }
        }

        public IdNameObject()
        { }

        public IdNameObject(int id, string name)
            : base(id)
        {
            Name = name;
        }

        public override void Sync(IId_Object idObject)
        {
            base.Sync(idObject);

            IdNameObject idNameObject = idObject as IdNameObject;
            if (idNameObject != null)
            {
                Name = idNameObject.Name;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
