/*
 * Runs one processing pass through an external engine and turns its result into a mass list. The
 * constructor parses the JSON processing parameters carried by the options. Initialize then reads
 * the raw file's time range and picks the intensity threshold and output XML path.
 * LoadAndRunProcessing packs that stored state into an inclusion or exclusion parameter object and
 * hands it to the engine, and GetMassListDataTable converts the engine's result XML into the mass
 * list file. Initialize must run first on the same instance, because the other two methods read
 * the fields it sets. Every public method first checks that the options and parsed parameters
 * exist, and throws ArgumentException if they do not.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.External.DataProcess.Interface;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;

namespace Brimerel.Xcalibur.External.DataProcess.Lpe
{
    /// <summary>
    /// Settings common to inclusion and exclusion runs, filled from the algorithm's stored state
    /// before each engine call.
    /// </summary>
    public class EngineParametersBase
    {
        public List<string> RawFileFullPaths { get; set; }

        public double StartTime { get; set; }

        public double EndTime { get; set; }

        public int MinCounts { get; set; }

        public double PeakWindowExtensionSeconds { get; set; }

        public string OutputFileFullPath { get; set; }

        public int MassTolerance { get; set; }

        public bool SelectPycoTemplate { get; set; }
    }

    /// <summary>
    /// Adds the inclusion-only settings; LoadAndRunProcessing sets FragmentationThreshold and
    /// SelectedPreferredIons but never assigns RetentionTimeTolerance.
    /// </summary>
    public class EngineParametersInclusion : EngineParametersBase
    {
        public double FragmentationThreshold { get; set; }

        public string SelectedPreferredIons { get; set; }

        public double RetentionTimeTolerance { get; set; }
    }

    /// <summary>
    /// Adds the exclusion-only settings; OverrideFactor receives IntensityFactor scaled by 100, so
    /// a factor of 0.5 arrives as 50.
    /// </summary>
    public class EngineParametersExclusion : EngineParametersBase
    {
        public double OverrideFactor { get; set; }

        public bool IncludeIsotopes { get; set; }
    }

    internal class LpeAlgorithm : IAlgorithm
    {
        /// <summary>
        /// The {0} placeholder is replaced by the block id, so block 2 writes
        /// LPEInclusionOutput2.xml. The exclusion names have no placeholder, so all blocks share
        /// one exclusion output file.
        /// </summary>
        private const string LpeInclusionOutputFileName = "LPEInclusionOutput{0}.xml";
        private const string LpeExclusionOutputFileName = "LPEExclusionOutput.xml";
        private const string NcdInclusionOutputFileName = "NCDInclusionOutput{0}.xml";
        private const string NcdExclusionOutputFileName = "NCDExclusionOutput.xml";
        private readonly ILogger _logger;
        private ILunaProcessingEngine _lunaProcessingEngine;
        /// <summary>
        /// These five fields are set by Initialize and read by LoadAndRunProcessing and
        /// GetMassListDataTable.
        /// </summary>
        private double _startTime;
        private double _endTime;
        private int _minCount;
        private string _outputFileFullPath;
        private string _selectedExclusionOutputFileName;
        private Options _options;
        private ProcessingParameters _processingParameters;

        public LpeAlgorithm(ILogger logger, ILunaProcessingEngine lpeProcessingEngine, Options options = null)
        {
            _logger = logger;
            _lunaProcessingEngine = lpeProcessingEngine;
            _options = options;
            // The parameters are parsed once here. When no options are given, both fields stay
            // null and every public method throws through CheckProcessingConditions.
            _processingParameters = options == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<ProcessingParameters>(options.ProcessingParameters);
        }
 
        /// <summary>
        /// Reads the start and end time from the raw file and stores them with the chosen threshold
        /// and output path. Only the folder, file name and model are used from the arguments.
        /// </summary>
        public string Initialize(string experimentNameFolder, string rawFileNameWithExtension, string rawFileNameWithoutExtension, bool isInclusionMode, string supportedModel)
        {
            CheckProcessingConditions("Initialize");
            var rawFileReading = new RawFileReading(Path.Combine(experimentNameFolder, rawFileNameWithExtension));
            var rawInfo = rawFileReading.GetRawInfo(supportedModel);
            _startTime = rawInfo.StartTime;
            _endTime = rawInfo.EndTime;
            // Inclusion and exclusion runs each use their own intensity threshold, which becomes
            // MinCounts for the engine.
            _minCount = isInclusionMode ? _processingParameters.InclusionListIntensityThreshold : _processingParameters.ExclusionListIntensityThreshold;
            // SelectPycoTemplate switches both output names from the LPE to the NCD variants.
            string inclusionOutputFileName = _processingParameters.SelectPycoTemplate ? NcdInclusionOutputFileName : LpeInclusionOutputFileName;
            _selectedExclusionOutputFileName = _processingParameters.SelectPycoTemplate ? NcdExclusionOutputFileName : LpeExclusionOutputFileName;
            // For example, inclusion mode with block id 3 gives
            // ExperimentPath\LPEInclusionOutput3.xml, while exclusion mode gives
            // ExperimentPath\LPEExclusionOutput.xml.
            _outputFileFullPath =
                isInclusionMode ? 
                    Path.Combine(_options.ExperimentPath, string.Format(inclusionOutputFileName, _options.BlockId)) :
                    Path.Combine(_options.ExperimentPath, _selectedExclusionOutputFileName);
 
            // Always returns null once the state is stored.
            return null;
       }

        /// <summary>
        /// The mode is taken from _options.IsInclusionMode here, not from the flag that was passed
        /// to Initialize. The time range, threshold and output path are the values Initialize
        /// stored.
        /// </summary>
        public void LoadAndRunProcessing(string ceExperimentFolder, string optionPath, string rawFileNameWithoutExtension)
        {
            _logger?.LogInformation("Using LPE instead");
            CheckProcessingConditions("LoadAndRunProcessing");
            // Each raw file name listed in the parameters is resolved against the experiment path,
            // and the engine receives all of them.
            var rawFileFullPaths = _processingParameters.RawFileNames.Select(fileName => Path.Combine(_options.ExperimentPath, fileName)).ToList();
            if (_options.IsInclusionMode)
            {
                var engineParametersInclusion = new EngineParametersInclusion
                {
                    RawFileFullPaths = rawFileFullPaths, 
                    StartTime = _startTime, 
                    EndTime = _endTime, 
                    MinCounts = _minCount,
                    PeakWindowExtensionSeconds = _options.PeakExtensionSeconds, 
                    OutputFileFullPath = _outputFileFullPath, 
                    FragmentationThreshold = _options.IntensityFactor,
                    SelectedPreferredIons = _options.SelectedPreferredIons,
                    MassTolerance = _processingParameters.MzTolerance,
                    SelectPycoTemplate = _processingParameters.SelectPycoTemplate
                };
                _lunaProcessingEngine.ExecuteOneInclusionAnalysis(engineParametersInclusion);
            }
            else
            {
                // Unlike the inclusion branch, this branch multiplies IntensityFactor by 100 and
                // passes the isotope setting.
                var engineParametersExclusion = new EngineParametersExclusion
                {
                    RawFileFullPaths = rawFileFullPaths, 
                    StartTime = _startTime, 
                    EndTime = _endTime, 
                    MinCounts = _minCount,
                    PeakWindowExtensionSeconds = _options.PeakExtensionSeconds, 
                    OutputFileFullPath = _outputFileFullPath, 
                    OverrideFactor = _options.IntensityFactor * 100,
                    MassTolerance = _processingParameters.MzTolerance,
                    IncludeIsotopes = _processingParameters.AutomaticallyAddIsotopes,
                    SelectPycoTemplate = _processingParameters.SelectPycoTemplate
                };
                _lunaProcessingEngine.ExecuteOneExclusionAnalysis(engineParametersExclusion);
            }
        }

        /// <summary>
        /// Builds a result processor for the filter label. From the other arguments, only
        /// experimentPath, massListXml, family and blockId affect the result.
        /// </summary>
        public bool GetMassListDataTable(string experimentPath, string rawFileName, string massListXml, double intensityMagnifier, bool isInclusionMode, string selectedPreferredIons,
            string filterLabel, string family, double peakExtensionMinutes, int blockId)
        {
            CheckProcessingConditions("GetMassListDataTable");
            var lpeResultProcessor = new LpeResultProcessor(filterLabel, new ListAccessor(), _logger);
            // Blocks after the first must be inclusion runs. They combine this block's inclusion
            // output with the shared exclusion output into a freshly written mass list.
            if (blockId > 1)
            {
                if (!_options.IsInclusionMode)
                {
                    LogAndThrow("LpeAlgorithm", "Can only have inclusion run in a block");
                }

                return lpeResultProcessor.GenerateMassListFromResultFiles(_outputFileFullPath, Path.Combine(_options.ExperimentPath, _selectedExclusionOutputFileName), experimentPath, massListXml, family);
            }
            // In the first block, the single result is merged into an existing mass list, or a new
            // list is written if none exists yet.
            return lpeResultProcessor.MergeOrGenerateMassList(
                _options.IsInclusionMode ? LpeResultProcessor.ModificationType.Inclusion : LpeResultProcessor.ModificationType.Exclusion,
                _outputFileFullPath, 
                experimentPath, 
                massListXml,
                family);
        }

        /// <summary>
        /// Runs at the start of each public method, so a missing option or a missing parameter set
        /// fails before any file is read.
        /// </summary>
        private void CheckProcessingConditions(string prefix)
        {
            if (_options == null)
            {
                LogAndThrow(prefix, "options is null");
            }

            if (_processingParameters == null)
            {
                LogAndThrow(prefix, "ProcessingParameters is null");
            }
        }

        /// <summary>
        /// Logs the message with its prefix, for example "Initialize: options is null", but throws
        /// with the bare message only.
        /// </summary>
        private void LogAndThrow(string prefix, string message)
        {
            _logger.LogError(prefix + ": " + message);
            throw new ArgumentException(message);
        }
    }
}
