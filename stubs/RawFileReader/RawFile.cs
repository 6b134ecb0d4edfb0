// Stand-in for the instrument vendor's raw file reader library, which can't be had here.
// It reads a JSON text file in place of a binary raw file:
// {"StartTime": 0.0, "EndTime": 30.0,
//  "InstrumentMethods": [{"Name": "...", "Text": "..."}],
//  "Scans": [{"RetentionTime": 1.0, "Filter": "FTMS + p ESI Full ms [100.0000-1500.0000]", "Centroids": [[500.25, 120000.0]]}]}
// Scan numbers are 1-based positions in Scans. A filter matches a scan when each of its words is a
// word of the scan's filter; reaction 0's precursor mass is the number before "@" in the scan filter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Interfaces;
using Newtonsoft.Json;

namespace BrimerelFisher.CommonCore.Data
{
    public enum ToleranceUnits
    {
        mmu,
        ppm,
        amu
    }
}

namespace BrimerelFisher.CommonCore.Data.Interfaces
{
    public interface IRunHeader
    {
        double StartTime { get; }
        double EndTime { get; }
    }

    public interface IReaction
    {
        double PrecursorMass { get; }
    }

    public interface IScanFilter
    {
        IReaction GetReaction(int index);
    }

    public interface IRawDataPlus : IDisposable
    {
        bool IsOpen { get; }
        bool IsError { get; }
        IRunHeader RunHeaderEx { get; }
        void SelectInstrument(Business.Device device, int instrumentIndex);
        IScanFilter GetFilterFromString(string filter);
        IEnumerable<int> GetFilteredScanEnumerator(IScanFilter filter);
        IScanFilter GetFilterForScanNumber(int scanNumber);
        double RetentionTimeFromScanNumber(int scanNumber);
        string[] GetAllInstrumentFriendlyNamesFromInstrumentMethod();
        string GetInstrumentMethod(int index);
    }
}

namespace BrimerelFisher.CommonCore.Data.Business
{
    public enum Device
    {
        MS
    }

    public static class RawFileReaderFactory
    {
        public static IRawDataPlus ReadFile(string fileName)
        {
            return new RawFile(fileName);
        }
    }

    public class InstrumentMethod
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class Scan
    {
        public double RetentionTime { get; set; }
        public string Filter { get; set; }
        public List<double[]> Centroids { get; set; } = new List<double[]>();
    }

    public class RawFile : IRawDataPlus, IRunHeader
    {
        public double StartTime { get; set; }
        public double EndTime { get; set; }
        public List<InstrumentMethod> InstrumentMethods { get; set; } = new List<InstrumentMethod>();
        public List<Scan> Scans { get; set; } = new List<Scan>();

        [JsonIgnore] public bool IsOpen { get; }
        [JsonIgnore] public bool IsError { get; }
        [JsonIgnore] public IRunHeader RunHeaderEx => this;

        public RawFile()
        {
        }

        public RawFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return;
            }
            IsOpen = true;
            try
            {
                JsonConvert.PopulateObject(File.ReadAllText(fileName), this);
            }
            catch (JsonException)
            {
                IsError = true;
            }
        }

        /// <summary>
        /// Empty body that ignores both arguments; the library's reader uses this call to choose
        /// the device whose data later calls return.
        /// </summary>
        public void SelectInstrument(Device device, int instrumentIndex)
        {
        }

        public IScanFilter GetFilterFromString(string filter) => new ScanFilter(filter);

        public IEnumerable<int> GetFilteredScanEnumerator(IScanFilter filter)
        {
            var words = ((ScanFilter)filter).Words;
            for (var i = 0; i < Scans.Count; i++)
            {
                if (words.All(new ScanFilter(Scans[i].Filter).Words.Contains))
                {
                    yield return i + 1;
                }
            }
        }

        public IScanFilter GetFilterForScanNumber(int scanNumber) => new ScanFilter(Scans[scanNumber - 1].Filter);

        public double RetentionTimeFromScanNumber(int scanNumber) => Scans[scanNumber - 1].RetentionTime;

        public string[] GetAllInstrumentFriendlyNamesFromInstrumentMethod() => InstrumentMethods.Select(m => m.Name).ToArray();

        public string GetInstrumentMethod(int index) => InstrumentMethods[index].Text;

        /// <summary>
        /// Empty body, as the constructor keeps no file open; the library's reader closes its file
        /// here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ScanFilter : IScanFilter, IReaction
    {
        private readonly string _filter;

        public ScanFilter(string filter)
        {
            _filter = filter ?? string.Empty;
        }

        public string[] Words => _filter.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        public double PrecursorMass
        {
            get
            {
                var word = Words.FirstOrDefault(w => w.Contains("@"));
                return word == null ? 0 : double.Parse(word.Substring(0, word.IndexOf('@')), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Ignores the index and returns the filter itself, whose PrecursorMass comes from the
        /// first word holding "@"; the library returns the reaction at that index.
        /// </summary>
        public IReaction GetReaction(int index) => this;

        public override string ToString() => _filter;
    }
}
