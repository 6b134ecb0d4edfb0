/*
 * Reads an MS raw file and collects the distinct pairs of precursor mass and retention time for
 * the scans that match the filter text given to the constructor. GetPrecursors opens the file and
 * checks that it is open without error. It then selects the first MS device, walks the filtered
 * scans and logs how many pairs it found before returning them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace Brimerel.Xcalibur.External.DataProcess
{

    class PrecursorMassReader
    {
        private readonly string _msType;

        public PrecursorMassReader(string msType)
        {
            _msType = msType;
        }

        private static IEnumerable<int> GetScanEnumerator(IRawDataPlus raw, string scanFilter)
        {
            var scanFilterString = raw.GetFilterFromString(scanFilter);
            return raw.GetFilteredScanEnumerator(scanFilterString);
        }

        public List<Tuple<double, double>> GetPrecursors(string rawFilePath, ILogger logger)
        {
            List<Tuple<double, double>> precursors = new List<Tuple<double, double>>();
            using (var rawFile = RawFileReaderFactory.ReadFile(rawFilePath))
                {
                    if (!IsValidRawFile(rawFile))
                    {
                        // A file that did not open, or opened with an error, gives null rather
                        // than an empty list, so callers must check for null.
                        return null;
                    }

                    rawFile.SelectInstrument(Device.MS, 1);

                    foreach (var scan in GetScanEnumerator(rawFile, _msType))
                    {
                        // Only reaction 0 of each scan's filter is read, so a scan with several
                        // reactions contributes only that first precursor mass.
                        var precursorMass = rawFile.GetFilterForScanNumber(scan).GetReaction(0).PrecursorMass;
                        var retentionTime = rawFile.RetentionTimeFromScanNumber(scan);
                        // Tuples compare both items by value, so a pair already in the list is
                        // skipped, while pairs that differ in either mass or time are both kept.
                        if (!precursors.Contains(new Tuple<double, double>(precursorMass, retentionTime)))
                        {
                            precursors.Add(new Tuple<double, double>(precursorMass, retentionTime));
                        }
                    }
                    logger?.LogInformation($"Count of precursors found in raw file {rawFilePath} - {precursors.Count}");
                    return precursors;
                    }
                }


        private static bool IsValidRawFile(IRawDataPlus rawFile) => rawFile != null && rawFile.IsOpen && !rawFile.IsError;

    }
}
