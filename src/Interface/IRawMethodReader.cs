using BrimerelFisher.CommonCore.Data.Interfaces;

namespace Brimerel.Xcalibur.External.DataProcess.Interface
{
    /// <summary>
    /// Parses the mass lists, tolerances, times and polarity of an instrument method text.
    /// </summary>
    internal interface IRawMethodReader
    {
        MassListRecord[] GetMassListRecords(bool isInclusion);

        MassLimits GetMassToleranceSetting(bool isInclusion);

        void GetStartEndTime(out double startTime, out double endTime, IRunHeader runHeaderEx);

        string GetPolarity();
    }
}
