/*
 * Tests the reduction run, the 10-argument form of AlgorithmEngine.LoadAndRun, and the method
 * parsing behind it. Reduce writes a raw file whose instrument method text holds inclusion and
 * exclusion tables and whose MS2 scans carry the given precursors. It then runs the engine and
 * reads back out.xml, or null if nothing was written. ByInclusion moves targets matched within the
 * method's tolerance from inclusion to exclusion and excludes the unmatched precursors. ByFragment
 * keeps inclusion and excludes every precursor at its measured m/z. The last tests call
 * RawMethodReader and MassLimits directly.
 */
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using Xunit;

namespace Brimerel.Xcalibur.External.DataProcess.Tests
{
    public class ReductionTests
    {
        /// <summary>
        /// The raw file's method and the run's last argument both use this name.
        /// </summary>
        private const string Model = "Calcium";

        /// <summary>
        /// Joins heading, tolerance lines, table header, rows and end marker with single CRLFs,
        /// since a blank line would start a new section in TestFiles.Method.
        /// </summary>
        private static string InclusionSection(string[] toleranceLines, params string[] rows) =>
            string.Join("\r\n", new[] { "Filter TargetedInclusionMassList" }.Concat(toleranceLines)
                .Concat(new[] { "Mass List Table", "CompoundName|m/z|z|t start (min)|t stop (min)|Threshold" })
                .Concat(rows).Concat(new[] { "End Mass List Table" }));

        /// <summary>
        /// An existing exclusion table with one row, 400.1 from 0 to 30 minutes, and no tolerance
        /// lines.
        /// </summary>
        private const string ExclusionSection =
            "Filter TargetedExclusionMassList\r\nMass List Table\r\nm/z|t start (min)|t stop (min)\r\n400.1|0|30\r\nEnd Mass List Table";

        /// <summary>
        /// Equal low and high limits of 10 ppm, which is 0.005 at m/z 500.
        /// </summary>
        private static readonly string[] Ppm10 = { "Mass Tolerance = ppm", "Mass Tolerance Low = 10", "Mass Tolerance High = 10" };

        /// <summary>
        /// Writes an acquired raw file whose method holds the sections and whose ms2 scans have the
        /// given precursors, runs the reduction and reads back the written list.
        /// </summary>
        private static (int Result, MethodModifications List) Reduce(string exhaustType, string isotopes, string methodText,
            params (double Rt, double Mz)[] precursors)
        {
            var folder = TestFiles.NewFolder();
            // Each precursor becomes an MS2 scan at its retention time with no centroids.
            TestFiles.WriteRaw(Path.Combine(folder, "acquired.raw"), Model, methodText,
                precursors.Select(p => (p.Rt, TestFiles.Ms2(p.Mz), new double[0][])).ToArray());
            var result = new AlgorithmEngine(new ListLogger()).LoadAndRun(new[]
            {
                "acquired.raw", "out.xml", "in.xml", folder, "1", exhaustType, "30", isotopes, "Family", Model
            });
            var output = Path.Combine(folder, "out.xml");
            // The list is null when the run wrote no output.
            return (result, File.Exists(output) ? new ListAccessor().Deserialize(output) : null);
        }

