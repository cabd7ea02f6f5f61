/*
 * Holds a PDF in memory and loads it twice from the same stream: an untouched original and a
 * second document whose trailing pages LimitPages deletes. DisposeAll releases the stream and both
 * documents and clears the properties.
 */
using PdfiumViewer;
using System;
using System.IO;

namespace IxmeDex.Service
{
    public class PdfDocumentService : IDisposable
    {
        public MemoryStream PdfStream { get; private set; }

        public PdfDocument OriginalPdfDocument { get; private set; }

        public PdfDocument LimitedPdfDocument { get; private set; }

        public MemoryStream OptimizedPdfStream { get; private set; }

        public void LoadDocuments(byte[] pdfData, Action<int> progressCallback = null)
        {
            PdfStream = new MemoryStream(pdfData);

            OriginalPdfDocument = PdfDocument.Load(PdfStream);
            progressCallback?.Invoke(50);

            // A separate document instance, so deleting pages here leaves OriginalPdfDocument
            // intact.
            LimitedPdfDocument = PdfDocument.Load(PdfStream);
            progressCallback?.Invoke(100);
        }

        /// <summary>
        /// Keeps the first maxPages pages by deleting from the end: 10 pages with maxPages 3
        /// removes pages 4–10. A negative value counts as 0 and removes every page; before
        /// LoadDocuments it does nothing.
        /// </summary>
        public void LimitPages(int maxPages)
        {
            if (LimitedPdfDocument == null)
            {
                return;
            }

            while (LimitedPdfDocument.PageCount > Math.Max(maxPages, 0))
            {
                LimitedPdfDocument.DeletePage(LimitedPdfDocument.PageCount - 1);
            }
        }

        /// <summary>
        /// Null checks and resetting to null mean repeated calls do nothing further.
        /// </summary>
        public void DisposeAll()
        {
            PdfStream?.Dispose();
            PdfStream = null;

            OriginalPdfDocument?.Dispose();
            OriginalPdfDocument = null;

            LimitedPdfDocument?.Dispose();
            LimitedPdfDocument = null;
        }

        public void Dispose()
        {
            DisposeAll();
        }
    }
}
