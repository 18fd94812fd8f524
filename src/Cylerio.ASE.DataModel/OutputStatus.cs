#region

using System.Runtime.InteropServices;

#endregion

namespace Cylerio.ASE.DataModel
{
    /// <summary>
    /// Members take the implicit values 0 to 4 in declaration order, so inserting or reordering
    /// members changes their numeric values.
    /// </summary>
    [ComVisible(false)]
    public enum OutputStatus
    {
        /// <summary>
        ///     Output is in "waiting"
        /// </summary>
        ToDo,

        /// <summary>
        ///     Output is "in work" (or rather to_do in queue)
        /// </summary>
        InQueue,

        /// <summary>
        ///     Output was sent to submit server
        /// </summary>
        Send,

        /// <summary>
        ///     Output is on error, but can be still processed
        /// </summary>
        Error,

        /// <summary>
        ///     Output is on error, but can not be processed
        /// </summary>
        FatalError
    };
}
