/*
 * Turns a positional command-line argument array into an Options object and runs one of two
 * pipelines, returning 0 on success and -1 otherwise. Ten arguments select a reduction run through
 * ReductionProcess. Thirteen select a single run through the Lpe algorithm, which initializes,
 * processes the raw file, then builds the mass list. The argument count is checked three times,
 * and those checks must stay in agreement. The logger may be null, so every log call is
 * null-conditional, and messages are also echoed to the console.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using Brimerel.Xcalibur.Service.Utilities;
using Microsoft.Extensions.Logging;
using Exception = System.Exception;

namespace Brimerel.Xcalibur.External.DataProcess
{
    internal class AlgorithmEngine
    {
        #region Private Fields
        /// <summary>
        /// Exact argument count for a reduction run; it is also the lower bound of the accepted
        /// range in LoadAndRun.
        /// </summary>
        private const int ReduceProcessParams = 10;
        /// <summary>
        /// Exact argument count for a single processing run; it is also the upper bound of the
        /// accepted range.
        /// </summary>
        private const int SingleProcessParams = 13;
        /// <summary>
        /// Passed as the filter label to both pipelines, so mass lists from either mode carry the
        /// same target label.
        /// </summary>
        private const string AcquireXFilterLabel = "Xcalibur AcquireX";
        private const string InvalidParams = "== Operation stopped. Must provide experiment path, " +
            "raw file name, output file name, and intensity factor ==";

        private const string LpeProcessingBegin = "== Lpe processing begin";
        private const string ProcessingBegin = "Processing begin";
        private const string MassListCreation = "MassListCreation";
        private const string ProcessingEnd = "Processing end";
        private const string ReductionProcessBegin = "== Reduction process begin";

        private readonly ILogger _logger;

        #endregion

        #region Constructor
        public AlgorithmEngine(ILogger logger)
        {
            _logger = logger;
         }

        #endregion

        #region  Public Methods

        /// <summary>
        /// Exit-code entry point. The range check runs before parsing, so an array of 9 or 14
        /// arguments fails without indexing into args.
        /// </summary>
        public int LoadAndRun(string[] args)
        {
            // Counts of 11 or 12 pass this check, but ParseArguments returns null for them, and
            // the method then returns -1 without a message.
            if (args.Length < ReduceProcessParams || args.Length > SingleProcessParams)
            {
                _logger?.LogError(InvalidParams);
                Console.Error.WriteLine(InvalidParams);
                return -1;
            }

            // Each failure path logs, writes to standard error and returns -1; only a completed
            // run returns 0. A malformed number or boolean in the arguments is one of them.
            try
            {
                var options = ParseArguments(args);

                // Need valid args
                if (options == null)
                {
                    return -1;
                }

                // The count chooses the mode. ParseArguments has already filled Options using the
                // same count, so each branch reads the fields its parser set.
                if (args.Length == SingleProcessParams)
                {
                    // The single-run result comes from the mass-list step; false produces a
                    // message naming the inclusion or exclusion reference sample.
                    if (!DoSingleDataProcessing(options))
                    {
                        var msg = GetSingleProcessErrorMessage(options);
                        _logger?.LogError(msg);
                        Console.Error.WriteLine(msg);
                        return -1;
                    }
                }
                else
                {
                    if (args.Length == ReduceProcessParams && !DoReduceDataProcessing(options))
                    {
                        var msg = GetGenericProcessErrorMessage();
                        _logger?.LogError(msg);
                        Console.Error.WriteLine(msg);
                        return -1;

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as FormatException from bool.Parse on an argument like "1" land
                // here, so a malformed argument yields -1 instead of crashing.
                _logger?.LogError(ex.Message);
                Console.WriteLine(ex.Message);
                var msg = GetGenericProcessErrorMessage();
                _logger?.LogError(msg);
                Console.Error.WriteLine(msg);
                return -1;

            }
            return 0;
        }

        private string GetSingleProcessErrorMessage(Options options)
        {
            // Inclusion mode reports missing component ions; exclusion mode reports missing
            // background ions.
            return !options.IsInclusionMode
                ? "Data processing error. \n"+
                "No background ions were detected in the exclusion reference sample. " +
                "Check the experiment design and resubmit."
                : "Data processing error. \n"+
                "No component ions were detected in the inclusion reference sample. " +
                "Check the experiment design and resubmit.";
        }

        private string GetGenericProcessErrorMessage()
        {
            return "Data processing error. \nCheck the experiment design and resubmit.";
        }

        private bool DoReduceDataProcessing(Options options)
        {
            var rawFileName = options.RawFileName;
            var experimentPath = options.ExperimentPath;
            // Both the output XML and the raw file are resolved relative to the experiment folder,
            // so arguments 0 and 1 are treated as names within that folder.
            var outputXmlFullPath = Path.Combine(experimentPath, options.OutputXml);
            var rawFileWithFullPath = Path.Combine(experimentPath, rawFileName);
            var append = options.Append;
            var exhaustType = options.ExhaustType;
            var exclusionWindow = options.ExclusionWindow;
            var listAccessor = new ListAccessor();
            var forceColocalization = options.AutomaticallyAddIsotopes;
            var instrumentFamily = options.InstrumentFamily;
            var supportedModel = options.SupportedModel;

            _logger?.LogInformation("experimentPath - " + experimentPath);
            _logger?.LogInformation("rawFileWithFullPath -" + rawFileWithFullPath);
            _logger?.LogInformation("outputXmlFullPath   - " + outputXmlFullPath);
            _logger?.LogInformation("append          - " + append.ToString());
            _logger?.LogInformation("exhaustType     - " + exhaustType);
            _logger?.LogInformation("exclusionWindow - " + exclusionWindow.ToString());
            _logger?.LogInformation("AutomaticallyAddIsotopes  - " + forceColocalization.ToString());
            _logger?.LogInformation("InstrumentFamily  - " + instrumentFamily);
            _logger?.LogInformation("SupportedModel  - " + supportedModel);

            _logger?.LogInformation(ReductionProcessBegin);
            // The reduction outcome is the return value of Perform; this method adds nothing
            // beyond building paths and logging the inputs.
            var processor = new ReductionProcess(_logger, rawFileWithFullPath, outputXmlFullPath, append,
                AcquireXFilterLabel, exhaustType, exclusionWindow, listAccessor, forceColocalization,
                instrumentFamily, supportedModel);
            return processor.Perform();
        }

        private bool DoSingleDataProcessing(Options options)
        {
            // Strips the extension, so "sample.raw" becomes "sample". Initialize receives both the
            // full name and this base name, and later steps use only the base name.
            var rawFileName = Path.GetFileNameWithoutExtension(options.RawFileName);
            var intensityFactor = options.IntensityFactor;
            var outputMassListXmlWithExt = options.OutputXml;
            var isInclusionMode = options.IsInclusionMode;
            var experimentPath = options.ExperimentPath;
            var preferredIons = options.SelectedPreferredIons;
            var algorithmPath = options.AlgorithmPath;
            var blockId = options.BlockId;
            var autoAdd = options.AutomaticallyAddIsotopes;
            var instrumentFamily = options.InstrumentFamily;
            var supportedModel = options.SupportedModel;
            var peakExtensionSeconds = options.PeakExtensionSeconds;
            // Seconds from the command line become minutes for the mass list, so 30 seconds gives
            // 0.5.
            var peakExtensionMinutes = peakExtensionSeconds / 60.0;

            _logger?.LogInformation("rawFileName       - " + rawFileName);
            _logger?.LogInformation("intensityFactor   - " + intensityFactor.ToString());
            _logger?.LogInformation("outputMassListXml - " + outputMassListXmlWithExt);
            _logger?.LogInformation("isInclusionMode   - " + isInclusionMode.ToString());
            _logger?.LogInformation("experimentPath    - " + experimentPath);
            _logger?.LogInformation("preferredIons     - " + preferredIons);
            _logger?.LogInformation("algorithmPath     - " + algorithmPath);
            _logger?.LogInformation("blockId           - " + blockId.ToString());
            _logger?.LogInformation("AutomaticallyAddIsotopes  - " + autoAdd.ToString());
            _logger?.LogInformation("InstrumentFamily  - " + instrumentFamily);
            _logger?.LogInformation("SupportedModel - " + supportedModel);
            _logger?.LogInformation("PeakExtensionSeconds - " + peakExtensionSeconds.ToString());
            _logger?.LogInformation("ProcessingParameters - " + options.ProcessingParameters);

            _logger?.LogInformation(LpeProcessingBegin);

            Console.WriteLine(LpeProcessingBegin);
            // The algorithm receives the whole Options object in addition to the values passed
            // explicitly below.
            var processingEngine = new Lpe.LpeAlgorithm(_logger,
                new Lpe.LunaProcessingEngine(new RegistryProvider(), _logger),
                options);

            // The steps must run in this order: Initialize produces the parameters that
            // LoadAndRunProcessing consumes, and the mass list is read only after processing has
            // run.
            var processingParams = processingEngine.Initialize(experimentPath, options.RawFileName,
                rawFileName, isInclusionMode, supportedModel);
            _logger?.LogInformation(ProcessingBegin);
            Console.WriteLine();
            processingEngine.LoadAndRunProcessing(experimentPath, processingParams,
                rawFileName);
            _logger?.LogInformation(MassListCreation);
            Console.Write(MassListCreation);
            Console.WriteLine($" for family {instrumentFamily}");

            // Its boolean result becomes this method's result and decides whether LoadAndRun
            // reports a processing error.
            var result = processingEngine.GetMassListDataTable(experimentPath, rawFileName,
                outputMassListXmlWithExt,
                intensityFactor, isInclusionMode, preferredIons, AcquireXFilterLabel, 
                instrumentFamily, peakExtensionMinutes, blockId);

            _logger?.LogInformation(ProcessingEnd);
            Console.WriteLine(ProcessingEnd);

            return result;
        }

        /// <summary>
        /// Only suppresses finalization; the engine owns nothing to release beyond the logger
        /// reference.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null for any count other than 10 or 13, and LoadAndRun treats null as failure.
        /// </summary>
        private Options ParseArguments(IList<string> args)
        {
            var argsCount = args.Count;
            if (argsCount == ReduceProcessParams)
            {
                return ParseReduceArguments(args);
            }
            if (argsCount == SingleProcessParams)
            {
                return ParseProcessArguments(args);
            }

            return null;
        }

        private Options ParseReduceArguments(IList<string> args)
        {
            var options = new Options();

            // A blank or whitespace first argument short-circuits: a placeholder Options is
            // returned without reading the other nine arguments, and ExperimentPath is left unset.
            if (string.IsNullOrEmpty(args[0]?.Trim()))
            {
                options.RawFileName = string.Empty;
                options.IntensityFactor = 0;
                options.OutputXml = string.Empty;
                options.IsInclusionMode = true;
                options.Append = false;
                return options;
            }

            options.RawFileName = args[0];
            options.OutputXml = args[1];
            options.InputXml = args[2];
            options.ExperimentPath = args[3];
            // Only the exact string "1" enables append; "0", "true" or "yes" all give false.
            options.Append = args[4] == "1";
            options.ExhaustType = args[5];
            // Parsed with the invariant culture, so "2.5" reads as 2.5 whatever the machine
            // locale.
            options.ExclusionWindow = double.Parse(args[6], CultureInfo.InvariantCulture);
            // bool.Parse accepts "True" or "false" in any case; any other text throws and is
            // caught in LoadAndRun.
            options.AutomaticallyAddIsotopes = bool.Parse(args[7]);
            options.InstrumentFamily = args[8];
            options.SupportedModel = args[9];
            return options;
        }

        private Options ParseProcessArguments(IList<string> args)
        {
            var options = new Options();

            // A blank first argument returns placeholders in inclusion mode with block 0, and the
            // remaining twelve arguments are not read.
            if (string.IsNullOrEmpty(args[0]?.Trim()))
            {
                options.RawFileName = string.Empty;
                options.OutputXml = string.Empty;
                options.IntensityFactor = 0;
                options.ExperimentPath = string.Empty;
                options.IsInclusionMode = true;
                options.SelectedPreferredIons = string.Empty;
                options.AlgorithmPath = string.Empty;
                options.BlockId = 0;

                return options;
            }

            options.RawFileName = args[0];
            options.OutputXml = args[1];
            // Convert.ToInt32 uses the current culture and throws on non-integer text such as
            // "1.5".
            options.IntensityFactor = Convert.ToInt32(args[2]);
            options.ExperimentPath = args[3];
            // Inclusion mode is set only by "1"; any other value selects exclusion.
            options.IsInclusionMode = args[4] == "1";
            options.SelectedPreferredIons = args[5];
            options.BlockId = Convert.ToInt32(args[6]);
            options.AlgorithmPath = args[7];
            options.AutomaticallyAddIsotopes = bool.Parse(args[8]);
            options.InstrumentFamily = args[9];
            options.SupportedModel = args[10];
            // Seconds are parsed here and converted to minutes in DoSingleDataProcessing.
            options.PeakExtensionSeconds = double.Parse(args[11], CultureInfo.InvariantCulture);
            options.ProcessingParameters = args[12];
            return options;
        }

        #endregion
    }
}
