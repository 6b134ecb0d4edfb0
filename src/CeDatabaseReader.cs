using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.External.DataProcess.Interface;
using Brimerel.Xcalibur.External.DataProcess.Ions;

namespace Brimerel.Xcalibur.External.DataProcess
{
    /// <summary>
    /// Reads the CE SDB database
    /// </summary>
    public class CeDatabaseReader
    {
        private readonly string _experimentPath;
        private readonly string _dataName;
        private readonly string _filterLabel;
        private readonly IListAccessor _listAccessor;
        private readonly ILogger _logger;
        private readonly int _minIntensityThreshold;

        private SQLiteConnection _dbConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CeDatabaseReader"/> class
        /// </summary>
        /// <param name="experimentPath">Full path of the raw data</param>
        /// <param name="dataName">Base raw data name</param>
        /// <param name="filterLabel">Template based filter string</param>
        /// <param name="minIntensityThreshold">Setting of minimum allowable intensity threshold</param>
        /// <param name="listAccessor">Mass list reader/writer object</param>
        /// <param name="logger">Logging object</param>
        public CeDatabaseReader(string experimentPath, string dataName, string filterLabel, int minIntensityThreshold,
            IListAccessor listAccessor, ILogger logger)
        {
            _experimentPath = experimentPath;
            _dataName = dataName;
            _filterLabel = filterLabel;

            _listAccessor = listAccessor;
            _logger = logger;
            _minIntensityThreshold = minIntensityThreshold;
        }

        /// <summary>
        /// Connect to a CE database
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void ConnectToDatabase()
        {
            // The database file is expected in the experiment folder as the data name with an .sdb
            // extension.
            var dbAddress = $"Data Source={Path.Combine(_experimentPath, _dataName)}.sdb;Version=3;";
            _dbConnection = new SQLiteConnection(dbAddress);
            _dbConnection.Open();
        }

        /// <summary>
        /// Make mass list for targeted experiment
        /// </summary>
        /// <param name="resultPath">Folder containing the raw data being processed</param>
        /// <param name="massListXml">Mass list file output by mass list creation</param>
        /// <param name="doInclusion">True if performing inclusion processing</param>
        /// <param name="intensityMagnifier">Magnitude increase factor</param>
        /// <param name="selectedPreferredIons">Supported m/z values used for filtering</param>
        /// <param name="blockId">The blockId included during LPE processing</param>
        /// <param name="family">A supported instrument family name</param>
        /// <returns>True if mass list was successfully created</returns>
        public bool GetMassList(string resultPath, string massListXml, bool doInclusion, double intensityMagnifier, string selectedPreferredIons, int blockId, string family, double peakExtensionMinutes = 0)
        {
            // If a mass list file already exists, its modification for the current mode is
            // replaced and the file is not rebuilt.
            var xmlWithFullPath = Path.Combine(resultPath, massListXml);

            if (File.Exists(xmlWithFullPath))
            {
                var existingMethodMods = _listAccessor.Deserialize(xmlWithFullPath);
                return UpdateMassList(resultPath, massListXml, doInclusion, intensityMagnifier, selectedPreferredIons,
                    existingMethodMods, peakExtensionMinutes);
            }

            // For an inclusion run with a positive block id, the last character of the file name
            // is replaced by "1" to find the first block's list. For example, "ListB3.xml" becomes
            // "ListB1.xml".
            if (blockId > 0 && doInclusion)
            {
                var basename = Path.GetFileNameWithoutExtension(massListXml);
                var extension = Path.GetExtension(massListXml);
                var pendingFileName = basename.Remove(basename.Length - 1, 1) + "1";
                var updatedFilename = Path.Combine(resultPath, (pendingFileName + extension));
                // resultPath is combined a second time here, but an absolute updatedFilename makes
                // Path.Combine return it unchanged.
                var updateFileWithPath = Path.Combine(resultPath, updatedFilename);
                if (File.Exists(updateFileWithPath))
                {
                    var existingMethodMods = _listAccessor.Deserialize(updateFileWithPath);
                    return UpdateMassList(resultPath, massListXml, doInclusion, intensityMagnifier,
                        selectedPreferredIons, existingMethodMods,peakExtensionMinutes);
                }

                return CreateMassList(resultPath, massListXml, doInclusion, intensityMagnifier,
                    selectedPreferredIons, family, peakExtensionMinutes);
            }

            return CreateMassList(resultPath, massListXml, doInclusion, intensityMagnifier, selectedPreferredIons,
                family, peakExtensionMinutes);
        }

