/*
 * Parses a semicolon-separated preferred-ion string once, at construction, into three lists of ion
 * and charge pairs, then turns a chosen list into SQL query texts on a Peaks table. An entry with
 * a charge after its last "]" adds an exact "A0" key and a "%" wildcard key. An entry with no "]"
 * adds one "%A0" key. CreateFormattedSearchArray picks the list and the operator, and its helper
 * builds one query per list entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brimerel.Xcalibur.External.DataProcess.Ions
{
    internal class PreferredIons : IPreferredIons
    {
        /// <summary>
        /// Values start at 1, so the default 0 reaches the fallback in CreateFormattedSearchArray.
        /// </summary>
        public enum SearchType
        {
            A0Ions = 1,
            AllIons,
            AnyA0Ions
        }

        /// <summary>
        /// Scalar yields count(*) queries, and every other value yields select * queries.
        /// </summary>
        public enum SearchExecute
        {
            Scalar = 1,
            Reader
        }

        #region Fields

        private readonly string _preferredIons;

        #endregion

        #region Constructor

        public PreferredIons(string preferredIons)
        {
            // The lists must exist before ConvertToCollection fills them, and a null string makes
            // Split throw.
            _preferredIons = preferredIons;
            IonCollectionA0 = new List<IIonWithCharge>();
            IonCollectionAll = new List<IIonWithCharge>();
            IonCollectionAnyA0 = new List<IIonWithCharge>();
            ConvertToCollection();
        }

        #endregion

        #region Private properties

        private IList<IIonWithCharge> IonCollectionA0 { get; }
        private IList<IIonWithCharge> IonCollectionAll { get; }
        private IList<IIonWithCharge> IonCollectionAnyA0 { get; }

        #endregion

        #region Private methods

        private void ConvertToCollection()
        {
            foreach (string ion in _preferredIons.Split(new[] { ";" }, StringSplitOptions.None))
            {
                string thisIon = ion.Trim();
                int lastBracketIndex = thisIon.LastIndexOf("]", StringComparison.Ordinal);
                int lastIonIndex = lastBracketIndex + 1;
                // For "[M+H]2" the last "]" is at 4, giving the key "[M+H]" and the charge text
                // "2". An entry ending in "]" is skipped, and one with no "]", an empty entry
                // included, takes the else branch.
                if (lastIonIndex > 0 && lastIonIndex < thisIon.Length)
                {
                    string chargeText = thisIon.Substring(lastIonIndex);
                    string ionKey = thisIon.Substring(0, lastIonIndex);
                    // Non-numeric charge text throws FormatException, and the sign is dropped, so
                    // -2 becomes 2.
                    int charge = Math.Abs(Convert.ToInt32(chargeText));

                    IonCollectionA0.Add(new IonWithCharge(ionKey + "A0", charge));
                    IonCollectionAll.Add(new IonWithCharge(ionKey + "%", charge));
                }
                else if (lastIonIndex == 0)
                {
                    IonCollectionAnyA0.Add(new IonWithCharge("%A0"));
                }
            }
        }

        public List<string> CreateFormattedSearchArray(SearchType searchType, SearchExecute searchExecute)
        {
            switch (searchType)
            {
                case SearchType.A0Ions:
                    return CreateFormattedSearchArrayForIonCollection(IonCollectionA0, "=", searchExecute);

                case SearchType.AllIons:
                    return CreateFormattedSearchArrayForIonCollection(IonCollectionAll, "like", searchExecute);

                case SearchType.AnyA0Ions:
                    return CreateFormattedSearchArrayForIonCollection(IonCollectionAnyA0, "like", searchExecute);
            }

            // Undefined enum values fall back to exact matching on the A0 list.
            return CreateFormattedSearchArrayForIonCollection(IonCollectionA0, "=", searchExecute);
        }

        private List<string> CreateFormattedSearchArrayForIonCollection(
            IList<IIonWithCharge> ionCollection, string likeOrEqual, SearchExecute searchExecute)
        {
            string baseQuery = searchExecute == SearchExecute.Scalar
                ? "select count(*) from Peaks{0}"
                : "select * from Peaks{0}";
            var query = new List<string>();

            foreach (IIonWithCharge ion in ionCollection)
            {
                var searchWhere = new StringBuilder();
                // Start where statement
                string escapedIon = ion.Ion == null ? null : ion.Ion.Replace("'", "''");
                searchWhere.Append(" where Adduct " + likeOrEqual + " '" + escapedIon + "'");

                if (ion.Charge != 0)
                {
                    searchWhere.Append(string.Format(" AND Charge = '{0}'", ion.Charge));
                }

                // Close where and add to search array.
                string processedQuery = string.Format(baseQuery, searchWhere);
                query.Add(processedQuery);
            }

            return query;
        }

        #endregion
    }
}
