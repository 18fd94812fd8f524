/*
 * Contract for an error with an id, kind and message that can be compared by kind and merged with
 * another error.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Errors
{
    [ComVisible(false)]
    public interface IError
    {
        string Id { get; set; }
        string Kind { get; }
        string Message { get; }

        bool IsSameKind(IError error);
        void MergeError(IError error);
    }
}
