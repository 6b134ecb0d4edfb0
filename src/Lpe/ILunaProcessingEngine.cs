/*
 * Declares running one inclusion or one exclusion analysis, each with its own parameter type.
 */
namespace Brimerel.Xcalibur.External.DataProcess.Lpe
{
    public interface ILunaProcessingEngine
    {
        void ExecuteOneInclusionAnalysis(EngineParametersInclusion engineParameters);
        void ExecuteOneExclusionAnalysis(EngineParametersExclusion engineParameters);
    }
}
