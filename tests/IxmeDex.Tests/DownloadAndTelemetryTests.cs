using System;
using System.IO;
using System.Linq;
using IxmeDex.Service;
using IxmeDex.Utils;
using Xunit;

namespace IxmeDex.Tests
{
    public class DownloadAndTelemetryTests
    {
        [Fact]
        public void DownloadGivesTheDocumentAndRefusesUnknownRedeemedAndUnreachable()
        {
            var config = StandIns.CreateConfig();
            using (var telemetry = new TelemetryQueueService(config, config.TelemetryQueueCapacity, TimeSpan.FromSeconds(1)))
            {
                var download = new DownloadService(config, new AppLogService(telemetry));

                var result = download.Download(StandIns.SampleKey, "BOOKPRINT");
                Assert.True(result.Success, result.Message);
                Assert.Equal("book42print.pdf", result.Filename);
                Assert.Equal(File.ReadAllBytes(StandIns.SamplePdf), result.UnzippedData);

                var unknown = download.Download("unknown42key", "UNKNOWNKEY");
                Assert.False(unknown.Success);
                Assert.Equal("Invalid Download Key", ErrorDialogHelper.GetErrorDialogInfo(unknown.Message).Title);

                var key = StandIns.NewKey();
                Assert.True(download.Redeem(key).Success);
                Assert.Equal("Access Denied", ErrorDialogHelper.GetErrorDialogInfo(download.Download(key, "KEY").Message).Title);

                var stopped = new DownloadService(new Config("https://localhost:1"), new AppLogService(telemetry)).Download(key, "KEY");
                Assert.Equal("Connection Error", ErrorDialogHelper.GetErrorDialogInfo(stopped.Message).Title);
            }
        }

        [Fact]
        public void QueuedEventReachesTheServiceWhenTheQueueIsDisposed()
        {
            var config = StandIns.CreateConfig();
            var uuid = Guid.NewGuid().ToString();
            using (var telemetry = new TelemetryQueueService(config, config.TelemetryQueueCapacity, TimeSpan.FromSeconds(30)))
            {
                // The 30-second interval outlasts the test, so the event reaches the log through
                // the queue's disposal at the end of this block.
                new AppLogService(telemetry).PrinterSelected("Office_Laser", 0, 1, uuid);
            }

            var sent = StandIns.Telemetry(uuid).Single();
            Assert.Equal("PrinterSelected", (string)sent["event_name"]);
            Assert.Equal("info", (string)sent["type"]);
            Assert.Equal(config.DeviceId, (string)sent["device_id"]);
            Assert.Equal("Office_Laser", (string)sent["context"]["printer_name"]);
        }
    }
}
