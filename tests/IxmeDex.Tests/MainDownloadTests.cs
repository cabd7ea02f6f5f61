/*
 * Drives Main's download worker through reflection to check that a download failing after an
 * earlier success clears the viewer instead of leaving the old preview.
 */
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using BelreVio;
using PdfiumViewer;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// Runs the window's download worker on the test's thread, as its Load PDF button does, with
    /// the BaseApiUrl setting pointed at the print service stand-in.
    /// </summary>
    public class MainDownloadTests
    {
        [Fact]
        public void FailedDownloadLeavesNoEarlierPreviewInTheViewer()
        {
            var settings = (ApplicationSettingsBase)typeof(Main).Assembly.GetType("BelreVio.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["BaseApiUrl"] = StandIns.BaseApiUrl;
            using (var main = new Main())
            {
                var viewer = (PdfViewer)Field(main, "pdfViewer").GetValue(main);
                // A fresh worker with WorkerReportsProgress set, so a ReportProgress call from the
                // handler does not throw InvalidOperationException.
                Field(main, "backgroundWorker").SetValue(main, new BackgroundWorker { WorkerReportsProgress = true });

                Download(main, StandIns.NewKey());
                Assert.Equal(10, viewer.Document.PageCount);

                var corrupt = StandIns.NewKey();
                File.WriteAllText(Path.Combine(StandIns.State, "documents", corrupt + ".pdf"), "not a PDF");
                // Invoking through reflection wraps the handler's exception in
                // TargetInvocationException, so the message is read from InnerException.
                var error = Assert.Throws<TargetInvocationException>(() => Download(main, corrupt));
                Assert.Equal("Failed to process the downloaded file. It might be corrupted.", error.InnerException.Message);
                Assert.Null(viewer.Document);
            }
        }

        private static void Download(Main main, string key)
        {
            Field(main, "redeemKey").SetValue(main, key);
            typeof(Main).GetMethod("BackgroundWorker_DoWork", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(main, new object[] { null, new DoWorkEventArgs(null) });
        }

        private static FieldInfo Field(Main main, string name) =>
            typeof(Main).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
