/*
 * Bundles the inputs of one print request: the loaded PDF and its raw bytes, the target printer
 * name, page ranges, duplex settings and a redeem key.
 */
using System.Collections.Generic;
using PdfiumViewer;

namespace IxmeDex.Models
{
    internal class PrintOptions
    {
        public PdfDocument PdfDocument { get; set; }
        public string PrinterName { get; set; }
        /// <summary>
        /// Each tuple holds a start page and an end page.
        /// </summary>
        public List<(int startPage, int endPage)> PageRanges { get; set; }
        public bool DuplexEnabled { get; set; }
        public string DuplexOrientation { get; set; }
        public string RedeemKey { get; set; }
        public byte[] PdfData { get; set; }
    }
}
