using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Xunit;

// The peak detection jobs share the engine's port, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimerel.Xcalibur.External.DataProcess.Tests
{
    /// <summary>
    /// Keeps every logged line, so a test can read what the program reported.
    /// </summary>
    internal class ListLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            lock (Lines)
            {
                Lines.Add(formatter(state, exception));
            }
        }
    }

    internal static class TestFiles
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "dataprocess-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a raw file in the stand-in format; each scan is (retention time, filter, centroids).
        /// </summary>
        public static void WriteRaw(string path, string methodName, string methodText,
            params (double Rt, string Filter, double[][] Centroids)[] scans)
        {
            var raw = new
            {
                StartTime = 0.0,
                EndTime = 30.0,
                InstrumentMethods = new[] { new { Name = methodName, Text = methodText } },
                Scans = Array.ConvertAll(scans, s => new { RetentionTime = s.Rt, s.Filter, s.Centroids })
            };
            File.WriteAllText(path, JsonConvert.SerializeObject(raw));
        }

        public static string FullMs = "FTMS + p ESI Full ms [100.0000-1500.0000]";

        public static string Ms2(double precursor) =>
            FormattableString.Invariant($"FTMS + p ESI Full ms2 {precursor:F4}@hcd30.00 [50.0000-1000.0000]");

        /// <summary>
        /// Method text: sections split by blank lines, CRLF line ends.
        /// </summary>
        public static string Method(params string[][] sections) =>
            string.Join("\r\n\r\n", Array.ConvertAll(sections, lines => string.Join("\r\n", lines)));

        public static MassListRecord[] Records(MethodModifications list, MassListType type)
        {
            foreach (var modification in list.Modification)
            {
                foreach (var experiment in modification.Experiment ?? new Experiment[0])
                {
                    if (experiment.MassListFilter?.MassListType == type)
                    {
                        return experiment.MassListFilter.MassList?.MassListRecord ?? new MassListRecord[0];
                    }
                }
            }
            return null;
        }
    }
}
