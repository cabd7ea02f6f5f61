/*
 * Plain holders for the figures reported when a whole print job or one chunk of it finishes;
 * TelemetryContextFactory copies them into a TelemetryContext and its additional data.
 */
namespace IxmeDex.Models
{
    internal sealed class PrintJobCompletionTelemetry
    {
        public string PrinterName { get; set; }
        public int PageCount { get; set; }
        public string PrintMode { get; set; }
        public string PageRanges { get; set; }
        public bool DuplexEnabled { get; set; }
        public string DuplexOrientation { get; set; }
        public int PagesPrinted { get; set; }
        public long DurationMs { get; set; }
        /// <summary>
        /// Nullable fields left null are omitted from the telemetry context rather than sent as
        /// null.
        /// </summary>
        public int? TotalChunks { get; set; }
        public int? PagesPerChunk { get; set; }
        public int? DelayBetweenChunksMs { get; set; }
        public double? DocumentSizeMb { get; set; }
        public int? CompletedChunks { get; set; }
    }

    internal sealed class ChunkPrintCompletionTelemetry
    {
        public string PrinterName { get; set; }
        public int ChunkIndex { get; set; }
        public int TotalChunks { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
        public long DurationMs { get; set; }
        /// <summary>
        /// Counts both ends inclusively: StartPage 11 and EndPage 20 give 10 pages.
        /// </summary>
        public int PagesPrinted => EndPage - StartPage + 1;
    }
}
