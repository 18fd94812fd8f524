/*
 * Retry settings built on TrySettings, adding only a Clone method.
 */
namespace Cylerio.ASE.DataModel.Configuration
{
    using System.Configuration;
    using System.Runtime.InteropServices;
    using Cylerio.CommonLibrary.Logging;

    [ComVisible(false)]
    public class SocialMediaConfigSettings : TrySettings
    {
        /// <summary>
        /// Returns a new instance with InitialSleepTime, MaxSleepTime and MaxNumOfTries copied;
        /// only these three values are carried over.
        /// </summary>
        public SocialMediaConfigSettings Clone()
        {
            var newSettings = new SocialMediaConfigSettings
                                  {
                                      InitialSleepTime = this.InitialSleepTime,
                                      MaxSleepTime = this.MaxSleepTime,
                                      MaxNumOfTries = this.MaxNumOfTries
                                  };
            return newSettings;
        }
    }
}
