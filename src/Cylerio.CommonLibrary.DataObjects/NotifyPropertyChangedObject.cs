/*
 * Base class that lets subclasses raise PropertyChanged by property name through
 * NotifyPropertyChanged; nothing happens when no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.DataObjects
{
    [ComVisible(false)]
    public class NotifyPropertyChangedObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
