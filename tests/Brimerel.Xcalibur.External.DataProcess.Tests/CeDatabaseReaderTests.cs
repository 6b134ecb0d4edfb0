/*
 * Tests the reader that turns Peaks rows of an SQLite file into inclusion and exclusion mass
 * lists, and the preferred-ion parser that builds its queries. Each test writes a fresh data.sdb
 * into a new temp folder with WriteDatabase, connects a reader over that folder, calls
 * GetMassList, and reads the written XML back through ListAccessor. An inclusion call writes the
 * named list and a copy with a "b" suffix. A later call on the same file rewrites only the part
 * for its own mode, and a later block builds on block 1's list.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Brimerel.Xcalibur.External.DataProcess.Ions;
using Xunit;

namespace Brimerel.Xcalibur.External.DataProcess.Tests
{
    public class CeDatabaseReaderTests
    {
        /// <summary>
        /// Floor for every written threshold: the 300.1 peak has apex 2000, so 10 % gives 200,
        /// which is raised to 500.
        /// </summary>
        private const int MinIntensity = 500;

        /// <summary>
        /// Writes data.sdb with one Peaks row per (m/z, apex intensity, adduct, charge).
        /// </summary>
        private static string WriteDatabase(params (double Mz, double Apex, string Adduct, int Charge)[] peaks)
        {
            // Each call gets its own folder, so no test sees another test's database.
            var folder = TestFiles.NewFolder();
            using (var connection = new SQLiteConnection($"Data Source={Path.Combine(folder, "data.sdb")};Version=3;"))
            {
                connection.Open();
                // Every inserted row has RT 2.0, start 1.5 and stop 2.5, so only m/z, apex, adduct
                // and charge differ between peaks.
                new SQLiteCommand("create table Peaks (MZ real, RT real, ApexIntensity real, RTStart real, RTStop real, Adduct text, Charge integer)",
                    connection).ExecuteNonQuery();
                foreach (var peak in peaks)
                {
                    // Values go in as parameters, so adduct text with brackets and signs needs no
                    // quoting.
                    var insert = new SQLiteCommand("insert into Peaks values (@mz, 2.0, @apex, 1.5, 2.5, @adduct, @charge)", connection);
                    insert.Parameters.AddWithValue("@mz", peak.Mz);
                    insert.Parameters.AddWithValue("@apex", peak.Apex);
                    insert.Parameters.AddWithValue("@adduct", peak.Adduct);
                    insert.Parameters.AddWithValue("@charge", peak.Charge);
                    insert.ExecuteNonQuery();
                }
            }
            return folder;
        }

        private static bool GetMassList(string folder, string xml, bool inclusion, string ions, int blockId)
        {
            // "data" must match the data.sdb file name, and the label becomes the experiments'
            // target label.
            var reader = new CeDatabaseReader(folder, "data", "Xcalibur AcquireX", MinIntensity, new ListAccessor(), new ListLogger());
            // The connection has to be open before GetMassList runs its queries.
            reader.ConnectToDatabase();
            // 10 is the percentage of the apex kept as threshold (1e6 gives 1e5), and 0.5 widens
            // the stored 1.5–2.5 span to the 1.0–3.0 window the records expect.
            return reader.GetMassList(folder, xml, inclusion, 10, ions, blockId, "Calcium", 0.5);
        }

        /// <summary>
        /// Returns null when the list has no experiment of that type, and an empty array when the
        /// experiment has no records.
        /// </summary>
        private static MassListRecord[] Records(string folder, string xml, MassListType type) =>
            TestFiles.Records(new ListAccessor().Deserialize(Path.Combine(folder, xml)), type);

        [Fact]
        public void WritesListsOfPreferredIonsAndUpdatesOnlyTheirMode()
        {
            // Only the three charge-1 [M+H] and [M+Na] peaks match the preferred ions; 700.4 has
            // charge 2 and 800.5 is [M+K].
            var folder = WriteDatabase((300.1, 2000, "[M+H]A0", 1), (500.25, 1e6, "[M+Na]A0", 1), (612.3, 1e5, "[M+H]A0", 1),
                (700.4, 1e7, "[M+H]A0", 2), (800.5, 1e7, "[M+K]A0", 1));

            Assert.True(GetMassList(folder, "listB1.xml", true, "[M+H]+1;[M+Na]+1", 1));

            foreach (var xml in new[] { "listB1.xml", "listB1b.xml" })
            {
                var records = Records(folder, xml, MassListType.TargetedMassInclusion);
                // Sorted by apex intensity; 10 % of the apex, but never below the minimum.
                Assert.Equal(new[] { 500.25, 612.3, 300.1 }, records.Select(r => r.MOverZ));
                // 1e6 gives 1e5 and 1e5 gives 1e4, while 2000 gives 200, which is raised to
                // MinIntensity.
                Assert.Equal(new[] { 1e5, 1e4, MinIntensity }, records.Select(r => r.IntensityThreshold));
                Assert.Equal((1.0, 3.0), (records[0].StartTime, records[0].EndTime));
            }

            // An exclusion call on the existing list replaces only the exclusion part.
            Assert.True(GetMassList(folder, "listB1.xml", false, "", 1));
            // The three inclusion records survive the exclusion call, and the exclusion part holds
            // all five peaks whatever their adduct or charge.
            Assert.Equal(3, Records(folder, "listB1.xml", MassListType.TargetedMassInclusion).Length);
            Assert.Equal(5, Records(folder, "listB1.xml", MassListType.TargetedMassExclusion).Length);
        }

        [Fact]
        public void LaterBlockStartsFromTheFirstBlockListAndNoPeakAnswersFalse()
        {
            // Asking for [M+K] finds no peak, so the call answers false but still writes both
            // files.
            var folder = WriteDatabase((500.25, 1e6, "[M+H]A0", 1));
            Assert.False(GetMassList(folder, "listB1.xml", true, "[M+K]+1", 1));
            Assert.True(File.Exists(Path.Combine(folder, "listB1.xml")) && File.Exists(Path.Combine(folder, "listB1b.xml")));

            Assert.True(GetMassList(folder, "listB1.xml", false, "[M+H]+1", 1));
            // Block 3 starts from block 1's list, so its exclusion record comes from the block 1
            // exclusion call and its inclusion record from this call.
            Assert.True(GetMassList(folder, "listB3.xml", true, "[M+H]+1", 3));

            Assert.Equal(new[] { 500.25 }, Records(folder, "listB3.xml", MassListType.TargetedMassInclusion).Select(r => r.MOverZ));
            Assert.Equal(new[] { 500.25 }, Records(folder, "listB3.xml", MassListType.TargetedMassExclusion).Select(r => r.MOverZ));
        }

        [Fact]
        public void PreferredIonsParseChargesAndSkipEntriesWithout()
        {
            // "[M+Na]" has no charge and "M" has no bracket, so neither yields a charged query.
            var ions = new PreferredIons("[M+H]+1; [M-H]-2;[M+Na];M");

            Assert.Equal(new[]
                {
                    "select * from Peaks where Adduct = '[M+H]A0' AND Charge = '1'",
                    "select * from Peaks where Adduct = '[M-H]A0' AND Charge = '2'"
                },
                ions.CreateFormattedSearchArray(PreferredIons.SearchType.A0Ions, PreferredIons.SearchExecute.Reader));
            // AllIons matches any adduct that starts with the bracket by a prefix "like", and the
            // Scalar form counts rows instead of selecting them.
            Assert.Equal(new[] { "select count(*) from Peaks where Adduct like '[M+H]%' AND Charge = '1'", "select count(*) from Peaks where Adduct like '[M-H]%' AND Charge = '2'" },
                ions.CreateFormattedSearchArray(PreferredIons.SearchType.AllIons, PreferredIons.SearchExecute.Scalar));
            // Only the entry with no bracket at all stands for any A0 ion.
            Assert.Equal(new[] { "select * from Peaks where Adduct like '%A0'" },
                ions.CreateFormattedSearchArray(PreferredIons.SearchType.AnyA0Ions, PreferredIons.SearchExecute.Reader));
        }
    }
}
