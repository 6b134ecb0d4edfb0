/*
 * Holds fixed user-facing messages for failed data processing: each starts with the same prefix
 * and a newline, then names the missing reference-sample ions or gives general advice.
 */
namespace Brimerel.Xcalibur.External.DataProcess.Constants
{
    internal static class ErrorStrings
    {
        public const string ExclusionError =
            "Data processing error. \nNo background ions were detected in the exclusion reference sample. Check the experiment design and resubmit.";

        public const string
            InclusionError =
                "Data processing error. \nNo component ions were detected in the inclusion reference sample. Check the experiment design and resubmit.";

        public const string GenericProcessError =
            "Data processing error. \nCheck the experiment design and resubmit.";
    }
}
