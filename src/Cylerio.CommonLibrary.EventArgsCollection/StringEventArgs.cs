using System;
using System.Runtime.InteropServices;

namespace Cylerio.CommonLibrary.EventArgsCollection
{
    /// <summary>
    /// Generic event arguments which can be used and adjusted for simple string passing for events
    /// </summary>
    [ComVisible(false)]
    public class StringEventArgs : EventArgs
    {
        /// <summary>
        /// Generic string to be passed in an event
        /// </summary>
        private readonly string parameter;

        /// <summary>
        /// Generic string to be passed in an event
        /// </summary>
        public StringEventArgs(string parameter)
        {
            // No null check is made here, so a null string is stored and later returned as is.
            this.parameter = parameter;
        }

        /// <summary>
        /// Generic string to be passed in an event
        /// </summary>
        public string Parameter
        {
            // There is no setter, so every handler sees the value fixed at construction.
            get { return parameter; }
        }
    }
}
