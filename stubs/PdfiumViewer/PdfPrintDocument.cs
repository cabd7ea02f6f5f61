// Part of the PdfiumViewer stand-in (see PdfDocument.cs): the print document of a PdfDocument.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;

namespace PdfiumViewer
{
    /// <summary>
    /// Prints pages PrinterSettings.FromPage..ToPage (1-based; the whole document when they are 0),
    /// each rendered to fit the printed page, raising PrintPage once per printed page.
    /// </summary>
    internal class PdfPrintDocument : PrintDocument
    {
        private const int DefaultDpi = 150;

        // Mono leaves PrintEventArgs.PrintAction at PrintToFile; .NET Framework sets it from
        // PrinterSettings.PrintToFile, which is done here through Mono's private field.
        private static readonly FieldInfo PrintActionField =
            typeof(PrintEventArgs).GetField("action", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly PdfDocument _document;
        private int _currentPage;
        private int _lastPage;

        public PdfPrintDocument(PdfDocument document)
        {
            _document = document;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            SetPrintAction(e);
            // Mono does not enforce FromPage/ToPage, so the range is kept here.
            _currentPage = Math.Max(PrinterSettings.FromPage, 1) - 1;
            _lastPage = (PrinterSettings.ToPage == 0 ? _document.PageCount : Math.Min(PrinterSettings.ToPage, _document.PageCount)) - 1;
            base.OnBeginPrint(e);
        }

        protected override void OnEndPrint(PrintEventArgs e)
        {
            SetPrintAction(e);
            base.OnEndPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);

            // Fit the page into the paper bounds (1/100 inch), keeping its aspect ratio.
            var pageSize = _document.GetPageSize(_currentPage);
            var bounds = e.PageBounds;
            var scale = Math.Min(bounds.Width / pageSize.Width, bounds.Height / pageSize.Height);
            var target = new RectangleF(
                bounds.X + (bounds.Width - pageSize.Width * scale) / 2,
                bounds.Y + (bounds.Height - pageSize.Height * scale) / 2,
                pageSize.Width * scale,
                pageSize.Height * scale);

            var resolution = e.PageSettings.PrinterResolution.X > 0 ? e.PageSettings.PrinterResolution.X : DefaultDpi;
            using (var image = _document.Render(
                _currentPage,
                (int)(target.Width * resolution / 100),
                (int)(target.Height * resolution / 100),
                true))
            {
                if (image != null)
                {
                    e.Graphics.DrawImage(image, target);
                }
            }

            _currentPage++;
            e.HasMorePages = _currentPage <= _lastPage;
        }

        private void SetPrintAction(PrintEventArgs e)
        {
            PrintActionField?.SetValue(e, PrinterSettings.PrintToFile ? PrintAction.PrintToFile : PrintAction.PrintToPrinter);
        }
    }
}
