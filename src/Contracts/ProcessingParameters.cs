using System.Collections.Generic;

namespace Brimerel.Xcalibur.Service.Contracts.DataProcess
{
    /// <summary>
    /// Processing settings passed as JSON in the last argument of a peak detection run.
    /// </summary>
    public class ProcessingParameters
    {
        public int InclusionListIntensityThreshold { get; set; }

        public int ExclusionListIntensityThreshold { get; set; }

        public bool SelectPycoTemplate { get; set; }

        public List<string> RawFileNames { get; set; }

        public int MzTolerance { get; set; }

        public bool AutomaticallyAddIsotopes { get; set; }
    }
}
