using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IxmeDex;
using Newtonsoft.Json.Linq;

namespace IxmeDex.Tests
{
    /// <summary>
    /// Where the stand-ins that stubs/start.sh starts keep their state: the print service's
    /// documents and telemetry log, and the office printer's jobs.
    /// </summary>
    internal static class StandIns
    {
        public const string BaseApiUrl = "https://localhost:8443";
        public const string SampleKey = "book42print";

        public static readonly string Root = FindRoot();
        public static readonly string State = Path.Combine(Root, "stubs", ".run");
        public static readonly string OfficeJobs = Path.Combine(State, "office");
        public static string SamplePdf => Path.Combine(Root, "stubs", "PrintService", "documents", SampleKey + ".pdf");

        public static Config CreateConfig() => new Config(BaseApiUrl);

        private static int _keys;

        /// <summary>
        /// A key of its own for a test that redeems it, holding the sample document. Its letters
        /// make the archive password "KEY".
        /// </summary>
        public static string NewKey()
        {
            var key = $"key{DateTime.UtcNow.Ticks}{Interlocked.Increment(ref _keys)}";
            File.Copy(SamplePdf, Path.Combine(State, "documents", key + ".pdf"));
            return key;
        }

        /// <summary>
        /// The telemetry events the print service received with this uuid.
        /// </summary>
        public static List<JObject> Telemetry(string uuid)
        {
            return File.ReadAllLines(Path.Combine(State, "telemetry.log"))
                .Select(JObject.Parse)
                .Where(log => (string)log["uuid"] == uuid)
                .ToList();
        }

        private static string FindRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "BelreVio.slnx")))
            {
                folder = folder.Parent ?? throw new DirectoryNotFoundException("BelreVio.slnx not found above the tests.");
            }

            return folder.FullName;
        }
    }
}
