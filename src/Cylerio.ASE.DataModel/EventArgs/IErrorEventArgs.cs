/*
 * Event data wrapping a single IError, fixed at construction and exposed read-only through Error;
 * a null error is stored as passed.
 */
namespace Cylerio.ASE.DataModel.EventArgs
{
    using System;
    using System.Runtime.InteropServices;
    using Errors;

    [ComVisible(false)]
    public class IErrorEventArgs : System.EventArgs
    {
        private readonly IError error;

        public IErrorEventArgs(IError error)
        {
            this.error = error;
        }

        public IError Error
        {
            get
            {
                return error;
            }
        }
    }
}
