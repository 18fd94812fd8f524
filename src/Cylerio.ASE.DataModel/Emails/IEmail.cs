/*
 * Extends the output base object with an email address that can be read and changed.
 */
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Interfaces;

namespace Cylerio.ASE.DataModel.Emails
{
    [ComVisible(false)]
    public interface IEmail : IOutputBaseObject
    {
        string EmailAddress { get; set; }
    }
}
