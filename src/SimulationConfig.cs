/*
 * Reads two optional integer app settings for simulated exception delays, one for the single
 * process and one for the reduce process. A lazily created shared instance exposes them, and each
 * getter parses its key on every call.
 */
using System;
using System.Configuration;

namespace Brimerel.Xcalibur.External.DataProcess
{
    internal sealed class SimulationConfig
    {
        public SimulationConfig() { }
        private const string TagSingleProcessSimulateExceptionAfterPeriodInMs = "SimulateSingleProcessExceptionAfterPeriodInMs";
        private const string TagReduceProcessSimulateExceptionAfterPeriodInMs = "SimulateReduceProcessExceptionAfterPeriodInMs";
        /// <summary>
        /// Lazy's default mode creates the shared instance once even when several threads ask at
        /// the same time.
        /// </summary>
        private static readonly Lazy<SimulationConfig> Lazy = new Lazy<SimulationConfig>(() => new SimulationConfig());

        public static SimulationConfig Instance => Lazy.Value;

        /// <summary>
        /// Returns 0 when the key is absent or not an integer; negative values pass through as
        /// parsed.
        /// </summary>
        public int GetSingleProcessExceptionTimeoutPeriodInMs()
        {
            if (int.TryParse(ConfigurationManager.AppSettings[TagSingleProcessSimulateExceptionAfterPeriodInMs],
                out var timeout))
            {
                return timeout;
            }

            return 0;
        }

        public int GetReduceProcessExceptionTimeoutPeriodInMs()
        {
            if (int.TryParse(ConfigurationManager.AppSettings[TagReduceProcessSimulateExceptionAfterPeriodInMs],
                out var timeout))
            {
                return timeout;
            }

            return 0;
        }
    }
}
