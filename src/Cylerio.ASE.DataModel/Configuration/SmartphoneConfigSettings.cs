using System.Runtime.InteropServices;

namespace Cylerio.ASE.DataModel.Configuration
{
    [ComVisible(false)]
    public class SmartphoneConfigSettings
    {
        /// <summary>
        /// An iPhone payload carries a badge
        /// </summary>
        public bool DefaultBadgeEnabled { get; set; }

        /// <summary>
        /// An iPhone payload plays the default sound
        /// </summary>
        public bool DefaultSoundEnabled { get; set; }
    }
}
