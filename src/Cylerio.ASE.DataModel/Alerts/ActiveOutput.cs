/*
 * Plain record linking an alert id to an output Kind, a KindId within that kind and an optional
 * AseId.
 */
namespace Cylerio.ASE.DataModel.Alerts
{
    using System.Runtime.InteropServices;
    using Cylerio.ASE.CommonLibrary;

    [ComVisible(false)]
    public class ActiveOutput
    {
        public int AlertId { get; set; }
        public OutputType Kind { get; set; }
        public int KindId { get; set; }
        public int? AseId { get; set; }
    }
}
