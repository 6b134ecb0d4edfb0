/*
 * Lazily created singleton that reads the engine settings from appSettings. The path getters
 * return the raw value, which is null when the key is absent. The numeric getters fall back to a
 * default when the key is missing or not an integer.
 */
using System;
using System.Configuration;

namespace Brimerel.Xcalibur.External.DataProcess.Lpe
{
    internal sealed class LpeConfig
    {
        private const string TagExecutableFullPath = "LPEExecutableFullPath"; 
        private const string TagBasePath = "LPEBasePath";
        private static readonly Lazy<LpeConfig> Lazy =
            new Lazy<LpeConfig>(() => new LpeConfig());

        public static LpeConfig Instance => Lazy.Value;

        public string GetLpeExecutableFullPath()
        {
            return ConfigurationManager.AppSettings[TagExecutableFullPath];
        }

        public string GetLpeBasePath()
        {
            return ConfigurationManager.AppSettings[TagBasePath];
        }

        private const string TagMaxNumOfMinutesWithEqualProgress = "LPEMaxNumOfMinutesWithEqualProgress";
        private const int DefaultMaxNumOfMinutesWithEqualProgress = 180;

        public int GetMaxNumOfMinutesWithEqualProgress()
        {
            // If the setting is absent or reads "abc", TryParse fails and 180 is returned.
            if (int.TryParse(ConfigurationManager.AppSettings[TagMaxNumOfMinutesWithEqualProgress], out var result))
            {
                return result;
            }

            return DefaultMaxNumOfMinutesWithEqualProgress;
        }

        private const string TagStartUpWait = "LPEStartUpWait";
        private const int DefaultStartUpWait = 30000;

        public int GetStartUpWait()
        {
            // The same fallback applies here: any value that fails to parse gives 30000.
            if (int.TryParse(ConfigurationManager.AppSettings[TagStartUpWait], out var result))
            {
                return result;
            }

            return DefaultStartUpWait;
        }
    }
}