        [Fact]
        public void ByInclusionMovesMatchedTargetsAndExcludesOtherPrecursors()
        {
            var method = TestFiles.Method(new[] { InclusionSection(Ppm10, "A|500.25|1|1.0|5.0|10000", "B|700.4|1|10.0|12.0|30000") },
                new[] { ExclusionSection });

            // 500.254 is 0.004 from target A, inside 0.005, so A is matched; 612.3 matches no
            // target and is scanned twice.
            var (result, list) = Reduce("ByInclusion", "true", method, (2.5, 500.254), (8.0, 612.3), (8.1, 612.3));

            Assert.Equal(0, result);
            var inclusion = TestFiles.Records(list, MassListType.TargetedMassInclusion);
            // Matched A leaves the inclusion list and unmatched B stays.
            Assert.Equal(new[] { 700.4 }, inclusion.Select(r => r.MOverZ));
            var exclusion = TestFiles.Records(list, MassListType.TargetedMassExclusion);
            // With isotopes on, each added mass is followed by +1.00336 and +2.00672 (500.25 gives
            // 501.25336 and 502.25672), while the existing 400.1 gets none.
            Assert.Equal(new[] { 400.1, 500.25, 501.25336, 502.25672, 612.3, 613.30336, 614.30672 },
                exclusion.Select(r => r.MOverZ), new ToleranceComparer());
            // Every added record, but not the copied 400.1, has a 1e20 threshold.
            Assert.All(exclusion.Skip(1), r => Assert.Equal(1e20, r.IntensityThreshold));
            // A matched target is excluded at its table m/z and table window, not at the
            // precursor's.
            Assert.Equal((1.0, 5.0), (exclusion[1].StartTime, exclusion[1].EndTime));
            // The two scans of 612.3 are merged into one window centred on each retention time.
            Assert.Equal(7.75, exclusion[4].StartTime, 6);
            Assert.Equal(8.35, exclusion[4].EndTime, 6);
            // The second modification, the exclusion one, is written with Append set.
            Assert.True(list.Modification[1].Experiment[0].MassListFilter.MassList.Append);
        }

        [Fact]
        public void ByFragmentKeepsInclusionAndExcludesEveryPrecursor()
        {
            var method = TestFiles.Method(new[] { InclusionSection(Ppm10, "A|500.25|1|1.0|5.0|10000", "B|700.4|1|10.0|12.0|30000") },
                new[] { ExclusionSection });

            // With isotopes off, each precursor is excluded once at its measured m/z, and both
            // inclusion targets stay.
            var (result, list) = Reduce("ByFragment", "false", method, (2.5, 500.254), (8.0, 612.3));

            Assert.Equal(0, result);
            Assert.Equal(new[] { 500.25, 700.4 }, TestFiles.Records(list, MassListType.TargetedMassInclusion).Select(r => r.MOverZ));
            var exclusion = TestFiles.Records(list, MassListType.TargetedMassExclusion);
            Assert.Equal(new[] { 400.1, 500.254, 612.3 }, exclusion.Select(r => r.MOverZ));
            // The precursor at 2.5 gives 2.25 to 2.75, the same quarter minute either side.
            Assert.Equal(2.25, exclusion[1].StartTime, 6);
            Assert.Equal(2.75, exclusion[1].EndTime, 6);
        }

        [Fact]
        public void RefusesMethodWithoutInclusionListAndUnknownExhaustType()
        {
            var noInclusion = TestFiles.Method(new[] { ExclusionSection });
            // A method with no inclusion section returns -1.
            Assert.Equal(-1, Reduce("ByInclusion", "false", noInclusion, (2.5, 500.254)).Result);

            var method = TestFiles.Method(new[] { InclusionSection(Ppm10, "A|500.25|1|1.0|5.0|10000") });
            // An exhaust type other than ByInclusion or ByFragment returns -1.
            Assert.Equal(-1, Reduce("ByMass", "false", method, (2.5, 500.254)).Result);
        }

        [Theory]
        // 10 ppm is 0.005 at m/z 500 and 0.006 at m/z 600.
        [InlineData("ppm", "10", 500.0049, 600.0061)]
        // 0.01 m/z is the same at every mass.
        [InlineData("mz", "0.01", 499.9901, 600.0101)]
        public void MatchesPrecursorsUpToTheToleranceEdge(string unit, string limit, double inside, double outside)
        {
            // Low and high limits are equal, so the test checks symmetric edges.
            var tolerance = new[] { "Mass Tolerance = " + unit, "Mass Tolerance Low = " + limit, "Mass Tolerance High = " + limit };
            var method = TestFiles.Method(new[] { InclusionSection(tolerance, "A|500.0|1|1.0|5.0|10000", "B|600.0|1|1.0|5.0|10000") });

            // The inside precursor, just under the limit, matches A, while the outside one, just
            // over it, misses B.
            var (_, list) = Reduce("ByInclusion", "false", method, (2.0, inside), (3.0, outside));

            Assert.Equal(new[] { 600.0 }, TestFiles.Records(list, MassListType.TargetedMassInclusion).Select(r => r.MOverZ));
            // There is no existing exclusion section, so the matched 500.0 is the first exclusion
            // record.
            Assert.Equal(500.0, TestFiles.Records(list, MassListType.TargetedMassExclusion)[0].MOverZ);
        }