        /// <summary>
        /// Creates the MassListFilter in the MassListMethod file
        /// </summary>
        /// <param name="resultPath">Folder containing the data file being processed</param>
        /// <param name="massListXml">Mass list xml file name</param>
        /// <param name="doInclusion">True if performing inclusion processing</param>
        /// <param name="intensityMagnifier">Magnitude increase factor</param>
        /// <param name="selectedPreferredIons">Supported m/z values used for filtering</param>
        /// <param name="family">A supported instrument family name</param>
        /// <returns>True if created successfully</returns>
        /// <param name="peakExtensionMinutes">Number of minutes to extend centroid detection beyond Luna detection</param>
        private bool CreateMassList(string resultPath, string massListXml, bool doInclusion, double intensityMagnifier,
            string selectedPreferredIons, string family, double peakExtensionMinutes)
        {
            var method = new MethodModifications {Family = family};
            var modification = new Modification();

            var experiment = new Experiment
            {
                TargetLabel = _filterLabel,
                MassListFilter = GetMassListFilterFromData(doInclusion, intensityMagnifier, selectedPreferredIons, peakExtensionMinutes, out var alternateMassListFilter)
            };

            modification.Experiment = new Experiment[1];
            // Inclusion uses order 2 in slot 0 and exclusion uses order 1 in slot 1, so the two
            // modes never overwrite each other's slot.
            var order = doInclusion ? 2 : 1;
            var elementOrder = doInclusion ? 0 : 1;

            modification.Experiment[0] = experiment;

            modification.Order = order;
            // Both slots start as empty placeholders, so the file always holds two modifications
            // and the current mode fills one of them.
            method.Modification = new Modification[2];

            var inclusionPlaceholder = new Modification {Order = 2};
            var exclusionPlaceholder = new Modification {Order = 1};

            method.Modification[0] = inclusionPlaceholder;
            method.Modification[1] = exclusionPlaceholder;

            method.Modification[elementOrder] = modification;

            // The primary file is written with the returned filter. The alternate file is written
            // with the alternate filter after it replaces the experiment's filter.
            _listAccessor.Serialize(resultPath, massListXml, method);

            experiment.MassListFilter = alternateMassListFilter;
            _listAccessor.SerializeAlternate(resultPath, massListXml, method);

            // An empty peak list still writes both files, but it reports failure.
            return alternateMassListFilter.MassList.MassListRecord.Length != 0;
        }

        /// <summary>
        /// Update the existing MassListFilter in the MassListMethod file
        /// </summary>
        /// <param name="resultPath">Folder containing the data file being processed</param>
        /// <param name="massListXml">Mass list xml file name</param>
        /// <param name="doInclusion">True if performing inclusion processing</param>
        /// <param name="intensityMagnifier">Magnitude increase factor</param>
        /// <param name="selectedPreferredIons">Supported m/z values used for filtering</param>
        /// <param name="methodModification">MethodModification</param>
        /// <param name="peakExtensionMinutes">Number of minutes to extend centroid detection beyond Luna detection</param>
        /// <returns>True if updated successfully</returns>
        private bool UpdateMassList(string resultPath, string massListXml, bool doInclusion,
            double intensityMagnifier, string selectedPreferredIons, MethodModifications methodModification, double peakExtensionMinutes)
        {
            var modification = new Modification();

            var experiment = new Experiment
            {
                TargetLabel = _filterLabel,
                MassListFilter = GetMassListFilterFromData(doInclusion, intensityMagnifier, selectedPreferredIons, peakExtensionMinutes, out var alternateMassListFilter)
            };
            // An empty result leaves the existing file unchanged and reports failure.
            if (experiment.MassListFilter.MassList.MassListRecord.Length == 0)
            {
                return false;
            }

            modification.Experiment = new Experiment[1];
            var order = doInclusion ? 2 : 1;
            var elementOrder = doInclusion ? 0 : 1;
            
            modification.Experiment[0] = experiment;

            modification.Order = order;
            methodModification.Modification[elementOrder] = modification;

            _listAccessor.Serialize(Path.Combine(resultPath, massListXml), methodModification, _logger);

            experiment.MassListFilter = alternateMassListFilter;
            _listAccessor.SerializeAlternate(Path.Combine(resultPath, massListXml), methodModification, _logger);

            return experiment.MassListFilter.MassList.MassListRecord.Length != 0;
        }

