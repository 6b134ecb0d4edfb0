using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimerel.Xcalibur.External.DataProcess.Lpe;
using Brimerel.Xcalibur.Service.Utilities;
using Xunit;

namespace Brimerel.Xcalibur.External.DataProcess.Tests
{
    /// <summary>
    /// The jobs run through the program's own engine start-up, against the engine stand-in that
    /// App.config names.
    /// </summary>
    public class PeakDetectionTests
    {
        /// <summary>
        /// Every experiment built here and the processor's own output carry this target label.
        /// </summary>
        private const string Label = "Xcalibur AcquireX";

        private static string WriteSample(string folder, params double[][] centroids)
        {
            // Two full scans at 2.0 and 3.0 carry the given centroids around an MS2 of 500.25. The
            // last scan at 25 minutes lies after the method's 20-minute end, and its 800.0 ion
            // appears in no expected list.
            TestFiles.WriteRaw(Path.Combine(folder, "sample.raw"), "Calcium",
                TestFiles.Method(new[] { "Experiment 1", "Start Time (min) = 1", "End Time (min) = 20" }),
                (2.0, TestFiles.FullMs, centroids),
                (2.5, TestFiles.Ms2(500.25), new[] { new[] { 200.0, 9e5 } }),
                (3.0, TestFiles.FullMs, centroids),
                (25.0, TestFiles.FullMs, new[] { new[] { 800.0, 9e5 } }));
            return folder;
        }

        /// <summary>
        /// The JSON argument sets 1000 as both list thresholds, a tolerance of 10, the Pyco
        /// template switch and the raw file names; inclusion is "1" or "0".
        /// </summary>
        private static int Detect(ListLogger logger, string folder, string inclusion, int blockId, bool pyco = false) =>
            new AlgorithmEngine(logger).LoadAndRun(new[]
            {
                "sample.raw", "list.xml", "10", folder, inclusion, "", blockId.ToString(), "", "false", "Calcium", "Calcium", "30",
                "{\"InclusionListIntensityThreshold\":1000,\"ExclusionListIntensityThreshold\":1000,\"MzTolerance\":10," +
                "\"SelectPycoTemplate\":" + pyco.ToString().ToLowerInvariant() + ",\"RawFileNames\":[\"sample.raw\"]}"
            });

        /// <summary>
        /// Reads list.xml unless another name is given.
        /// </summary>
        private static MethodModifications Read(string folder, string name = "list.xml") =>
            new ListAccessor().Deserialize(Path.Combine(folder, name));

        /// <summary>
        /// Builds a one-modification list with Order 2 for inclusion and 1 for exclusion, the same
        /// orders the processor writes.
        /// </summary>
        private static MethodModifications List(MassListType type, params double[] mzs) =>
            new MethodModifications
            {
                Modification = new[]
                {
                    new Modification
                    {
                        // Order 2 for inclusion and 1 for exclusion matches the { 2, 1 } order
                        // checked after a merge.
                        Order = type == MassListType.TargetedMassInclusion ? 2 : 1,
                        Experiment = new[]
                        {
                            new Experiment
                            {
                                TargetLabel = Label,
                                MassListFilter = new MassListFilter
                                {
                                    MassListType = type,
                                    MassList = new MassList
                                    {
                                        MassListRecord = mzs.Select(mz => new MassListRecord { MOverZ = mz, MOverZSpecified = true }).ToArray()
                                    }
                                }
                            }
                        }
                    }
                }
            };

        [Fact]
        public void InclusionBlockOneCreatesTheList()
        {
            // 300.1 at intensity 50 falls under the 1000 inclusion threshold and is absent; the
            // other two ions are kept.
            var folder = WriteSample(TestFiles.NewFolder(), new[] { 500.25, 120000.0 }, new[] { 612.3, 8000.0 }, new[] { 300.1, 50.0 });

            Assert.Equal(0, Detect(new ListLogger(), folder, "1", 1));

            var list = Read(folder);
            // A block 1 inclusion run writes no exclusion experiment, so Records returns null.
            Assert.Null(TestFiles.Records(list, MassListType.TargetedMassExclusion));
            var records = TestFiles.Records(list, MassListType.TargetedMassInclusion);
            Assert.Equal(new[] { 500.25, 612.3 }, records.Select(r => r.MOverZ));
            // The ion spans 2.0 to 3.0 minutes, widened by 30 seconds; threshold is 10 % of the apex.
            Assert.Equal((1.5, 3.5, 12000.0), (records[0].StartTime, records[0].EndTime, records[0].IntensityThreshold));
        }

        [Fact]
        public void ExclusionIsAddedToTheExistingList()
        {
            var folder = WriteSample(TestFiles.NewFolder(), new[] { 400.2, 5000.0 });
            // The existing list holds only inclusion 700.4, and the run below is an exclusion run
            // ("0").
            new ListAccessor().Serialize(folder, "list.xml", List(MassListType.TargetedMassInclusion, 700.4));

            // The run adds the detected 400.2 as exclusion and leaves the 700.4 inclusion in
            // place.
            Assert.Equal(0, Detect(new ListLogger(), folder, "0", 1));

            var list = Read(folder);
            Assert.Equal(new[] { 700.4 }, TestFiles.Records(list, MassListType.TargetedMassInclusion).Select(r => r.MOverZ));
            Assert.Equal(new[] { 400.2 }, TestFiles.Records(list, MassListType.TargetedMassExclusion).Select(r => r.MOverZ));
        }

