/*
 * Event data carrying a single value of any type; the value is fixed at construction and read
 * through Item.
 */
using System;
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.EventArgsCollection
{
    /// <summary>
    /// Generic event arguments passing one item
    /// </summary>
    [ComVisible(false)]
    public class ItemEventArgs<T> : EventArgs
    {
        private readonly T item;

        public ItemEventArgs(T item)
        {
            this.item = item;
        }

        public T Item
        {
            get { return item; }
        }
    }
}
