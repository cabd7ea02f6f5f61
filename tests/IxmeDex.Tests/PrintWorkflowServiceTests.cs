using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IxmeDex.Models;
using IxmeDex.Service;
using PdfiumViewer;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// Prints on the stand-in queue Office_Laser, whose backend keeps each job in stubs/.run/office.
    /// </summary>
    public class PrintWorkflowServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these records start empty and the uuid is
        /// fresh every time; the uuid picks out this test's telemetry.
        /// </summary>
        private readonly Config _config = StandIns.CreateConfig();
        private readonly string _uuid = Guid.NewGuid().ToString();
        private readonly List<string> _statuses = new List<string>();
        private readonly List<bool> _printButton = new List<bool>();
        private readonly List<string> _dialogs = new List<string>();

        [Fact]
        public void FullDocumentPrintsTheSelectedPagesAndRedeemsTheKey()
        {
            var key = StandIns.NewKey();
            var jobs = Print(key, "Office_Laser", "2-3, 5");

            Assert.Equal("Document printed successfully!", _statuses.Last());
            Assert.Empty(_dialogs);
            // 2-3 and 5 stay separate ranges, and the test expects them as two jobs holding three
            // pages.
            Assert.Equal(3, PrintedPages(jobs, 2));
            // jobs holds the files from before, so only the options files of new jobs are checked,
            // and each must carry Duplex=None.
            Assert.All(Directory.GetFiles(StandIns.OfficeJobs, "*.options").Where(f => !jobs.Contains(Path.ChangeExtension(f, ".pdf"))),
                options => Assert.Contains("Duplex=None", File.ReadAllText(options)));
            Assert.True(_printButton.Last());
            var completed = StandIns.Telemetry(_uuid).Single(log => (string)log["event_name"] == "PrintJobCompleted");
            Assert.Equal(3, (int)completed["context"]["additional_data"]["pages_printed"]);
            // The workflow redeemed the key, so this second download is refused with 403.
            using (var telemetry = new TelemetryQueueService(_config, 1, TimeSpan.Zero))
            {
                var again = new DownloadService(_config, new AppLogService(telemetry)).Download(key, "KEY");
                Assert.Equal("Access Denied", Utils.ErrorDialogHelper.GetErrorDialogInfo(again.Message).Title);
            }
        }

        [Fact]
        public void ChunkedModePrintsTheSamePagesChunkByChunk()
        {
            // Config's settings are public fields, changed by reflection on this test's own
            // Config.
            SetField(nameof(Config.UseChunkedPrinting), true);
            SetField(nameof(Config.MaxPagesPerChunk), 2);
            SetField(nameof(Config.DelayBetweenChunksMs), 0);
            // 2-4 and 5 merge into 2-5, four pages, which at 2 per chunk make the two jobs and two
            // chunks expected.
            var jobs = Print(StandIns.NewKey(), "Office_Laser", "2-4, 5");

            Assert.Equal(4, PrintedPages(jobs, 2));
            var completed = StandIns.Telemetry(_uuid).Single(log => (string)log["event_name"] == "PrintJobCompleted");
            Assert.Equal(2, (int)completed["context"]["additional_data"]["completed_chunks"]);
            Assert.Equal(4, (int)completed["context"]["additional_data"]["pages_printed"]);
            Assert.True(_printButton.Last());
        }

        [Fact]
        public void UnknownPrinterReportsTheFailureAndEnablesTheButton()
        {
            Print(StandIns.NewKey(), "No_Such_Printer", "1");

            Assert.StartsWith("Printing failed", _statuses.Last());
            Assert.Equal(new[] { "Print Error" }, _dialogs);
            // The button is turned off when printing starts and back on after the failure.
            Assert.Equal(new[] { false, true }, _printButton);
        }

        /// <summary>
        /// Downloads the key and prints it as Main does; gives the office printer's jobs that
        /// were there before.
        /// </summary>
        private HashSet<string> Print(string key, string printerName, string pages)
        {
            // Snapshot of the queue's job files, returned so callers can tell the new jobs apart.
            var before = new HashSet<string>(Directory.GetFiles(StandIns.OfficeJobs, "*.pdf"));
            var pageRangeService = new PageRangeService();
            using (var telemetry = new TelemetryQueueService(_config, _config.TelemetryQueueCapacity, TimeSpan.FromSeconds(30)))
            using (var documents = new PdfDocumentService())
            {
                var appLog = new AppLogService(telemetry);
                var download = new DownloadService(_config, appLog);
                var data = download.Download(key, "KEY").UnzippedData;
                documents.LoadDocuments(data);
                pageRangeService.TryParsePageRanges(pages, documents.OriginalPdfDocument.PageCount, out var ranges, out _);

                new PrintWorkflowService(
                    _config,
                    pageRangeService,
                    new ProcessMemoryService(_config),
                    appLog,
                    _statuses.Add,
                    (message, title) => _dialogs.Add(title),
                    _printButton.Add,
                    redeemKey => download.Redeem(redeemKey),
                    () => _uuid).Print(new PrintOptions
                    {
                        PdfDocument = documents.OriginalPdfDocument,
                        PrinterName = printerName,
                        PageRanges = ranges,
                        RedeemKey = key,
                        PdfData = data
                    });
            }

            return before;
        }

        /// <summary>
        /// Waits for the queue to empty, then counts the pages of the jobs that came in.
        /// </summary>
        private static int PrintedPages(HashSet<string> before, int expectedJobs)
        {
            var stopwatch = Stopwatch.StartNew();
            List<string> jobs;
            // Polls every half second until the expected number of new jobs exist and lpstat lists
            // nothing pending, failing after two minutes.
            while ((jobs = Directory.GetFiles(StandIns.OfficeJobs, "*.pdf").Where(f => !before.Contains(f)).ToList()).Count < expectedJobs || QueueBusy())
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromMinutes(2), "Office_Laser did not finish its jobs.");
                Thread.Sleep(500);
            }

            // Checked again after the wait so an extra job fails the test rather than being
            // counted.
            Assert.Equal(expectedJobs, jobs.Count);
            return jobs.Sum(job =>
            {
                using (var document = PdfDocument.Load(File.OpenRead(job)))
                {
                    return document.PageCount;
                }
            });
        }

        private static bool QueueBusy()
        {
            using (var lpstat = Process.Start(new ProcessStartInfo("lpstat", "-o Office_Laser") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block
                // lpstat; any listed line means a job is still queued.
                var output = lpstat.StandardOutput.ReadToEnd();
                lpstat.WaitForExit();
                return output.Trim().Length > 0;
            }
        }

        private void SetField(string name, object value)
        {
            typeof(Config).GetField(name, BindingFlags.Instance | BindingFlags.Public).SetValue(_config, value);
        }
    }
}
