using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommunicationLibrary
{
    [ComVisible(false)]
    public enum AnswerResult
    {
        Ok,
        NOk
    }
}
