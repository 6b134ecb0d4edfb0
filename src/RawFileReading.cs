/*
 * Reads summary settings for a raw file: the filter text of its first full MS scan, the
 * acquisition start and end times, and the polarity. GetRawInfo starts from RawInfo's defaults and
 * overwrites them only when the file exists and opens without error. When the instrument method
 * names the supported model, times and polarity come from that method's text through
 * RawMethodReader. Otherwise they come from the run header and polarity is set to Positive.
 */
using System;
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using Brimerel.Xcalibur.External.DataProcess.Interface;
using System.Collections.Generic;

namespace Brimerel.Xcalibur.External.DataProcess
{
    class RawFileReading : IRawFileReading
    {
        private readonly string _rawFileFullPath;
        public RawFileReading(string rawFileFullPath)
        {
            _rawFileFullPath = rawFileFullPath;
        }

        public RawInfo GetRawInfo(string supportedModel)
        {
            RawInfo rawInfo = new RawInfo();
            // A missing file gives the defaults instead of failing.
            if (!File.Exists(_rawFileFullPath))
            {
                return rawInfo;
            }
            using (var rawFile = RawFileReaderFactory.ReadFile(_rawFileFullPath))
            {
                if (IsValidRawFile(rawFile))
                {
                    rawFile.SelectInstrument(Device.MS, 1);

                    rawInfo.FilterString = GetFirstRawFileFilter(rawFile);

                    // IndexOf gives -1 unless some friendly name equals the supported model
                    // exactly, and -1 selects the run-header branch.
                    int instrumentMethodIndex = Array.IndexOf(rawFile.GetAllInstrumentFriendlyNamesFromInstrumentMethod(),supportedModel);

                    if (instrumentMethodIndex >= 0)
                    {
                        var rawMethodReader = new RawMethodReader(rawFile.GetInstrumentMethod(instrumentMethodIndex));


                        rawMethodReader.GetStartEndTime(out double startTime, out double endTime, rawFile.RunHeaderEx);
                        rawInfo.StartTime = startTime;
                        rawInfo.EndTime = endTime;

                        // If the text is not an enum name, TryParse leaves polarity at
                        // default(Polarity), which is Positive, so an empty polarity string also
                        // gives Positive.
                        Enum.TryParse(rawMethodReader.GetPolarity(), out RawInfo.Polarity polarity);
                        rawInfo.PolarityProperty = polarity;

                    }
                    else
                    {
                        var runHeader = rawFile.RunHeaderEx;
                        rawInfo.StartTime = runHeader.StartTime;
                        rawInfo.EndTime = runHeader.EndTime;
                        rawInfo.PolarityProperty = RawInfo.Polarity.Positive;
                    }
                    return rawInfo;
                }
            }
            return rawInfo;
        }



        private string GetFirstRawFileFilter(IRawDataPlus rawDataPlus)
        {
            var scan = GetScanEnumerator(rawDataPlus, "Full ms").FirstOrDefault();
            // FirstOrDefault gives 0 when no scan matches the filter, and 0 is treated as no full
            // MS scan, which gives an empty filter string.
            if (scan > 0)
            {
                return rawDataPlus.GetFilterForScanNumber(scan).ToString();
            }
            return string.Empty;
        }
           
        private IEnumerable<int> GetScanEnumerator(IRawDataPlus raw, string scanFilter)
        {
            var scanFilterString = raw.GetFilterFromString(scanFilter);
            return raw.GetFilteredScanEnumerator(scanFilterString);
        }


        private bool IsValidRawFile(IRawDataPlus rawFile) => rawFile != null && rawFile.IsOpen && !rawFile.IsError;
    }

    class RawInfo
    {
        /// <summary>
        /// These defaults are what a missing or invalid file returns: filter "Full ms", times
        /// 0.00001 to 5000, and polarity Positive, the enum's first member.
        /// </summary>
        public RawInfo()
        {
            FilterString = "Full ms";
            StartTime = 0.00001;
            EndTime = 5000;
        }
        public string FilterString { get; set; }
        public double StartTime { get; set; }
        public double EndTime { get; set; }
        public enum Polarity { Positive, Negative, Both};
        public Polarity PolarityProperty { get; set; }
    }
}
