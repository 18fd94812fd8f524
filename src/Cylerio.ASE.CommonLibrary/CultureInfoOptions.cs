/*
 * Choices of culture: the four framework culture properties, then English and Dutch, neutral and
 * by country.
 */
using System.Runtime.InteropServices;

namespace Cylerio.ASE.CommonLibrary
{
    [ComVisible(false)]
    public enum CultureInfoOptions
    {
        InvariantCulture,
        CurrentCulture,
        CurrentUICulture,
        InstalledUICulture,
        en,
        en_GB,
        en_US,
        nl,
        nl_NL,
        nl_BE
    }
}