        [Fact]
        public void RawMethodReaderParsesTablesTolerancesTimesAndPolarity()
        {
            // Three sections: an experiment with only a start time, a scan section with its
            // polarity, and an inclusion table with absolute m/z tolerances and extra columns.
            var reader = new RawMethodReader(TestFiles.Method(
                new[] { "Experiment 1", "Start Time (min) = 1.5" },
                new[] { "Scan MasterScan", "Polarity = Negative" },
                new[]
                {
                    "Filter TargetedInclusionMassList", "Mass Tolerance = mz", "Mass Tolerance Low = 0.02", "Mass Tolerance High = 0.03",
                    "Mass List Table",
                    "CompoundName|Formula|AdductPositive|m/z|M|z range|z|t start (min)|t stop (min)|Threshold|Other",
                    "caffeine|C8H10N4O2|[M+H]+|195.0877|194.0804|1 - 3|1|2|4|5000|x",
                    "End Mass List Table"
                }));

            // Columns are read by header name, so "Other" is passed over and "1 - 3" in z range
            // gives first charge 1 and last charge 3.
            var record = Assert.Single(reader.GetMassListRecords(true));
            Assert.Equal(("caffeine", "C8H10N4O2", "[M+H]+"), (record.CompoundName, record.Formula, record.AdductPositive));
            Assert.Equal((195.0877, 194.0804, 1.0, 3.0, 1.0), (record.MOverZ, record.Mass, record.FirstCharge, record.LastCharge, record.Z));
            Assert.Equal((2.0, 4.0, 5000.0), (record.StartTime, record.EndTime, record.IntensityThreshold));
            Assert.True(record.MOverZSpecified && record.MassSpecified && record.ZSpecified && record.IntensityThresholdSpecified);
            // With no exclusion section the reader returns null rather than an empty array.
            Assert.Null(reader.GetMassListRecords(false));
            // A table set apart from its heading by a blank line leaves the heading's section without one.
            Assert.Null(new RawMethodReader(TestFiles.Method(new[] { "Filter TargetedInclusionMassList", "Mass List Table" },
                new[] { "m/z", "500.25", "End Mass List Table" })).GetMassListRecords(true));

            // An m/z tolerance is the same at any mass, so mass 1000 gives the table's 0.02 and
            // 0.03.
            var tolerance = reader.GetMassToleranceSetting(true);
            Assert.Equal(0.02, tolerance.GetLowToleranceAtMass(1000), 9);
            Assert.Equal(0.03, tolerance.GetHighToleranceAtMass(1000), 9);
            // Without the section the default is 25 ppm.
            Assert.Equal(0.025, reader.GetMassToleranceSetting(false).GetLowToleranceAtMass(1000), 9);
            // A milli mass unit is a thousandth at every mass.
            Assert.Equal(0.005, new MassLimits(5, 5, BrimerelFisher.CommonCore.Data.ToleranceUnits.mmu).GetHighToleranceAtMass(1000), 9);

            // The end time falls back on the run header.
            reader.GetStartEndTime(out var start, out var end, new RawFile { StartTime = 0, EndTime = 30 });
            // The start comes from the method's 1.5, and the end falls back on the run header's
            // 30.
            Assert.Equal((1.5, 30.0), (start, end));
            Assert.Equal("Negative", reader.GetPolarity());
        }

        /// <summary>
        /// GetHashCode returns 0 for every value, so only Equals decides; the 1e-6 margin absorbs
        /// rounding in the isotope sums.
        /// </summary>
        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => System.Math.Abs(x - y) < 1e-6;

            public int GetHashCode(double obj) => 0;
        }
    }
}
