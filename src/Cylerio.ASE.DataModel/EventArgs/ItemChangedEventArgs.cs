/*
 * Event data wrapping one item of any type; the reference is set when the args are created and
 * cannot be replaced afterwards.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.EventArgs
{
    [ComVisible(false)]
    public class ItemChangedEventArgs<T> : System.EventArgs
    {
        private readonly T _item;

        public ItemChangedEventArgs(T item)
        {
            _item = item;
        }

        public T Item
        {
            get { return _item; }
        }
    }
}
