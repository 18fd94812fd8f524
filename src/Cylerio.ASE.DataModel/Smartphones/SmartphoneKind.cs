/*
 * Device platforms, numbered implicitly from zero, so Iphone is the default value.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Smartphones
{
    [ComVisible(false)]
    public enum SmartphoneKind
    {
        Iphone,
        Android,
        WindowsApp,
        WindowsPhone
    }
}
