// Part of the PdfiumViewer stand-in (see PdfDocument.cs): the preview control and its enums.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public enum PdfViewerZoomMode
    {
        FitWidth
    }

    public enum PdfPrintMode
    {
        CutMargin
    }

    /// <summary>
    /// Shows the document's pages one under another at the control's width, with a scroll bar;
    /// a null Document shows nothing.
    /// </summary>
    public class PdfViewer : UserControl
    {
        private const int PageGap = 8;

        private readonly Dictionary<int, Bitmap> _renderedPages = new Dictionary<int, Bitmap>();
        private PdfDocument _document;

        public PdfViewer()
        {
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = Color.DarkGray;
        }

        public PdfDocument Document
        {
            get => _document;
            set
            {
                _document = value;
                UpdateLayout();
            }
        }

        // FitWidth is the only mode, so setting it changes nothing in the layout.
        public PdfViewerZoomMode ZoomMode { get; set; }

        public PdfPrintMode DefaultPrintMode { get; set; }

        public bool ShowBookmarks { get; set; }

        public bool ShowToolbar { get; set; }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateLayout();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_document == null)
            {
                return;
            }

            var top = PageGap + AutoScrollPosition.Y;
            for (var index = 0; index < _document.PageCount; index++)
            {
                var bounds = new Rectangle(PageGap, top, PageWidth, PageHeight(index));
                if (bounds.IntersectsWith(e.ClipRectangle))
                {
                    if (!_renderedPages.TryGetValue(index, out var image))
                    {
                        image = _document.Render(index, bounds.Width, bounds.Height, false);
                        if (image == null)
                        {
                            return;
                        }

                        _renderedPages[index] = image;
                    }

                    e.Graphics.DrawImage(image, bounds);
                }

                top = bounds.Bottom + PageGap;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearRenderedPages();
            }

            base.Dispose(disposing);
        }

        // Room is always left for the scroll bar, which shows once pages are laid out (under
        // Mono it covers the client area instead of shrinking it).
        private int PageWidth => Math.Max(ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 2 * PageGap, 1);

        private int PageHeight(int index)
        {
            var size = _document.GetPageSize(index);
            return size.Width <= 0 ? PageWidth : (int)(PageWidth * size.Height / size.Width);
        }

        private void UpdateLayout()
        {
            ClearRenderedPages();
            var height = PageGap;
            for (var index = 0; index < (_document?.PageCount ?? 0); index++)
            {
                height += PageHeight(index) + PageGap;
            }

            AutoScrollMinSize = new Size(0, _document == null ? 0 : height);
            Invalidate();
        }

        private void ClearRenderedPages()
        {
            foreach (var image in _renderedPages.Values)
            {
                image.Dispose();
            }

            _renderedPages.Clear();
        }
    }
}
