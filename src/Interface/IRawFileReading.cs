/*
 * Declares one call, GetRawInfo, which returns a RawInfo for a supportedModel string.
 */
namespace Brimerel.Xcalibur.External.DataProcess.Interface
{
    internal interface IRawFileReading
    {
        RawInfo GetRawInfo(string supportedModel);
    }
}
