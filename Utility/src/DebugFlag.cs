/*
 * Reports whether the Debug key in the AppSettings section of the INI file reads true. The answer
 * is cached for 60 seconds so frequent checks do not hit the file. One lock guards the cached
 * value and its timestamp, and Invalidate resets the timestamp so the next read goes back to the
 * file.
 */
using System;

namespace Utility
{
    public static class DebugFlag
    {
        private static DateTime _cachedAt = DateTime.MinValue;
        private const int CacheSeconds = 60;
        private static bool _cached = false;
        private static readonly object _lock = new object();

        public static bool Enabled
        {
            get
            {
                lock (_lock)
                {
                    // The initial MinValue timestamp makes the first read always miss the cache.
                    if ((DateTime.UtcNow - _cachedAt).TotalSeconds < CacheSeconds)
                        return _cached;

                    try
                    {
                        var ini = new INIHelper();
                        string v = ini.IniReadValue("AppSettings", "Debug");
                        // Only "true", in any letter case and with surrounding spaces allowed,
                        // enables debug. Any other text, or a missing key, reads as false.
                        _cached = !string.IsNullOrWhiteSpace(v) && string.Equals(v.Trim(), "true", StringComparison.OrdinalIgnoreCase);
                    }
                    catch 
                    { 
                        // A read failure is cached too, so debug stays off for the next 60
                        // seconds.
                        _cached = false; 
                    }

                    _cachedAt = DateTime.UtcNow;
                    return _cached;
                }
            }
        }

        // Optional helper if you change the INI value at runtime
        public static void Invalidate()
        {
            lock (_lock) 
            { 
                _cachedAt = DateTime.MinValue; 
            }
        }
    }
}
