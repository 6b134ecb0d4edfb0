/*
 * Rewrites an instrument method's targeted inclusion and exclusion mass lists from the MS2
 * precursors found in a raw file, then serializes the result to XML through the list accessor.
 * Both modes first read the raw file's instrument method for the configured model and turn its
 * mass lists into a ReductionModifications object. The "ByInclusion" mode matches precursors
 * against inclusion records by retention time and m/z tolerance. Matched targets move to the
 * exclusion side, unmatched targets stay included, and leftover precursors can be excluded around
 * their retention time. The "ByFragment" mode keeps the inclusion list as it is and excludes
 * precursors. The write step fills the inclusion list, builds and assigns the exclusion records,
 * and serializes, in that order.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace Brimerel.Xcalibur.External.DataProcess
{
    internal class ReductionProcess
    {
        /// <summary>
        /// Added once and twice to a record's m/z to build the two isotope records, e.g. 500.0
        /// gives 501.00336 and 502.00672.
        /// </summary>
        private const double C13MzDiff = 1.00336;
        /// <summary>
        /// Set as the intensity threshold of every precursor exclusion record and of every
        /// triggered record copied into the final exclusion list, so it also serves as the marker
        /// AddOrMerge looks for.
        /// </summary>
        private const double ExclusionIntensityThreshold = 1e+20;
        private const string ReductionProcessBegin = "Reduction process begin";
        private const string ReductionProcessEnd = "Reduction process end";
        private const string FragmentProcessBegin = "Fragment process begin";
        private const string FragmentProcessEnd = "Fragment process end";
        private readonly ILogger _logger;
        private readonly string _outputXmlFullPath;
        private readonly string _rawFileWithPath;
        /// <summary>
        /// Copied into the Append flag of the rewritten inclusion list and of the exclusion mass
        /// lists.
        /// </summary>
        private readonly bool _append;
        /// <summary>
        /// Passed to ReductionModifications and used as TargetLabel when a new exclusion experiment
        /// has to be created.
        /// </summary>
        private readonly string _filterLabel;
        /// <summary>
        /// Compared case-sensitively in Perform; only "ByInclusion" and "ByFragment" start any
        /// work.
        /// </summary>
        private readonly string _exhaustType;
        /// <summary>
        /// Divided by 60 before use; the result is the full width of the exclusion window centred
        /// on a precursor's retention time.
        /// </summary>
        private readonly double _exclusionWindow;
        private readonly Interface.IListAccessor _listAccessor;
        private readonly bool _automaticallyAddIsotopes;
        private readonly string _instrumentFamily;
        /// <summary>
        /// Matched exactly against the instrument friendly names in the raw file to pick which
        /// instrument method is read.
        /// </summary>
        private readonly string _supportedModel;

        /// <summary>
        /// Only stores the settings; the raw file is opened and the XML written only when Perform
        /// runs.
        /// </summary>
        public ReductionProcess(ILogger logger, string rawFileWithPath, string outputXmlFullPath, bool append,
            string filterLabel, string exhaustType, double exclusionWindow, Interface.IListAccessor listAccessor, bool automaticallyAddIsotopes,
            string instrumentFamily, string supportedModel)
        {
            _rawFileWithPath = rawFileWithPath;
            _outputXmlFullPath = outputXmlFullPath;
            _append = append;
            _filterLabel = filterLabel;
            _logger = logger;
            _exhaustType = exhaustType;
            _exclusionWindow = exclusionWindow;
            _listAccessor = listAccessor;
            _automaticallyAddIsotopes = automaticallyAddIsotopes;
            _instrumentFamily = instrumentFamily;
            _supportedModel = supportedModel;
        }

        /// <summary>
        /// Returns false without touching the raw file for any other exhaust type; a null exhaust
        /// type throws on the Equals call.
        /// </summary>
        public bool Perform()
        {
            if (_exhaustType.Equals("ByInclusion"))
            {
                return PerformByInclusion(_exclusionWindow, _automaticallyAddIsotopes, _instrumentFamily, _supportedModel);
            }
            if (_exhaustType.Equals("ByFragment"))
            {
                return PerformByFragment(_exclusionWindow, _automaticallyAddIsotopes, _instrumentFamily, _supportedModel);
            }
            return false;
        }

        private bool PerformByInclusion(double exclusionWindow, bool automaticallyAddIsotopes, string family, string supportedModel)
        {
            _logger.LogInformation(ReductionProcessBegin);
            // E.g. 30 seconds becomes 0.5 minutes, which AddPrecursorsToExclusionList later splits
            // as 0.25 on each side of a precursor.
            var exclusionWindowMinute = exclusionWindow / 60.0;

            _logger.LogInformation("Getting the mass lists from raw file");

            // The instrument method string is kept because the matching step reads the mass
            // tolerance settings from it.
            var reductionModifications = ReadRawMethodMassLists(family, supportedModel, out var instrumentMethodString);

            _logger.LogInformation("Finished getting the mass lists from raw file");

            // if the Reduction mass list does not have any inclusion at all then return false and not progress.
            if (!reductionModifications.HasInclusionMassList)
            {
                _logger.LogInformation("Reduction mass list does not have any inclusion at all. Returning");
                return false;
            }

            _logger.LogInformation("Processing method modifications");
            // The return value holds the inclusion records that stay included; the out collection
            // gathers matched targets plus, when the window is positive, the leftover precursors
            // destined for exclusion.
            var inclusionMassListRecords = ProcessPrecursorsAndMethodModifications(reductionModifications.InclusionMassList, instrumentMethodString,
                exclusionWindowMinute, automaticallyAddIsotopes, out var exclusionMassListRecords);

            _logger.LogInformation("Writing Method modifications");

            // The inclusion list is replaced by the unmatched records only, while the exclusion
            // list becomes its existing records followed by the collected ones.
            WriteMethodModifications(inclusionMassListRecords, exclusionMassListRecords, reductionModifications.InclusionMassList,
                reductionModifications.ExclusionMassList, reductionModifications.MethodModifications);

            _logger.LogInformation("Finished writing method modifications");
            _logger.LogInformation(ReductionProcessEnd);
            return true;
        }

        /// <summary>
        /// This method processes precursors and method modifications based on the provided input mass list and parameters.
        /// It initializes empty collections for fragmented and excluded mass list records, and uses a PrecursorMassReader to get the precursors. If the precursors are null or empty, it returns a copy of the input inclusion mass list. It then reads the mass tolerance setting from a RawMethodReader and iterates over the input inclusion mass list, removing precursors that match the records and adding copies of the matched records to the fragmented mass list records. If automaticallyAddIsotopes is true, it also adds isotope records. The method logs information about the number of precursors that matched records in the inclusion list, precursors that did not find matching records, and the count of inclusion records that did not find a match in precursor list. If exclusionWindowMinute is greater than 0, it adds precursors that did not find a match in the inclusion list to the fragmented mass list records. The method returns the list of inclusion records that did not find a match.
        /// </summary>
        private Collection<MassListRecord> ProcessPrecursorsAndMethodModifications(
            MassList inputInclusionMassList,
            string instrumentMethodString,
            double exclusionWindowMinute,
            bool automaticallyAddIsotopes,
            out Collection<MassListRecord> fragmentedMassListRecords)
        {
            fragmentedMassListRecords = new Collection<MassListRecord>();
            var unmatchedMassListRecords = new Collection<MassListRecord>();

            // Each precursor is a tuple of m/z (Item1) and retention time (Item2), read through
            // GetPrecursorMz and GetPrecursorRt.
            var precursorMassReader = new PrecursorMassReader("ms2");

            var precursors = precursorMassReader.GetPrecursors(_rawFileWithPath, _logger);

            if (precursors == null || precursors.Count == 0)
            {
                // With no precursors every inclusion record stays included and the out collection
                // remains empty, so no exclusion records and no window-based exclusions are
                // produced.
                return CloneInclusionMassList(inputInclusionMassList);
            }

            var reader = new RawMethodReader(instrumentMethodString);
            // The low and high tolerances from this setting form an m/z window around each
            // inclusion record, below and above its m/z respectively.
            var massOptions = reader.GetMassToleranceSetting(true);

            var totalCount = 0;

            // Iterate over input inclusion mass list, once enumerate iterate, we should be able to delete from the precursors
            var isotopeString = "without";
            foreach (var record in inputInclusionMassList.MassListRecord)
            {
                // Bounds are inclusive. Because matches are removed, a precursor counts for at
                // most the first inclusion record it fits in list order. E.g. with a low tolerance
                // of 0.005, a precursor at 500.003 inside the record's time range matches a 500.0
                // target. If massOptions is null the lifted comparison is false, so nothing
                // matches.
                var count = precursors.RemoveAll(p =>
                    GetPrecursorRt(p) >= record.StartTime && GetPrecursorRt(p) <= record.EndTime &&
                    GetPrecursorMz(p) >= record.MOverZ - massOptions?.GetLowToleranceAtMass(record.MOverZ) &&
                    GetPrecursorMz(p) <= record.MOverZ + massOptions.GetHighToleranceAtMass(record.MOverZ));
                // One exclusion target is added per matched inclusion record no matter how many
                // precursors it matched; totalCount sums the precursors.
                if (count > 0)
                {
                    // The copy keeps the inclusion record's own intensity threshold and drops its
                    // ETD reaction time; CreateExclusionRecords later replaces the threshold with
                    // ExclusionIntensityThreshold.
                    var newRecord = new MassListRecord
                    {
                        StartTime = record.StartTime, StartTimeSpecified = true, EndTime = record.EndTime,
                        EndTimeSpecified = true, MOverZ = record.MOverZ, MOverZSpecified = true,
                        IntensityThreshold = record.IntensityThreshold, IntensityThresholdSpecified = true,
                        CompoundName = string.Empty
                    };
                    fragmentedMassListRecords.Add(newRecord);
                    if (automaticallyAddIsotopes)
                    {
                        // isotopeString changes only after at least one match, so the log text
                        // reads "without" when nothing matched even if isotopes are enabled.
                        isotopeString = "with";
                        var isotopeRecord = CreateIsotopeRecord(newRecord, newRecord.MOverZ + C13MzDiff);
                        fragmentedMassListRecords.Add(isotopeRecord);
                        var secondIsotopeRecord = CreateIsotopeRecord(newRecord, newRecord.MOverZ + C13MzDiff * 2);
                        fragmentedMassListRecords.Add(secondIsotopeRecord);
                    }

                    totalCount += count;
                }
                else
                {
                    // Unmatched records keep their original Specified flags and ETD reaction time
                    // so the rewritten inclusion list carries them unchanged.
                    var unmatchedRecord = new MassListRecord
                    {
                        StartTime = record.StartTime, StartTimeSpecified = record.StartTimeSpecified,
                        EndTime = record.EndTime,
                        EndTimeSpecified = record.EndTimeSpecified, MOverZ = record.MOverZ,
                        MOverZSpecified = record.MOverZSpecified, ETDReactionTime = record.ETDReactionTime,
                        ETDReactionTimeSpecified = record.ETDReactionTimeSpecified,
                        IntensityThreshold = record.IntensityThreshold,
                        IntensityThresholdSpecified = record.IntensityThresholdSpecified, CompoundName = string.Empty
                    };
                    unmatchedMassListRecords.Add(unmatchedRecord);
                }
            }

            _logger.LogInformation($"Total of {totalCount} precursors matched records in inclusion list");
            // After RemoveAll the list holds only precursors that matched no inclusion record.
            _logger.LogInformation($"Total of {precursors.Count} precursors did not find matching records in inclusion list");
            _logger.LogInformation($"Moved {fragmentedMassListRecords.Count} inclusion list records that found a match in precursor list {isotopeString} isotopes to exclusion list");
            _logger.LogInformation($"Count of inclusion records that did not find a match in precursor list - {unmatchedMassListRecords.Count}");

            // With a zero or negative window the leftover precursors are dropped rather than
            // excluded.
            if (exclusionWindowMinute > 0)
            {
                _logger.LogInformation($"Adding {precursors.Count} precursors that did not find a match in inclusion list {isotopeString} isotopes to exclusion list");
                AddPrecursorsToExclusionList(exclusionWindowMinute,automaticallyAddIsotopes,fragmentedMassListRecords, precursors);
            }

            return unmatchedMassListRecords;
        }

        /// <summary>
        /// This method adds precursors to an exclusion list. It calculates the start and end times for the exclusion window based on the provided exclusion window in minutes. It then creates a mass list record for each precursor, and if automaticallyAddIsotopes is true, it also creates isotope records. These are added to the list of fragmented mass list records. The method uses the AddOrMerge method to add records to the list, merging with existing records if they have the same mass and the exclusion intensity threshold.
        /// </summary>
        private void AddPrecursorsToExclusionList(double exclusionWindowMinute, bool automaticallyAddIsotopes,
            Collection<MassListRecord> fragmentedMassListRecords, List<Tuple<double, double>> precursors)
        {
            foreach (var p in precursors)
            {
                var rt = GetPrecursorRt(p);
                // E.g. a precursor at 12.0 minutes with a 0.5 minute window gives 11.75 to 12.25.
                // The start is not clamped, so a precursor at 0.1 gives -0.15.
                var halfExclusionWindow = exclusionWindowMinute / 2;
                var record = new MassListRecord
                {
                    StartTime = rt - halfExclusionWindow,
                    StartTimeSpecified = true,
                    EndTime = rt + halfExclusionWindow,
                    EndTimeSpecified = true,
                    MOverZ = GetPrecursorMz(p),
                    MOverZSpecified = true,
                    IntensityThreshold = ExclusionIntensityThreshold,
                    IntensityThresholdSpecified = true,
                    CompoundName = string.Empty
                };
                // Going through AddOrMerge makes repeated precursors with an identical m/z widen
                // one record instead of adding duplicates.
                AddOrMerge(fragmentedMassListRecords, record);
                if (automaticallyAddIsotopes)
                {
                    var isotopeRecord = CreateIsotopeRecord(record, record.MOverZ + C13MzDiff);
                    // Isotope records merge by exact m/z as well, so an isotope m/z equal to
                    // another precursor's m/z folds into that record.
                    AddOrMerge(fragmentedMassListRecords, isotopeRecord);
                    var secondIsotopeRecord = CreateIsotopeRecord(record, record.MOverZ + C13MzDiff * 2);
                    AddOrMerge(fragmentedMassListRecords, secondIsotopeRecord);
                }
            }
        }

        private void AddOrMerge(Collection<MassListRecord> fragmentedMassListRecords, MassListRecord massListRecord)
        {
            // Merging needs an exactly equal m/z, so precursors differing in the last digit stay
            // separate records. Only records with the ExclusionIntensityThreshold qualify, which
            // leaves matched inclusion targets with their own threshold untouched.
            var foundRecord = fragmentedMassListRecords.FirstOrDefault(x =>
                x.MOverZ.Equals(massListRecord.MOverZ) && x.IntensityThreshold.Equals(ExclusionIntensityThreshold));
            if (foundRecord != null)
            {
                // The merge takes the span from the earliest start to the latest end, even when
                // the windows do not overlap. E.g. [9.75, 10.25] and [19.75, 20.25] become [9.75,
                // 20.25].
                var mergedStartTime = Math.Min(massListRecord.StartTime, foundRecord.StartTime);
                var mergedEndTime = Math.Max(massListRecord.EndTime, foundRecord.EndTime);
                // The existing record is changed in place and the incoming record is discarded;
                // only the first qualifying record is widened.
                foundRecord.StartTime = mergedStartTime;
                foundRecord.EndTime = mergedEndTime;
                Trace.WriteLine($"Merge record to {massListRecord.MOverZ}, {mergedStartTime}, {mergedEndTime}, {foundRecord.IntensityThreshold}");
            }
            else
            {
                Trace.WriteLine($"Add record {massListRecord.MOverZ}, {massListRecord.StartTime}, {massListRecord.EndTime}, {massListRecord.IntensityThreshold}");
                fragmentedMassListRecords.Add(massListRecord);
            }
        }

        private string GetInstrumentMethodStringFromRawFile(IRawDataPlus rawDataPlus, string supportedModel)
        {
            _logger.LogInformation("Getting InstrumentMethod from raw file");

            rawDataPlus.SelectInstrument(Device.MS, 1);
            var instrumentNames = rawDataPlus.GetAllInstrumentFriendlyNamesFromInstrumentMethod();
            // Array.IndexOf uses exact, case-sensitive string equality, and the same index is then
            // used to fetch the instrument method.
            var instrumentIndex = Array.IndexOf(instrumentNames, supportedModel);

            if (instrumentIndex < 0)
            {
                _logger.LogError("Reduction process - Instrument Method {0} not found in raw file", supportedModel);
                // An empty string goes back to the caller, which still builds a RawMethodReader
                // over it.
                return string.Empty;
            }

            // Get the instrument method of the supported model
            var instrumentMethodString = rawDataPlus.GetInstrumentMethod(instrumentIndex);
            _logger.LogInformation($"Instrument name - {supportedModel}, Index - {instrumentIndex}");
            return instrumentMethodString;
        }

        private double GetPrecursorRt(Tuple<double, double> precursor)
        {
            // Retention time on the same scale as the StartTime and EndTime of mass list records,
            // which are compared against it.
            return precursor.Item2;
        }

        private double GetPrecursorMz(Tuple<double, double> precursor)
        {
            return precursor.Item1;
        }

        /// <summary>
        /// Copies the time window and intensity threshold, forces all Specified flags to true and
        /// leaves the ETD reaction time unset.
        /// </summary>
        private MassListRecord CreateIsotopeRecord(MassListRecord massListRecord, double mOverZ)
        {
            var isotopeRecord = new MassListRecord
            {
                StartTime = massListRecord.StartTime,
                StartTimeSpecified = true,
                EndTime = massListRecord.EndTime,
                EndTimeSpecified = true,
                MOverZ = mOverZ,
                MOverZSpecified = true,
                IntensityThreshold = massListRecord.IntensityThreshold,
                IntensityThresholdSpecified = true,
                CompoundName = String.Empty
            };
            return isotopeRecord;
        }
        /// <summary>
        /// Unlike the inclusion mode, no matching is done. The inclusion list is written back
        /// unchanged, and every precursor becomes an exclusion record when the window is positive.
        /// The only early false is a null MethodModifications.
        /// </summary>
        private bool PerformByFragment(double exclusionWindow, bool automaticallyAddIsotopes, string family, string supportedModel)
        {
            _logger.LogInformation(FragmentProcessBegin);
            var exclusionWindowMinute = exclusionWindow / 60.0;
            var reductionModifications = ReadRawMethodMassLists(family, supportedModel, out var instrumentMethodString);

            if (reductionModifications.MethodModifications == null)
            {
                return false;
            }
            // Cloning feeds the inclusion records through the same write path, which rebuilds them
            // with a blank compound name.
            var inclusionMassListRecords = CloneInclusionMassList(reductionModifications.InclusionMassList);
            var fragmentedMassListRecords = new Collection<MassListRecord>();
            if (exclusionWindowMinute > 0)
            {
                var precursorMassReader = new PrecursorMassReader("ms2");

                var precursors = precursorMassReader.GetPrecursors(_rawFileWithPath, _logger);

                _logger.LogInformation($"Adding {precursors.Count} precursors to exclusion list");

                AddPrecursorsToExclusionList(exclusionWindowMinute, automaticallyAddIsotopes,
                    fragmentedMassListRecords, precursors);
            }
     
            WriteMethodModifications(inclusionMassListRecords, fragmentedMassListRecords,
                reductionModifications.InclusionMassList,
                reductionModifications.ExclusionMassList, reductionModifications.MethodModifications);
            _logger.LogInformation(FragmentProcessEnd);
            Console.WriteLine(FragmentProcessEnd);
            return true;
        }

        /// <summary>
        /// A null list, a null record array or an empty array all yield an empty collection. Each
        /// copy keeps times, m/z, ETD reaction time, threshold and their Specified flags, and
        /// blanks the compound name.
        /// </summary>
        private Collection<MassListRecord> CloneInclusionMassList(MassList inputInclusionMassList)
        {
            Collection<MassListRecord> outputInclusionMassListRecords = new Collection<MassListRecord>();
            if (inputInclusionMassList?.MassListRecord != null && inputInclusionMassList.MassListRecord.Length > 0)
            {
                foreach (var record in inputInclusionMassList.MassListRecord)
                {
                    var newRecord = new MassListRecord
                    {
                        StartTime = record.StartTime, StartTimeSpecified = record.StartTimeSpecified, EndTime = record.EndTime,
                        EndTimeSpecified = record.EndTimeSpecified, MOverZ = record.MOverZ, MOverZSpecified = record.MOverZSpecified,
                        ETDReactionTime = record.ETDReactionTime, ETDReactionTimeSpecified = record.ETDReactionTimeSpecified,
                        IntensityThreshold = record.IntensityThreshold,
                        IntensityThresholdSpecified = record.IntensityThresholdSpecified,
                        CompoundName = String.Empty
                    };

                    outputInclusionMassListRecords.Add(newRecord);
                }
            }

            return outputInclusionMassListRecords;
        }

        private void WriteMethodModifications(Collection<MassListRecord> outputInclusionMassListRecords,
            Collection<MassListRecord> triggeredMassListRecords, MassList inclusionMassList,
            MassList exclusionMassList, MethodModifications methodModifications)
        {
            // copyExtra keeps the ETD reaction time on the rewritten inclusion records.
            CreateInclusionRecords(outputInclusionMassListRecords, inclusionMassList, copyExtra: true);
            if (methodModifications?.Modification?.Length >= 1 && methodModifications.Modification[0]?.Experiment[0] != null)
            {
                _logger.LogInformation($"Inclusion Modification list updated and the size of the list is - {methodModifications.Modification[0]?.Experiment[0]?.MassListFilter?.MassList?.MassListRecord?.Length}");
            }

            // CreateExclusionRecords must run before SetExclusionList because it may create the
            // exclusion experiment that SetExclusionList then fills.
            var totalExclusionRecords = CreateExclusionRecords(triggeredMassListRecords, exclusionMassList, methodModifications);
            SetExclusionList(methodModifications, totalExclusionRecords);
            if (methodModifications?.Modification?.Length > 1 && methodModifications.Modification[1]?.Experiment[0] != null)
            {
                var experiment = methodModifications.Modification[1].Experiment[0];
                var exclusionRecordCount = methodModifications.Modification[1]?.Experiment?[0]?.MassListFilter?.MassList?.MassListRecord?.Length;
                _logger.LogInformation($"Exclusion Modification list updated and the size of the list is - {exclusionRecordCount}");
                // Only an explicitly empty record array gives 0; a null array yields a null count
                // and is handled inside SetExclusionList instead.
                if (exclusionRecordCount == 0)
                {
                    if (experiment?.MassListFilter?.MassList != null)
                    {
                        // Dropping the empty mass list keeps an empty list element out of the
                        // serialized XML.
                        experiment.MassListFilter.MassList = null;
                    }
                }
            }

            _logger.LogInformation($"Writing method modifications to xml file {_outputXmlFullPath}");
            _listAccessor.Serialize(_outputXmlFullPath, methodModifications, _logger);
        }

        /// <summary>
        /// Every TargetedMassExclusion experiment in every modification receives the same combined
        /// array. When the combined array is null, existing exclusion records are left untouched.
        /// </summary>
        private void SetExclusionList(MethodModifications methodModifications, MassListRecord[] totalExclusionRecords)
        {
            if (methodModifications == null)
            {
                return;
            }
            foreach (var modification in methodModifications.Modification)
            {
                if (modification.Experiment == null)
                {
                    continue;
                }

                foreach (var experiment in modification.Experiment)
                {
                    if (experiment.MassListFilter.MassListType == MassListType.TargetedMassExclusion &&
                        totalExclusionRecords != null)
                    {
                        experiment.MassListFilter.MassList.MassListRecord = totalExclusionRecords;
                    }

                    // Any experiment whose mass list has no records, an emptied inclusion list
                    // included, loses its whole MassListFilter.
                    if (experiment.MassListFilter.MassList.MassListRecord == null)
                    {
                        experiment.MassListFilter = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing was triggered, even if an exclusion list already exists.
        /// Otherwise it returns existing exclusion records first and triggered ones after, e.g. 3
        /// existing plus 4 triggered give 7 entries with the triggered ones at indexes 3 to 6.
        /// </summary>
        private MassListRecord[] CreateExclusionRecords(Collection<MassListRecord> triggeredMassListRecords, MassList exclusionMassList, MethodModifications methodModifications)
        {
            MassListRecord[] totalExclusionRecords = null;
            var triggeredCount = triggeredMassListRecords.Count;
            if (triggeredCount > 0)
            {
                var exclusionLength = exclusionMassList?.MassListRecord?.Length ?? 0;
                totalExclusionRecords = new MassListRecord[triggeredCount + exclusionLength];
                var index = 0;
                if (exclusionMassList?.MassListRecord != null)
                {
                    foreach (var exclusionRecord in exclusionMassList.MassListRecord)
                    {
                        var newRecord = new MassListRecord
                        {
                            MOverZ = exclusionRecord.MOverZ,
                            MOverZSpecified = exclusionRecord.MOverZSpecified,
                            StartTime = exclusionRecord.StartTime,
                            StartTimeSpecified = exclusionRecord.StartTimeSpecified,
                            EndTime = exclusionRecord.EndTime,
                            EndTimeSpecified = exclusionRecord.EndTimeSpecified,
                            IntensityThreshold = exclusionRecord.IntensityThreshold,
                            IntensityThresholdSpecified = exclusionRecord.IntensityThresholdSpecified,
                            CompoundName = string.Empty
                        };
                        totalExclusionRecords[index++] = newRecord;
                    }
                }

                foreach (var triggeredRecord in triggeredMassListRecords)
                {
                    var newRecord = new MassListRecord
                    {
                        MOverZ = triggeredRecord.MOverZ,
                        MOverZSpecified = triggeredRecord.MOverZSpecified,
                        StartTime = triggeredRecord.StartTime,
                        StartTimeSpecified = triggeredRecord.StartTimeSpecified,
                        EndTime = triggeredRecord.EndTime,
                        EndTimeSpecified = triggeredRecord.EndTimeSpecified,
                        IntensityThreshold = ExclusionIntensityThreshold,
                        IntensityThresholdSpecified = triggeredRecord.IntensityThresholdSpecified,
                        CompoundName = string.Empty
                    };
                    totalExclusionRecords[index++] = newRecord;
                }
            }

            if (totalExclusionRecords == null || totalExclusionRecords.Length <= 0)
            {
                return totalExclusionRecords;
            }

            var exclusionRecordFound = false;
            foreach (var modification in methodModifications.Modification)
            {
                if (modification.Experiment == null)
                {
                    continue;
                }

                foreach (var experiment in modification.Experiment)
                {
                    if (experiment.MassListFilter.MassListType != MassListType.TargetedMassExclusion)
                    {
                        continue;
                    }

                    experiment.MassListFilter.MassList.Append = _append;
                    exclusionRecordFound = true;
                    // The break leaves only the inner loop, so the first exclusion experiment of
                    // each modification gets the Append flag.
                    break;
                }
            }

            if (!exclusionRecordFound)
            {
                var targetExperiment = new Experiment
                {
                    TargetLabel = _filterLabel,
                    MassListFilter = new MassListFilter
                    {
                        Above = false,
                        MassListType = MassListType.TargetedMassExclusion,
                        MassList = new MassList { Append = _append }
                    }
                };
                // Requires Modification to have at least two entries. Any experiments already in
                // the second one are replaced by the new exclusion experiment, whose records
                // SetExclusionList fills afterwards.
                methodModifications.Modification[1].Experiment = new Experiment[1];
                methodModifications.Modification[1].Experiment[0] = targetExperiment;
            }

            return totalExclusionRecords;
        }

        /// <summary>
        /// Replaces the list's records in place with fresh copies in collection order. An empty
        /// collection sets the records to null so none are written, and a null target list leaves
        /// everything unchanged.
        /// </summary>
        private void CreateInclusionRecords(Collection<MassListRecord> outputInclusionMassListRecords, MassList inclusionMassList, bool copyExtra = false)
        {
            if (inclusionMassList == null)
            {
                return;
            }

            if (outputInclusionMassListRecords.Count > 0)
            {
                inclusionMassList.MassListRecord = new MassListRecord[outputInclusionMassListRecords.Count];
                inclusionMassList.Append = _append;
                var index = 0;
                foreach (var massListRecord in outputInclusionMassListRecords)
                {
                    var dataRecord = new MassListRecord
                    {
                        MOverZ = massListRecord.MOverZ,
                        MOverZSpecified = massListRecord.MOverZSpecified,
                        StartTime = massListRecord.StartTime,
                        StartTimeSpecified = massListRecord.StartTimeSpecified,
                        EndTime = massListRecord.EndTime,
                        EndTimeSpecified = massListRecord.EndTimeSpecified,
                        IntensityThreshold = massListRecord.IntensityThreshold,
                        IntensityThresholdSpecified = massListRecord.IntensityThresholdSpecified,
                        CompoundName = string.Empty
                    };
                    if (copyExtra)
                    {
                        dataRecord.ETDReactionTime = massListRecord.ETDReactionTime;
                        dataRecord.ETDReactionTimeSpecified = massListRecord.ETDReactionTimeSpecified;

                    }

                    inclusionMassList.MassListRecord[index++] = dataRecord;
                }

                _logger.LogInformation($"Inclusion Mass List record count {inclusionMassList.MassListRecord.Length}");
            }
            else
            {
                inclusionMassList.MassListRecord = null;
            }
        }

        /// <summary>
        /// A raw file counts as usable only when it exists, is open and reports no error.
        /// </summary>
        private bool IsValidRawFile(IRawDataPlus rawFile)
        {
            return rawFile != null && rawFile.IsOpen && !rawFile.IsError;
        }

        private ReductionModifications ReadRawMethodMassLists(string family, string supportedModel, out string instrumentMethodString)
        {
            var reductionModifications = new ReductionModifications(_filterLabel);
            instrumentMethodString = string.Empty;

            // Sometimes the raw file name is not available yet, wait to be available
            Thread.Sleep(TimeSpan.FromSeconds(3));
            _logger.LogInformation($"Start open and read raw file {_rawFileWithPath}");
            var isValidRawFile = false;
            // The raw file is disposed before parsing starts; only the extracted method string is
            // used afterwards.
            using (var rawDataPlus = RawFileReaderFactory.ReadFile(_rawFileWithPath))
            {
                _logger.LogInformation($"Checking IsValidRawFile({_rawFileWithPath})");
                isValidRawFile = IsValidRawFile(rawDataPlus);
                if (isValidRawFile)
                {
                    _logger.LogInformation($"{_rawFileWithPath} is a valid RawFile");
                    instrumentMethodString = GetInstrumentMethodStringFromRawFile(rawDataPlus, supportedModel);
                }
            }

            // When the file is not usable, CreateModifications is never called and the method
            // string stays empty, so callers receive a ReductionModifications built only from the
            // filter label.
            if (isValidRawFile)
            {
                _logger.LogInformation($"instrumentMethodString size {instrumentMethodString.Length}");
                var rawMethodReader = new RawMethodReader(instrumentMethodString);
                reductionModifications.CreateModifications(
                    rawMethodReader.GetMassListRecords(true),
                    rawMethodReader.GetMassListRecords(false),
                    family
                );

                // This block only logs the list sizes and does not change the modifications.
                if (reductionModifications.MethodModifications?.Modification[0]?.Experiment[0] != null)
                {
                    if (reductionModifications.MethodModifications.Modification?.Length >= 1)
                    {
                        _logger.LogInformation($"Inclusion Modification list read from instrumentMethodString in raw file and the size of the list is - {reductionModifications.MethodModifications.Modification[0]?.Experiment[0]?.MassListFilter?.MassList?.MassListRecord?.Length}");
                        _logger.LogInformation($"Exclusion Modification list read from instrumentMethodString in raw file and the size of the list is - {reductionModifications.MethodModifications.Modification[1]?.Experiment[0]?.MassListFilter?.MassList?.MassListRecord?.Length}");
                    }
                }

                _logger.LogInformation("Finished Creating mass list records");
            }
            return reductionModifications;
        }
    }
}