        [Fact]
        public void LaterBlockWritesANewListFromItsResultAndTheExclusionResult()
        {
            var folder = WriteSample(TestFiles.NewFolder(), new[] { 612.3, 8000.0 });
            // Block 2 combines this exclusion result with its own detection and drops 700.4 from
            // the old list.
            new ListAccessor().Serialize(folder, "LPEExclusionOutput.xml", List(MassListType.TargetedMassExclusion, 400.2));
            new ListAccessor().Serialize(folder, "list.xml", List(MassListType.TargetedMassInclusion, 700.4));

            Assert.Equal(0, Detect(new ListLogger(), folder, "1", 2));

            var list = Read(folder);
            Assert.Equal(new[] { 612.3 }, TestFiles.Records(list, MassListType.TargetedMassInclusion).Select(r => r.MOverZ));
            Assert.Equal(new[] { 400.2 }, TestFiles.Records(list, MassListType.TargetedMassExclusion).Select(r => r.MOverZ));
            // This run's inclusion result is kept under a name that carries the block id.
            Assert.True(File.Exists(Path.Combine(folder, "LPEInclusionOutput2.xml")));
        }

        [Fact]
        public void PycoTemplateWithNoIonsIsRefused()
        {
            // The only ion, at 900, is under the 1000 threshold, so the Pyco run has no ions to
            // list.
            var folder = WriteSample(TestFiles.NewFolder(), new[] { 500.25, 900.0 });
            var logger = new ListLogger();

            // A Pyco run with no ions returns -1 after logging the template name. It leaves
            // NCDInclusionOutput1.xml behind but never writes list.xml.
            Assert.Equal(-1, Detect(logger, folder, "1", 1, pyco: true));

            Assert.Contains("TemplateName is acquirex-sample-inclusion-list-pyco", logger.Lines);
            Assert.True(File.Exists(Path.Combine(folder, "NCDInclusionOutput1.xml")));
            Assert.False(File.Exists(Path.Combine(folder, "list.xml")));
        }

        private class RegistryPort : IRegistryProvider
        {
            public (string installationPath, string listeningPort) GetLpeInfo() => (null, "53118");
        }

        [Fact]
        public void EngineOnTheRegistryPortServesTwoRunsOfOneInstance()
        {
            var folder = WriteSample(TestFiles.NewFolder(), new[] { 500.25, 120000.0 });
            var logger = new ListLogger();
            // One engine instance serves both runs below.
            var engine = new LunaProcessingEngine(new RegistryPort(), logger);
            // The engine stand-in listens where the registry says, not on the App.config address.
            Environment.SetEnvironmentVariable("URLS", "http://localhost:53118");
            try
            {
                foreach (var output in new[] { "first.xml", "second.xml" })
                {
                    engine.ExecuteOneInclusionAnalysis(new EngineParametersInclusion
                    {
                        RawFileFullPaths = new List<string> { Path.Combine(folder, "sample.raw") },
                        EndTime = 30,
                        OutputFileFullPath = Path.Combine(folder, output),
                        FragmentationThreshold = 10
                    });
                    // Each run must write its own output file before the next run starts.
                    Assert.True(File.Exists(Path.Combine(folder, output)));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("URLS", null);
            }
            // Both runs ended on the hub's notice, not on the monitor's minute poll.
            Assert.Equal(2, logger.Lines.Count(line => line.StartsWith("Processing of job")));
        }

        [Fact]
        public void ResultProcessorReplacesOnlyItsTypeAndNeedsRecords()
        {
            var folder = TestFiles.NewFolder();
            var accessor = new ListAccessor();
            var existing = List(MassListType.TargetedMassInclusion, 700.4);
            existing.Modification = existing.Modification.Concat(List(MassListType.TargetedMassExclusion, 400.2).Modification).ToArray();
            accessor.Serialize(folder, "list.xml", existing);
            accessor.Serialize(folder, "result.xml", List(MassListType.TargetedMassInclusion, 612.3));
            accessor.Serialize(folder, "empty.xml", List(MassListType.TargetedMassInclusion));
            // The processor writes experiments under Label, the same label the lists built by List
            // use.
            var processor = new LpeResultProcessor(Label, accessor, new ListLogger());

            // A missing result file and a result with no records both answer false and leave
            // list.xml as it was.
            Assert.False(processor.MergeOrGenerateMassList(LpeResultProcessor.ModificationType.Inclusion,
                Path.Combine(folder, "missing.xml"), folder, "list.xml", "Calcium"));
            Assert.False(processor.MergeOrGenerateMassList(LpeResultProcessor.ModificationType.Inclusion,
                Path.Combine(folder, "empty.xml"), folder, "list.xml", "Calcium"));
            Assert.Equal(new[] { 700.4 }, TestFiles.Records(Read(folder), MassListType.TargetedMassInclusion).Select(r => r.MOverZ));

            // A result with records replaces only the inclusion part: 700.4 becomes 612.3, the
            // 400.2 exclusion stays, and the orders are 2 then 1.
            Assert.True(processor.MergeOrGenerateMassList(LpeResultProcessor.ModificationType.Inclusion,
                Path.Combine(folder, "result.xml"), folder, "list.xml", "Calcium"));
            var list = Read(folder);
            Assert.Equal(new[] { 612.3 }, TestFiles.Records(list, MassListType.TargetedMassInclusion).Select(r => r.MOverZ));
            Assert.Equal(new[] { 400.2 }, TestFiles.Records(list, MassListType.TargetedMassExclusion).Select(r => r.MOverZ));
            Assert.Equal(new[] { 2, 1 }, list.Modification.Select(m => m.Order));
        }
    }
}