        /// <summary>
        /// Counts number of peaks returned from Luna database
        /// </summary>
        /// <param name="doInclusion">True if performing inclusion processing</param>
        /// <param name="intensityMagnifier">Magnitude increase factor</param>
        /// <param name="selectedPreferredIons">Supported m/z values used for filtering</param>
        /// <param name="alternateMassListFilter">A copy of MassListFilter</param>
        /// <param name="peakExtensionMinutes">Number of minutes to extend centroid detection beyond Luna detection</param>
        /// <returns>MassListFilter with each detected mass populated into MassListRecord from peak list</returns>
        private MassListFilter GetMassListFilterFromData(bool doInclusion, double intensityMagnifier,
            string selectedPreferredIons, double peakExtensionMinutes, out MassListFilter alternateMassListFilter)
        {
            var preferredIons = new PreferredIons(selectedPreferredIons);
            IList<string> indexArray;
            IList<string> detailsArray;
            // Attempt to get ions from compounds, otherwise fall back to using any possible ions.
            if (string.IsNullOrEmpty(selectedPreferredIons))
            {
                indexArray = preferredIons.CreateFormattedSearchArray(PreferredIons.SearchType.AnyA0Ions,
                    PreferredIons.SearchExecute.Scalar);
                detailsArray = preferredIons.CreateFormattedSearchArray(PreferredIons.SearchType.AnyA0Ions,
                    PreferredIons.SearchExecute.Reader);
            }
            else
            {
                indexArray = preferredIons.CreateFormattedSearchArray(PreferredIons.SearchType.A0Ions,
                    PreferredIons.SearchExecute.Scalar);
                detailsArray = preferredIons.CreateFormattedSearchArray(PreferredIons.SearchType.A0Ions,
                    PreferredIons.SearchExecute.Reader);
            }

            var numberOfPeaks = 0;

            // The scalar queries count the peaks first so the record arrays can be sized exactly.
            // The reader queries must then return the same rows, or the indexing below goes out of
            // range or leaves null slots.
            foreach (var selectedIon in indexArray)
            {
                using (var scalarCommand = new SQLiteCommand(selectedIon, _dbConnection))
                {
                    var peakCount =
                        Convert.ToInt32(scalarCommand.ExecuteScalar());

                    numberOfPeaks += peakCount;
                }
            }

            alternateMassListFilter = CreateMassListFilterObject(doInclusion, numberOfPeaks);
            var massListFilter = CreateMassListFilterObject(doInclusion, numberOfPeaks);

            _logger?.LogInformation($"CE Record Adjustments, PeakExtensionMinutes = {peakExtensionMinutes}, " +
                                    $"intensityMagnifier = {intensityMagnifier}");
            var count = 0;
            foreach (var selectedIon in detailsArray)
            {
                using (var command = new SQLiteCommand(selectedIon, _dbConnection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Console.WriteLine(
                                            count
                                            + "MZ: " +
                                          reader["MZ"] + "\tRT: " + reader["RT"]
                                          + "\tApexIntensity: " + reader["ApexIntensity"] +
                                          "\tRTStart: " + reader["RTStart"] + "\tRTStop: " + reader["RTStop"]);
                        var massListRecord = new MassListRecord
                        {
                            MOverZ = (double) reader["MZ"],
                            MOverZSpecified = true,
                            StartTime = (double) reader["RTStart"] - peakExtensionMinutes,
                            StartTimeSpecified = true,
                            EndTime = (double) reader["RTStop"] + peakExtensionMinutes,
                            EndTimeSpecified = true,
                            IntensityThreshold = (double) reader["ApexIntensity"],
                            IntensityThresholdSpecified = true,
                            CompoundName = string.Empty
                        };
                        alternateMassListFilter.MassList.MassListRecord[count] = massListRecord;
                        count++;
                    }
                }
            }

            // The connection is closed after one use, so a further query requires
            // ConnectToDatabase again.
            _dbConnection?.Close();
            // The records are sorted by descending apex intensity before scaling, so the most
            // intense ions come first.
            Array.Sort(alternateMassListFilter.MassList.MassListRecord,
                (record1, record2) => record2.IntensityThreshold.CompareTo(record1.IntensityThreshold));

            foreach (var record in alternateMassListFilter.MassList.MassListRecord)
            {
                // The threshold is the apex intensity times the factor in percent, but never below
                // the minimum. For example, apex 1e6 with a factor of 10 gives 1e5, and apex 1000
                // with a factor of 10 and a minimum of 500 gives 500.
                record.IntensityThreshold = Math.Max(
                    record.IntensityThreshold * (intensityMagnifier / 100.0),
                    _minIntensityThreshold);
            }

            // Both filters end up holding the same record objects, so later changes to a record
            // appear in both.
            count = 0;
            foreach (var record in alternateMassListFilter.MassList.MassListRecord)
            {
                massListFilter.MassList.MassListRecord[count++] = record;
            }

            return massListFilter;
        }

        /// <summary>
        /// Builds an empty filter with an array of exactly count slots; the caller fills it.
        /// </summary>
        private MassListFilter CreateMassListFilterObject(bool doInclusion, int count)
        {
            return new MassListFilter
            {
                Above = false,
                MassListType = doInclusion ? MassListType.TargetedMassInclusion : MassListType.TargetedMassExclusion,
                MassList = new MassList {Append = true, MassListRecord = new MassListRecord[count]}
            };
        }
    }
}
