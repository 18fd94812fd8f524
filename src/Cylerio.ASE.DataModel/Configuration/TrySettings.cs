/*
 * Holds the timing for a retry loop with exponential backoff. Callers call Retry after each failed
 * attempt; it blocks the calling thread for the current delay, then doubles that delay up to
 * MaxSleepTime. Reset starts a new series. The three limit properties replace out-of-range values
 * with defaults, and the try count and current delay are instance state shared by Retry and Reset.
 */
using System.Configuration;
using System.Threading;
using Cylerio.CommonLibrary.Logging;

namespace Cylerio.ASE.DataModel.Configuration
{
    /// <summary>
    /// Settings for doing something in a loop with a sleeptime.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TrySettings
    {
        /// <summary>
        /// Defaults are a 1 s first delay, a 60 s cap and 10 tries. Code that writes these internal
        /// fields directly bypasses the range checks in the setters.
        /// </summary>
        internal int _initialSleepTime = 1000;
        internal int _maxSleepTime = 60000;
        internal int _maxNumOfTries = 10;

        /// <summary>
        /// Sets of gets initialsleeptime
        /// </summary>
        public int InitialSleepTime
        {
            get
            {
                return _initialSleepTime;
            }
            set
            {
                // Assigning the value already held changes nothing. A new value restarts the
                // current delay from it, and values under 100 ms fall back to 1000 ms.
                if (_initialSleepTime != value)
                {
                    _initialSleepTime = value;
                    if (_initialSleepTime < 100)
                    {
                        _initialSleepTime = 1000;
                    }
                    _currentSleepTime = _initialSleepTime;
                }
            }
        }

        /// <summary>
        /// Sets or gets MaxSleepTime
        /// </summary>
        public int MaxSleepTime
        {
            get
            {
                return _maxSleepTime;
            }
            set
            {
                if (_maxSleepTime != value)
                {
                    _maxSleepTime = value;
                    // A cap below 100 ms falls back to 60000 ms.
                    if (_maxSleepTime < 100)
                    {
                        _maxSleepTime = 60000;
                    }
                }
            }
        }

        /// <summary>
        /// Sets or gets MaxNumOfTries
        /// </summary>
        public int MaxNumOfTries
        {
            get
            {
                return _maxNumOfTries;
            }
            set
            {
                if (_maxNumOfTries != value)
                {
                    _maxNumOfTries = value;
                    // A count below 1 falls back to 10.
                    if (_maxNumOfTries < 1)
                    {
                        _maxNumOfTries = 10;
                    }
                }
            }
        }

        /// <summary>
        /// Retries 
        /// </summary>
        /// <returns>Returns if the retry was succesful</returns>
        public bool Retry()
        {
            _numberOfTries++;
            // With 10 tries, calls 1 to 9 sleep and return true and the tenth returns false. The
            // sleeps run 1000, 2000, 4000, 8000, 16000 and 32000 ms, then 60000 ms, because
            // doubling 32000 gives 64000, which is above the cap.
            if (_numberOfTries < _maxNumOfTries)
            {
                Thread.Sleep(_currentSleepTime);
                _currentSleepTime *= 2;
                if (_currentSleepTime > MaxSleepTime)
                {
                    _currentSleepTime = MaxSleepTime;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets 
        /// </summary>
        public void Reset()
        {
            // Required before reusing the instance for a new series, since the count and delay
            // otherwise carry on from the last one.
            _currentSleepTime = _initialSleepTime;
            _numberOfTries = 0;
        }

        private int _numberOfTries;
        private int _currentSleepTime = 1000;
    }
}
