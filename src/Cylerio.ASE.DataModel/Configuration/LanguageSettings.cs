namespace Cylerio.ASE.DataModel.Configuration
{
    /// <summary>
    /// Holds the default country and language codes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LanguageSettings
    {
        /// <summary>
        /// Sets or gets defaut country code
        /// </summary>
        public string DefaultCountryCode { get; set; }
        /// <summary>
        /// Sets or gets default language code
        /// </summary>
        public string DefaultLanguageCode { get; set; }

        /// <summary>
        /// Clone object
        /// </summary>
        /// <returns></returns>
        public LanguageSettings Clone()
        {
            // Only the string references are copied, and strings are immutable, so the clone
            // shares no mutable state.
            return new LanguageSettings
                       {DefaultCountryCode = DefaultCountryCode, DefaultLanguageCode = DefaultLanguageCode};
        }
    }
}
