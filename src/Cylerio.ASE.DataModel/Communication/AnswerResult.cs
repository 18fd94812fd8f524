/*
 * Three outcomes an answer can report: Ok, NOk and Failed.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Communication
{
    [ComVisible(false)]
    public enum AnswerResult
    {
        Ok,
        NOk,
        Failed
    }
}
