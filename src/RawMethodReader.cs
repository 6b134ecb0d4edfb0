/*
 * Parses the text of an instrument method into sections separated by blank lines and reads
 * settings out of them. It reads the rows of the targeted inclusion or exclusion mass list table,
 * that list's mass tolerance, the Experiment 1 time window and the scan polarity. Each lookup
 * takes the first section whose text contains a marker string and splits it into lines. The table
 * reader first maps header names to column positions in _columns, then fills one MassListRecord
 * per data row by finding each cell's header from its index, so SetColumnHeaders must run before
 * SetMassListRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Interfaces;
using Brimerel.Xcalibur.External.DataProcess.Interface;

namespace Brimerel.Xcalibur.External.DataProcess
{
    /// <summary>
    /// Markers are matched as substrings of whole sections, so the first section containing the
    /// text anywhere is the one used.
    /// </summary>
    sealed class SectionIdentifier 
    {
        public const string TargetedExclusionMassList = "TargetedExclusionMassList";
        public const string TargetedInclusionMassList = "TargetedInclusionMassList";
        public const string Experiment1 = "Experiment 1";
        
    }
    sealed class SubSectionIdentifier 
    {
        public const string MassListTable = "Mass List Table";
        public const string EndMassListTable = "End Mass List Table";
    }
    /// <summary>
    /// A header cell is mapped only if, after trimming, it equals one of these strings exactly,
    /// case included.
    /// </summary>
    sealed class HeaderIdentifier
    {
        public const string CompoundName = "CompoundName";
        public const string Formula = "Formula";
        public const string AdductPositive = "AdductPositive";
        public const string MOverZ = "m/z";
        public const string M = "M";
        public const string ZRange = "z range";
        public const string Z = "z";
        public const string Start = "t start (min)";
        public const string Stop = "t stop (min)";
        public const string Threshold = "Threshold";
    }
    /// <summary>
    /// Matched case-insensitively against single lines; for the Low and High lines the number is
    /// taken from the last space-separated word.
    /// </summary>
    sealed class MassToleranceInfo
    {

        public const string MassTolerancePpm = "Mass Tolerance = ppm";
        public const string MassToleranceMz = "Mass Tolerance = mz";

        public const string MassToleranceLow = "Mass Tolerance Low = ";
        public const string MassToleranceHigh = "Mass Tolerance High = ";
    }
    /// <summary>
    /// Matched case-sensitively within the Experiment 1 section.
    /// </summary>
    sealed class FieldIdentifier
    {
        public const string StartTimeMinute = "Start Time (min) =";
        public const string EndTimeMinute = "End Time (min) =";
    }

    class RawMethodReader : IRawMethodReader
    {
        /// <summary>
        /// Pairs each header name with its column position; SetColumnHeaders rebuilds it, so it
        /// always reflects the last header row parsed.
        /// </summary>
        private List<KeyValuePair<string, int>> _columns;
        /// <summary>
        /// Columns whose header is not in this list are never mapped, and their cells are dropped.
        /// </summary>
        private readonly List<string> _availableHeaders;
        private readonly string[] _methodSections;

        public RawMethodReader(string instrumentMethodString)
        {
            // Sections are split at an empty CRLF line, e.g. "A\r\nB\r\n\r\nC" gives "A\r\nB" and
            // "C". Null or empty text gives no sections, so every later lookup finds nothing.
            _methodSections = !string.IsNullOrEmpty(instrumentMethodString) ? instrumentMethodString.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None) : Array.Empty<string>();
            _columns = new List<KeyValuePair<string, int>>();
            _availableHeaders = new List<string>
            {
                HeaderIdentifier.CompoundName,
                HeaderIdentifier.Formula,
                HeaderIdentifier.AdductPositive,
                HeaderIdentifier.MOverZ,
                HeaderIdentifier.M,
                HeaderIdentifier.ZRange,
                HeaderIdentifier.Z,
                HeaderIdentifier.Start,
                HeaderIdentifier.Stop,
                HeaderIdentifier.Threshold
            };
        }

        /// <summary>
        /// Returns null when no section contains the identifier, or when the section ends before
        /// its header row. Otherwise it returns one record for each row between the header row and
        /// "End Mass List Table".
        /// </summary>
        public MassListRecord[] GetMassListRecords(bool isInclusion)
        {
            string identifier = isInclusion
                ? SectionIdentifier.TargetedInclusionMassList
                : SectionIdentifier.TargetedExclusionMassList;

            string[] section = GetSection(identifier);

            if (section == null)
            {
                return default;
            }

            // If no line contains the marker, index stays 0 and the second line of the section is
            // taken as the header row.
            int index = 0;
            for (int position = 0; position < section.Length; position++)
            {
                if (section[position].Contains(SubSectionIdentifier.MassListTable))
                {
                    index = position;
                    break;
                }
            }

            // The header row is the line straight after the marker; a section that ends before it
            // holds no table.
            var headerRow = index + 1;
            if (headerRow >= section.Length)
            {
                return default;
            }
            SetColumnHeaders(section[headerRow]);

            var firstDataRow = headerRow + 1;

            int recordIndex = 0;

            var massListSectionRows = 0;

            for (int i = firstDataRow; i < section.Length; i++)
            {
                if (section[i].Contains(SubSectionIdentifier.EndMassListTable))
                {
                    break;
                }
                massListSectionRows++;
            }
            var massListGrid = new MassListRecord[massListSectionRows];

            for (int i = firstDataRow; i < firstDataRow + massListSectionRows; i++)
            {
                var massListRecord = new MassListRecord();

                var row = section[i];
                // Cell j goes to the header mapped to column j, so data rows must line up with the
                // header row's '|' positions.
                var data = row.Split(new[] { "|" }, StringSplitOptions.None);

                for (int j = 0; j < data.Length; j++)
                {
                    SetMassListRecord(j, data[j].Trim(), massListRecord);
                }

                massListGrid[recordIndex++] = massListRecord;
            }

            return massListGrid;
        }

        /// <summary>
        /// Returns the lines of the first section containing the identifier, or null if none does
        /// or that section is blank; lines are split on CRLF only.
        /// </summary>
        private string[] GetSection(string sectionIdentifier) 
        {
            string section = _methodSections.FirstOrDefault(x => x.Contains(sectionIdentifier));
            return !string.IsNullOrWhiteSpace(section)
                   ? section.Split(new string[] { "\r\n" }, StringSplitOptions.None)
                   : null;
        }

        /// <summary>
        /// Starts from 25 low and 25 high in ppm. Without a section for the list, that default is
        /// returned as is.
        /// </summary>
        public MassLimits GetMassToleranceSetting(bool isInclusion)
        {
            string identifier = isInclusion
                ? SectionIdentifier.TargetedInclusionMassList
                : SectionIdentifier.TargetedExclusionMassList;

            string[] section = GetSection(identifier);

            var tolerance = new MassLimits(25,25,ToleranceUnits.ppm);
            if (section == null)
            {
                return tolerance;
            }

            double lowTolerance = 25;
            double highTolerance = 25;
            foreach (var item in section)
            {
                // The checks are exclusive and run in this order, and the last line of each kind
                // wins. For example, lines "Mass Tolerance = mz", "Mass Tolerance Low = 0.01" and
                // "Mass Tolerance High = 0.02" give amu with Low 0.01 and High 0.02.
                if (item.IndexOf(MassToleranceInfo.MassTolerancePpm, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                        tolerance.ToleranceUnits = ToleranceUnits.ppm;
                }
                else if (item.IndexOf(MassToleranceInfo.MassToleranceMz, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                        tolerance.ToleranceUnits = ToleranceUnits.amu;
                }
                else if (item.IndexOf(MassToleranceInfo.MassToleranceHigh, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                   highTolerance = GetValue(item);
                }
                else if (item.IndexOf(MassToleranceInfo.MassToleranceLow, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                        lowTolerance = GetValue(item);
                }
            }
            // Limits are applied after the loop, so a section with only a unit line keeps 25 and
            // 25 in that unit.
            tolerance.Low = lowTolerance;
            tolerance.High = highTolerance;
            return tolerance;
        }
       
        private double GetValue(string lineText)
        {
            var data = lineText.Split(new[] { " " }, StringSplitOptions.None);
            return Convert.ToDouble(data[data.Length - 1]);
        }

        /// <summary>
        /// Same split as GetValue, but the last word is returned as text, e.g. "Polarity =
        /// Negative" gives "Negative".
        /// </summary>
        private string GetStringValue(string lineText)
        {
            var data = lineText.Split(new[] { " " }, StringSplitOptions.None);
            return data[data.Length - 1];
       }
        /// <summary>
        /// For a column with no mapped header, FirstOrDefault returns a default pair whose Key is
        /// null; that matches no branch, so the cell is ignored. Each numeric field also sets its
        /// Specified flag, and each conversion throws on non-numeric text.
        /// </summary>
        private void SetMassListRecord(int columnIndex, string headerValue, MassListRecord massListRecord)
        {
            var headerString = _columns.FirstOrDefault(kvp => kvp.Value == columnIndex).Key;

            if (headerString == HeaderIdentifier.CompoundName)
            {
                massListRecord.CompoundName = headerValue;
            }
                
            else if (headerString == HeaderIdentifier.Formula)
            {
                massListRecord.Formula = headerValue;
            }

            else if (headerString == HeaderIdentifier.MOverZ)
            {
                massListRecord.MOverZ = Convert.ToDouble(headerValue);
                massListRecord.MOverZSpecified = true;
            }

            else if (headerString == HeaderIdentifier.AdductPositive)
            {
                massListRecord.AdductPositive = headerValue;
            }
            else if (headerString == HeaderIdentifier.M)
            {
                massListRecord.Mass = Convert.ToDouble(headerValue);
                massListRecord.MassSpecified = true;
            }
                

            else if (headerString == HeaderIdentifier.ZRange)
            {
                // "2-4" gives charges 2 and 4. A value without exactly one hyphen, such as "3" or
                // an empty cell, leaves both at 1, and both flags are set either way.
                var chargeRange = headerValue.Split(new[] { "-" }, StringSplitOptions.None);
                double lowestCharge = 1;
                double highestCharge = 1;
                if (chargeRange.Length == 2)
                {
                    lowestCharge = Convert.ToDouble(chargeRange[0].Trim());
                    highestCharge = Convert.ToDouble(chargeRange[1].Trim());
                }
                    
                massListRecord.FirstCharge = lowestCharge;
                massListRecord.FirstChargeSpecified = true;
                massListRecord.LastCharge = highestCharge;
                massListRecord.LastChargeSpecified = true;

            }
            else if (headerString == HeaderIdentifier.Z)
            {
                massListRecord.Z = Convert.ToDouble(headerValue);
                massListRecord.ZSpecified = true;
            }
                
            else if (headerString == HeaderIdentifier.Start)
            {
                massListRecord.StartTime = Convert.ToDouble(headerValue);
                massListRecord.StartTimeSpecified = true;
            }
                
            else if (headerString == HeaderIdentifier.Stop)
            {
                massListRecord.EndTime = Convert.ToDouble(headerValue);
                massListRecord.EndTimeSpecified = true;
            }
                

            // This test sits outside the else-if chain, but a header equals at most one name, so
            // each cell still sets at most one field.
            if (headerString == HeaderIdentifier.Threshold)
            {
                massListRecord.IntensityThreshold = Convert.ToDouble(headerValue);
                massListRecord.IntensityThresholdSpecified = true;
            }
                
        }

        /// <summary>
        /// For example, "CompoundName | m/z | Notes | z" maps CompoundName to 0, m/z to 1 and z to
        /// 3, and Notes is skipped.
        /// </summary>
        private void SetColumnHeaders(string line)
        {
            _columns = new List<KeyValuePair<string, int>>();
            var headers = line.Split(new[] { "|" }, StringSplitOptions.None);

            for (int i = 0; i < headers.Length; i++)
            {
                var headerString = headers[i].Trim();
                var availableHeader = GetHeaderIdentifier(headerString);
                // GetHeaderIdentifier returns null for unknown text, and Equals(null) is false, so
                // only recognised headers are added.
                if (headerString.Equals(availableHeader))
                {
                    _columns.Add(new KeyValuePair<string, int>(availableHeader, i));
                }
            }
        }

        private string GetHeaderIdentifier(string headerString)
        {
            foreach (var availableHeaderString in _availableHeaders)
            {
                if (availableHeaderString.Equals(headerString))
                {
                    return availableHeaderString;
                }
            }
            return null;
        }

        /// <summary>
        /// Each time starts from the run header and is replaced by the value on the first
        /// Experiment 1 line holding its marker. One time can therefore come from the method while
        /// the other stays from the header.
        /// </summary>
        public void GetStartEndTime(out double startTime, out double endTime, IRunHeader runHeaderEx)
        {
            startTime = runHeaderEx.StartTime;
            endTime = runHeaderEx.EndTime;
            var experiment1 = GetSection(SectionIdentifier.Experiment1);
            if (experiment1 != null)
            {
                var startTimeLine = experiment1.FirstOrDefault(s => s.Contains(FieldIdentifier.StartTimeMinute));
                if (startTimeLine != null)
                {
                    startTime = GetValue(startTimeLine);
                }
                var endTimeLine = experiment1.FirstOrDefault(s => s.Contains(FieldIdentifier.EndTimeMinute));
                if (endTimeLine != null)
                {
                    endTime = GetValue(endTimeLine);
                }

            }

        }

        public string GetPolarity() { 
            // Takes the first line containing "Polarity" in the first section containing "Scan
            // MasterScan"; if either is missing, the result is an empty string.
            var scanMasterScan = GetSection("Scan MasterScan"); 
            var source = scanMasterScan?.FirstOrDefault(x => x.Contains("Polarity"));
            return source != null ? GetStringValue(source) : string.Empty; 
        }

    }
}
