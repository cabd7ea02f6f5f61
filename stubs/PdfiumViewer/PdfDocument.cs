// Stand-in for the PdfiumViewer library, which the package registry does not serve. It keeps only
// the members the agent calls (PdfDocument, PdfViewer, PdfViewerZoomMode, PdfPrintMode) and does
// the real work on the native PDFium library of the package bblanchon.PDFium.Linux (libpdfium.so,
// copied beside the program).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        /// <summary>
        /// PDFium is not thread-safe: every native call goes through this lock, since the preview
        /// renders on the UI thread while downloads and prints run on workers.
        /// </summary>
        internal static readonly object Sync = new object();

        private static bool _libraryInitialized;

        // PDFium reads the document from this buffer until FPDF_CloseDocument, so it stays pinned.
        private GCHandle _buffer;
        private IntPtr _handle;

        private PdfDocument(byte[] data)
        {
            lock (Sync)
            {
                if (!_libraryInitialized)
                {
                    NativeMethods.FPDF_InitLibrary();
                    _libraryInitialized = true;
                }

                _buffer = GCHandle.Alloc(data, GCHandleType.Pinned);
                _handle = NativeMethods.FPDF_LoadMemDocument(_buffer.AddrOfPinnedObject(), data.Length, null);
                if (_handle == IntPtr.Zero)
                {
                    var error = NativeMethods.FPDF_GetLastError();
                    _buffer.Free();
                    throw new InvalidDataException($"PDFium could not load the document (error {error}).");
                }
            }
        }

        /// <summary>
        /// Reads the whole stream from its start, so the same stream can be loaded again into an
        /// independent document.
        /// </summary>
        public static PdfDocument Load(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new PdfDocument(copy.ToArray());
            }
        }

        public int PageCount
        {
            get
            {
                lock (Sync)
                {
                    return _handle == IntPtr.Zero ? 0 : NativeMethods.FPDF_GetPageCount(_handle);
                }
            }
        }

        public void DeletePage(int index)
        {
            lock (Sync)
            {
                if (index < 0 || index >= PageCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                NativeMethods.FPDFPage_Delete(_handle, index);
            }
        }

        public PrintDocument CreatePrintDocument()
        {
            return new PdfPrintDocument(this);
        }

        /// <summary>
        /// Page size in points (1/72 inch).
        /// </summary>
        internal SizeF GetPageSize(int index)
        {
            lock (Sync)
            {
                if (_handle == IntPtr.Zero || NativeMethods.FPDF_GetPageSizeByIndex(_handle, index, out var width, out var height) == 0)
                {
                    return SizeF.Empty;
                }

                return new SizeF((float)width, (float)height);
            }
        }

        /// <summary>
        /// Renders one page on white into a bitmap of the given pixel size, or gives null once the
        /// document is disposed. PDFium writes BGRx, the byte order of Format32bppRgb.
        /// </summary>
        internal Bitmap Render(int index, int width, int height, bool forPrinting)
        {
            lock (Sync)
            {
                if (_handle == IntPtr.Zero || width <= 0 || height <= 0)
                {
                    return null;
                }

                var bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
                var page = NativeMethods.FPDF_LoadPage(_handle, index);
                try
                {
                    var pdfBitmap = NativeMethods.FPDFBitmap_CreateEx(width, height, NativeMethods.FPDFBitmap_BGRx, data.Scan0, data.Stride);
                    NativeMethods.FPDFBitmap_FillRect(pdfBitmap, 0, 0, width, height, 0xFFFFFFFF);
                    NativeMethods.FPDF_RenderPageBitmap(pdfBitmap, page, 0, 0, width, height, 0,
                        NativeMethods.FPDF_ANNOT | (forPrinting ? NativeMethods.FPDF_PRINTING : 0));
                    NativeMethods.FPDFBitmap_Destroy(pdfBitmap);
                }
                finally
                {
                    if (page != IntPtr.Zero)
                    {
                        NativeMethods.FPDF_ClosePage(page);
                    }

                    bitmap.UnlockBits(data);
                }

                return bitmap;
            }
        }

        public void Dispose()
        {
            lock (Sync)
            {
                if (_handle != IntPtr.Zero)
                {
                    NativeMethods.FPDF_CloseDocument(_handle);
                    _handle = IntPtr.Zero;
                    _buffer.Free();
                }
            }
        }

        private static class NativeMethods
        {
            private const string Library = "pdfium";

            public const int FPDFBitmap_BGRx = 3;
            public const int FPDF_ANNOT = 0x01;
            public const int FPDF_PRINTING = 0x800;

            [DllImport(Library)]
            public static extern void FPDF_InitLibrary();

            [DllImport(Library)]
            public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);

            [DllImport(Library)]
            public static extern uint FPDF_GetLastError();

            [DllImport(Library)]
            public static extern void FPDF_CloseDocument(IntPtr document);

            [DllImport(Library)]
            public static extern int FPDF_GetPageCount(IntPtr document);

            [DllImport(Library)]
            public static extern int FPDF_GetPageSizeByIndex(IntPtr document, int index, out double width, out double height);

            [DllImport(Library)]
            public static extern void FPDFPage_Delete(IntPtr document, int index);

            [DllImport(Library)]
            public static extern IntPtr FPDF_LoadPage(IntPtr document, int index);

            [DllImport(Library)]
            public static extern void FPDF_ClosePage(IntPtr page);

            [DllImport(Library)]
            public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

            [DllImport(Library)]
            public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

            [DllImport(Library)]
            public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

            [DllImport(Library)]
            public static extern void FPDFBitmap_Destroy(IntPtr bitmap);
        }
    }
}
