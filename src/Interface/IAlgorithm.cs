/*
 * Declares the internal contract for a processing algorithm: set it up from experiment, raw-file
 * and mode arguments, run processing, then build a mass list for one block.
 */
namespace Brimerel.Xcalibur.External.DataProcess.Interface
{
    internal interface IAlgorithm
    {
        string Initialize(string experimentNameFolder, string rawFileNameWithExtension
            , string rawFileNameWithoutExtension, bool isInclusionMode, string supportedModel);

        /// <summary>
        /// Callers may leave out the raw-file name, which then defaults to an empty string.
        /// </summary>
        void LoadAndRunProcessing(string ceExperimentFolder, string optionPath
            , string rawFileNameWithoutExtension = "");

        bool GetMassListDataTable(string experimentPath, string rawFileName, string massListXml
            , double intensityMagnifier, bool isInclusionMode, string selectedPreferredIons
            , string filterLabel, string family, double peakExtensionMinutes, int blockId);
    }
}
