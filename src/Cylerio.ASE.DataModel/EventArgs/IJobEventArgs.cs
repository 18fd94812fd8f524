/*
 * Event argument that carries a single job, set once in the constructor and exposed read-only
 * through Job.
 */
using System;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.EventArgs
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IJobEventArgs : System.EventArgs
    {
        private readonly IJob job;
        public IJobEventArgs(IJob job)
        {
            this.job = job;
        }

        public IJob Job
        {
            get { return job; }
        }
    }
}
