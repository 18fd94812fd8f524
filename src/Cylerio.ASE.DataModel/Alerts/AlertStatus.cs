/*
 * Three states of an alert: Running, Completed and Failed.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Alerts
{
    [ComVisible(false)]
    public enum AlertStatus
    {
        Running,
        Completed,
        Failed
    }
}
