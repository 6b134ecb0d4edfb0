using System.Collections.Generic;

namespace Brimerel.Xcalibur.External.DataProcess.Ions
{
    /// <summary>
    /// Turns the preferred ions into the queries that count and read their peaks.
    /// </summary>
    internal interface IPreferredIons
    {
        List<string> CreateFormattedSearchArray(PreferredIons.SearchType searchType, PreferredIons.SearchExecute searchExecute);
    }
}
