using System.IO;
using IxmeDex.Enum;
using IxmeDex.Service;
using Xunit;

namespace IxmeDex.Tests
{
    public class DocumentAndPrinterTests
    {
        [Fact]
        public void PreviewIsLimitedWhileTheOriginalKeepsEveryPage()
        {
            using (var service = new PdfDocumentService())
            {
                service.LoadDocuments(File.ReadAllBytes(StandIns.SamplePdf));
                // The sample has 12 pages by the next assertion, so a limit of 10 shortens only
                // the limited copy.
                service.LimitPages(10);

                Assert.Equal(12, service.OriginalPdfDocument.PageCount);
                Assert.Equal(10, service.LimitedPdfDocument.PageCount);

                // A negative limit leaves the preview with no pages instead of throwing, and the
                // original is still untouched.
                service.LimitPages(-1);
                Assert.Equal(0, service.LimitedPdfDocument.PageCount);
                Assert.Equal(12, service.OriginalPdfDocument.PageCount);
            }
        }

        [Fact]
        public void PrinterListLeavesOutVirtualAndFiltersByPort()
        {
            var service = new PrinterService();

            var all = service.GetAvailablePrinters(PrinterConnectionType.All);
            Assert.Contains("Office_Laser", all);
            Assert.DoesNotContain("PDF", all);

            Assert.DoesNotContain("Office_Laser", service.GetAvailablePrinters(PrinterConnectionType.UsbOnly));
        }
    }
}
