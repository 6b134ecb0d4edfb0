/*
 * Builds method modifications that attach targeted inclusion and exclusion mass lists to the
 * experiment with the given filter label. The public CreateModifications first makes a
 * MethodModifications for the family with two slots: inclusion at index 0 with Order 2, and
 * exclusion at index 1 with Order 1. It then replaces each slot with a modification holding one
 * experiment whose mass list filter wraps the given records. The two built mass lists are kept as
 * properties.
 */
namespace Brimerel.Xcalibur.External.DataProcess
{
    class ReductionModifications
    {
        private readonly string _filterLabel;
        public MethodModifications MethodModifications { get; private set; }
        public MassList InclusionMassList { get; private set; }
        public MassList ExclusionMassList { get; private set; }

        public bool HasInclusionMassList
        {
            get
            {
                // False before CreateModifications has run, and also when the inclusion records
                // passed in were null.
                return InclusionMassList?.MassListRecord != null;
            }
        }

        public ReductionModifications(string filterLabel)
        {
            _filterLabel = filterLabel;
        }


        public void CreateModifications(MassListRecord[] inclusionMassListRecords, MassListRecord[] exclusionMassListRecords, string family)
        {

            CreateModifications(family);
            CreateModifications(inclusionMassListRecords, true);
            CreateModifications(exclusionMassListRecords, false);
        }

        /// <summary>
        /// Must run before the list overloads, which write into the two-element array made here.
        /// </summary>
        private void CreateModifications(string family)
        {
            MethodModifications = new MethodModifications { Family = family };
            var inclusionModification = new Modification() { Order = 2 };
            var exclusionModification = new Modification() { Order = 1 };
            
            MethodModifications.Modification = new Modification[2];
            MethodModifications.Modification[0] = inclusionModification;
            MethodModifications.Modification[1] = exclusionModification;
        }

        private void CreateModifications(MassListRecord[] massListRecords, bool doInclusion)
        {

            var modification = new Modification();

            var experiment = new Experiment { TargetLabel = _filterLabel, MassListFilter = GetMassListFilterObject(doInclusion, massListRecords) };

            modification.Experiment =  new Experiment[1];

            // The order and index must match the placeholder set up for the same kind in the
            // family overload, since this overwrites that slot.
            int modificationOrder = doInclusion ? 2 : 1;
            int index = doInclusion ? 0 : 1;

            modification.Experiment[0] = experiment;
            modification.Order = modificationOrder;
            MethodModifications.Modification[index] = modification;

            if (doInclusion)
            {
                InclusionMassList = experiment.MassListFilter.MassList;
            }
            else
            {
                ExclusionMassList = experiment.MassListFilter.MassList;
            }
        }

        private MassListFilter GetMassListFilterObject(bool doInclusion, MassListRecord[] massListRecords)
        {
            // Above and Append are always false; only the list type depends on doInclusion.
            return new MassListFilter
            {
                Above = false,
                MassListType = doInclusion ? MassListType.TargetedMassInclusion : MassListType.TargetedMassExclusion,
                MassList = new MassList { Append = false, MassListRecord = massListRecords }
            };
        }
    }
}
