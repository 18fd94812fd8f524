/*
 * Event arguments carrying one IGroup instance, set once in the constructor and exposed read-only
 * through Group.
 */
using System;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.EventArgs
{
    [ComVisible(false)]
    public class IGroupEventArgs : System.EventArgs
    {
        private readonly IGroup group;

        public IGroupEventArgs(IGroup group)
        {
            this.group = group;
        }

        public IGroup Group
        {
            get { return group; }
        }
    }
}
