/*
 * Turns engine result XML into a mass list file that holds one inclusion slot and one exclusion
 * slot. Each result is deserialized through IListAccessor, and the charge flag and compound name
 * of every record are cleared. For each wanted type, the first experiment whose mass list type
 * matches is wrapped in a new Modification carrying the filter label. The two-slot array is
 * indexed by ModificationType, and the result is then merged into an existing list, written as a
 * new file, or, for block runs, built from both result files together.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.External.DataProcess.Interface;

namespace Brimerel.Xcalibur.External.DataProcess.Lpe
{
    public class LpeResultProcessor
    {
        private readonly string _filterLabel;
        private readonly IListAccessor _listAccessor;
        private readonly ILogger _logger;
        /// <summary>
        /// These Order values are stored in each Modification and differ from the slot index:
        /// inclusion sits at index 0 with Order 2, and exclusion sits at index 1 with Order 1.
        /// </summary>
        private const int OrderInclusion = 2;
        private const int OrderExclusion = 1;
        private const int FirstExperiment = 0;

        /// <summary>
        /// The enum values are used as indexes into the array from CreateNewModificationArray, so
        /// their order must match that array.
        /// </summary>
        public enum ModificationType
        {
            Inclusion,
            Exclusion
        };

        public LpeResultProcessor(string filterLabel, IListAccessor listAccessor, ILogger logger)
        {
            _filterLabel = filterLabel;
            _listAccessor = listAccessor;
            _logger = logger;
        }

        /// <summary>
        /// Either file may be absent, in which case its slot keeps an empty Modification. The file
        /// is always written, and the method always returns true.
        /// </summary>
        public bool GenerateMassListFromResultFiles(string resultInclusionXmlFile, string resultExclusionXmlFile, string experimentPath, string massListXml, string family)
        {
            _logger.LogInformation("GenerateMassListFromResultFiles: " + resultInclusionXmlFile + ", " + resultExclusionXmlFile);
            MethodModifications methodModificationExclusion = GetMethodModificationsFromFile(resultExclusionXmlFile);
            MethodModifications methodModificationInclusion = GetMethodModificationsFromFile(resultInclusionXmlFile);
            return CreateMassList(methodModificationExclusion, methodModificationInclusion, experimentPath, massListXml, family);
        }

        /// <summary>
        /// Returns false when the result file is missing or holds no records of the wanted type; in
        /// both cases nothing is written. Otherwise the result goes into the existing list, or a
        /// new file is created.
        /// </summary>
        public bool MergeOrGenerateMassList(ModificationType modificationType, string resultXmlFile, string experimentPath, string massListXml, string family)
        {
            if (!File.Exists(resultXmlFile))
            {
                _logger.LogError("LPE result xml file " + resultXmlFile + " not found");
                return false;
            }

            var methodModificationsNew = _listAccessor.Deserialize(resultXmlFile);
            AdjustMassListRecord(methodModificationsNew);
            // A merge is attempted only when both names are non-blank and the combined path
            // exists.
            if (!string.IsNullOrWhiteSpace(experimentPath) && !string.IsNullOrWhiteSpace(massListXml) && 
                File.Exists(Path.Combine(experimentPath, massListXml)))
            {
                var methodModifications = _listAccessor.Deserialize(Path.Combine(experimentPath, massListXml));
                return AddMassList(modificationType, experimentPath, massListXml, methodModifications, methodModificationsNew);
            }

            return CreateMassList(modificationType, experimentPath, massListXml, family, methodModificationsNew);
        }

        /// <summary>
        /// Walks every modification and experiment and skips any whose lists are null, so a partial
        /// result does not fail here.
        /// </summary>
        private void AdjustMassListRecord(MethodModifications methodModification)
        {
            if (methodModification?.Modification == null)
            {
                return;
            }
            foreach (var modification in methodModification.Modification)
            {
                if (modification.Experiment == null)
                {
                    continue;
                }

                foreach (var experiment in modification.Experiment)
                {
                    if (experiment.MassListFilter.MassList?.MassListRecord == null)
                    {
                        continue;
                    }

                    foreach (var massListRecord in experiment.MassListFilter.MassList.MassListRecord)
                    {
                        // The written list therefore carries no charge state or compound name from
                        // the engine result.
                        massListRecord.ZSpecified = false;
                        massListRecord.CompoundName = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the existing modifications into a fresh two-slot array, then overwrites the
        /// slot for the new type. For example, if an existing exclusion list receives a new
        /// inclusion result, the old exclusion experiments stay in slot 1 and slot 0 is replaced.
        /// </summary>
        private bool AddMassList(ModificationType modificationType,
            string experimentPath,
            string massListXml, 
            MethodModifications methodModification,
            MethodModifications methodModificationNew)
        {
            // This check runs before the existing list is examined, so a result with no matching
            // records returns false and leaves the file untouched.
            var modification = CreateModification(methodModificationNew, modificationType);
            if (modification == null)
            {
                _logger.LogError("LpeResultProcessor.AddMassList - no new modification list");
                return false;
            }

            if (methodModification == null)
            {
                _logger.LogError("LpeResultProcessor.AddMassList - existing method modification is null");
                return false;
            }

            var newModification = CreateNewModificationArray();
            if (methodModification.Modification == null || methodModification.Modification.Length == 0)
            {
                methodModification.Modification = newModification;
            }
            else if (methodModification.Modification.Length != 0)
            {
                foreach (var oldModification in methodModification.Modification)
                {
                    // Old modifications are sorted by their experiments' type. Their Order values
                    // are dropped, and the fresh array's Order values are used instead.
                    PutInModificationArray(newModification, oldModification.Experiment);
                }

                methodModification.Modification = newModification;
            }

            methodModification.Modification[(int)modificationType] = modification;
            _listAccessor.Serialize(Path.Combine(experimentPath, massListXml), methodModification, _logger);
            return true;
        }

        /// <summary>
        /// The type of the first experiment decides the slot for the whole array. Arrays of any
        /// other type are discarded.
        /// </summary>
        private void PutInModificationArray(Modification[] modifications, Experiment[] experiment)
        {
            if (experiment == null || experiment.Length == 0)
            {
                return;
            }
            if (experiment[FirstExperiment].MassListFilter.MassListType == MassListType.TargetedMassExclusion)
            {
                modifications[(int)ModificationType.Exclusion].Experiment = experiment;
            }
            else if (experiment[FirstExperiment].MassListFilter.MassListType == MassListType.TargetedMassInclusion)
            {
                modifications[(int)ModificationType.Inclusion].Experiment = experiment;
            }
        }

        /// <summary>
        /// A new array is built on each call, because callers overwrite its slots.
        /// </summary>
        private Modification[] CreateNewModificationArray()
        {
            return new[]
            {
                new Modification
                {
                    Order = OrderInclusion
                },
                new Modification
                { 
                    Order = OrderExclusion
                },
            };	
        }   

        /// <summary>
        /// Writes a new list in which only the slot for the given type has content; the other slot
        /// holds an empty Modification with just its Order. Returns false and writes nothing when
        /// the result has no matching records.
        /// </summary>
        private bool CreateMassList(ModificationType modificationType, string experimentPath, string massListXml, string family, 
            MethodModifications methodModificationNew)
        {
            var methodModification = new MethodModifications();
            methodModification.Family = family;
            var modification = CreateModification(methodModificationNew, modificationType);
            if (modification == null)
            {
                return false;
            }

            methodModification.Modification = CreateNewModificationArray();
            methodModification.Modification[(int)modificationType] = modification;
            _listAccessor.Serialize(experimentPath, massListXml, methodModification);
            return true;
        }

        /// <summary>
        /// Writes the file even when both inputs are null, leaving both slots empty.
        /// </summary>
        private bool CreateMassList(MethodModifications methodModificationExclusion, MethodModifications methodModificationInclusion,
            string experimentPath, string massListXml, string family)
        {
            var methodModification = new MethodModifications();
            methodModification.Family = family;
            methodModification.Modification = CreateNewModificationArray();
            if (methodModificationExclusion != null)
            {
                SetModification(methodModification, methodModificationExclusion, ModificationType.Exclusion);
            }

            if (methodModificationInclusion != null)
            {
                SetModification(methodModification, methodModificationInclusion, ModificationType.Inclusion);
            }

            _listAccessor.Serialize(experimentPath, massListXml, methodModification);
            return true;
        }

        private void SetModification(MethodModifications methodModificationDest, MethodModifications methodModificationSource,
            ModificationType modificationType)
        {
            var modification = CreateModification(methodModificationSource, modificationType);
            if (modification != null)
            {
                methodModificationDest.Modification[(int)modificationType] = modification;
            }
        }

        /// <summary>
        /// Returns null when the path is null or the file does not exist, and clears records from a
        /// loaded result.
        /// </summary>
        private MethodModifications GetMethodModificationsFromFile(string resultXmlFile)
        {
            MethodModifications methodModification = null;
            if (resultXmlFile != null && File.Exists(resultXmlFile))
            {
                methodModification = _listAccessor.Deserialize(resultXmlFile);
                AdjustMassListRecord(methodModification);
            }

            return methodModification;
        }

        /// <summary>
        /// Wraps the matching mass list filter in a single experiment labelled with the filter
        /// label. Returns null when no filter is found or it has no records, and callers treat null
        /// as "nothing to write".
        /// </summary>
        private Modification CreateModification(MethodModifications methodModification, ModificationType modificationType)
        {
            var modification = new Modification();
            var experiment = new Experiment
            {
                TargetLabel = _filterLabel,
                MassListFilter = GetMassListFilter(methodModification, modificationType),
            };
            // For example, a filter whose record array is empty yields null, just like a missing
            // filter.
            if (experiment.MassListFilter?.MassList == null  || experiment.MassListFilter.MassList.MassListRecord == null || experiment.MassListFilter.MassList.MassListRecord.Length == 0)
            {
                return null;
            }

            modification.Experiment = new Experiment[1];
            modification.Experiment[FirstExperiment] = experiment;
            modification.Order = modificationType == ModificationType.Inclusion? OrderInclusion : OrderExclusion;
            return modification;
        }

        private MassListFilter GetMassListFilter(MethodModifications methodModification, ModificationType modificationType)
        {
            if (methodModification == null)
            {
                _logger.LogError("LpeResultProcessor.GetMassListFilter - methodModification is null");
                return null;
            }

            if (methodModification.Modification == null)
            {
                _logger.LogError("LpeResultProcessor.GetMassListFilter - methodModification.Modification is null");
                return null;
            }

            // Modifications and experiments are searched in order, and the first match wins; any
            // later experiments of the same type are ignored.
            foreach (var modification in methodModification.Modification)
            {
                if (modification.Experiment != null)
                {
                    foreach (var experiment in modification.Experiment)
                    {
                        if (IsMassListTypeLookingFor(modificationType, experiment.MassListFilter.MassListType))
                        {
                            return experiment.MassListFilter;
                        }
                    }
                }
            }

            _logger.LogError("LpeResultProcessor.GetMassListFilter - cannot Find ModificationType " + modificationType);
            return null;
        }

        /// <summary>
        /// Exclusion maps to TargetedMassExclusion, and any other value maps to
        /// TargetedMassInclusion.
        /// </summary>
        private static bool IsMassListTypeLookingFor(ModificationType modificationTypeLookingFor, MassListType massListType)
        {
            var massListTypeLookingFor = modificationTypeLookingFor == ModificationType.Exclusion
                ? MassListType.TargetedMassExclusion
                : MassListType.TargetedMassInclusion;
            return massListType == massListTypeLookingFor;
        }
    }
}
