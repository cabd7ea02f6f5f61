/*
 * Builds TelemetryContext objects for download, printer and print-job events. Most public methods
 * put their event-specific values into a new AdditionalData dictionary under fixed snake_case
 * keys, then hand it to one of the Printer overloads, which set PrinterName plus PageCount and/or
 * ErrorCode. Nullable inputs are added only when they have a value, so absent figures become
 * missing keys rather than nulls. Chunk and PrintFailure merge a caller dictionary over their own
 * keys, so the caller's entry wins on a clash.
 */
using System.Collections.Generic;
using IxmeDex.Models;

namespace IxmeDex.Service
{
    internal static class TelemetryContextFactory
    {
        /// <summary>
        /// Sets only DownloadKey and ErrorCode; AdditionalData stays the empty dictionary created
        /// by the TelemetryContext constructor.
        /// </summary>
        public static TelemetryContext Download(string downloadKey, string errorCode)
        {
            return new TelemetryContext
            {
                DownloadKey = downloadKey,
                ErrorCode = errorCode
            };
        }

        /// <summary>
        /// Resolves to the two-argument Printer overload, so PageCount and ErrorCode stay null.
        /// </summary>
        public static TelemetryContext PrinterSelected(string printerName, int selectionIndex, int totalPrinters)
        {
            return Printer(printerName, new Dictionary<string, object>
            {
                { "selection_index", selectionIndex },
                { "total_printers", totalPrinters }
            });
        }

        /// <summary>
        /// Has no printer name; the count, the names string and the connection type all go into
        /// AdditionalData.
        /// </summary>
        public static TelemetryContext PrinterListLoaded(int printerCount, string printerNames, string connectionType)
        {
            return Additional(new Dictionary<string, object>
            {
                { "printer_count", printerCount },
                { "printer_names", printerNames },
                { "connection_type", connectionType }
            });
        }

        /// <summary>
        /// Example: a chunked job with totalChunks 4, pagesPerChunk 50 and no delay gets
        /// total_chunks and pages_per_chunk keys but no delay_between_chunks_ms key.
        /// </summary>
        public static TelemetryContext PrintJob(
            string printerName,
            int pageCount,
            string printMode,
            string pageRanges,
            bool duplexEnabled,
            string duplexOrientation,
            int? totalChunks = null,
            int? pagesPerChunk = null,
            int? delayBetweenChunksMs = null)
        {
            var additionalData = new Dictionary<string, object>
            {
                { "print_mode", printMode },
                { "page_ranges", pageRanges },
                { "duplex_enabled", duplexEnabled },
                { "duplex_orientation", duplexOrientation }
            };

            AddIfHasValue(additionalData, "total_chunks", totalChunks);
            AddIfHasValue(additionalData, "pages_per_chunk", pagesPerChunk);
            AddIfHasValue(additionalData, "delay_between_chunks_ms", delayBetweenChunksMs);

            // pageCount goes to the top-level PageCount field, not into AdditionalData.
            return Printer(printerName, pageCount, additionalData);
        }

        /// <summary>
        /// Uses the same keys as PrintJob, plus pages_printed and duration_ms, and optionally
        /// document_size_mb and completed_chunks. A null completion throws NullReferenceException
        /// on the first property read.
        /// </summary>
        public static TelemetryContext PrintJobCompleted(PrintJobCompletionTelemetry completion)
        {
            var additionalData = new Dictionary<string, object>
            {
                { "print_mode", completion.PrintMode },
                { "page_ranges", completion.PageRanges },
                { "duplex_enabled", completion.DuplexEnabled },
                { "duplex_orientation", completion.DuplexOrientation },
                { "pages_printed", completion.PagesPrinted },
                { "duration_ms", completion.DurationMs }
            };

            AddIfHasValue(additionalData, "total_chunks", completion.TotalChunks);
            AddIfHasValue(additionalData, "pages_per_chunk", completion.PagesPerChunk);
            AddIfHasValue(additionalData, "delay_between_chunks_ms", completion.DelayBetweenChunksMs);
            AddIfHasValue(additionalData, "document_size_mb", completion.DocumentSizeMb);
            AddIfHasValue(additionalData, "completed_chunks", completion.CompletedChunks);

            return Printer(completion.PrinterName, completion.PageCount, additionalData);
        }

        /// <summary>
        /// Tags the event as chunked and adds the derived PagesPrinted; Chunk then merges these
        /// over its own chunk_index, total_chunks, start_page and end_page keys.
        /// </summary>
        public static TelemetryContext ChunkCompleted(ChunkPrintCompletionTelemetry completion)
        {
            return Chunk(completion.PrinterName, completion.ChunkIndex, completion.TotalChunks, completion.StartPage, completion.EndPage, new Dictionary<string, object>
            {
                { "print_mode", "chunked" },
                { "pages_printed", completion.PagesPrinted },
                { "duration_ms", completion.DurationMs }
            });
        }

        /// <summary>
        /// print_action is always the fixed value PrintToFile; PageCount stays null and the page
        /// total goes into AdditionalData instead.
        /// </summary>
        public static TelemetryContext PrintToFile(string printerName, string printMode, int totalPages)
        {
            return Printer(printerName, new Dictionary<string, object>
            {
                { "total_pages", totalPages },
                { "print_action", "PrintToFile" },
                { "print_mode", printMode }
            });
        }

        /// <summary>
        /// cancel_reason is a fixed value, so the context does not record whether the user or the
        /// system canceled.
        /// </summary>
        public static TelemetryContext PrintCanceled(string printerName, string printMode, int totalPages, int pagesPrinted)
        {
            return Printer(printerName, new Dictionary<string, object>
            {
                { "total_pages", totalPages },
                { "pages_printed", pagesPrinted },
                { "cancel_reason", "UserOrSystemCancel" },
                { "print_mode", printMode }
            });
        }

        /// <summary>
        /// pages_printed is left out when null; errorCode reaches the top-level ErrorCode field
        /// through the string Printer overload.
        /// </summary>
        public static TelemetryContext PrintEventError(
            string printerName,
            string errorCode,
            string printMode,
            int totalPages,
            int? pagesPrinted = null)
        {
            var additionalData = new Dictionary<string, object>
            {
                { "total_pages", totalPages },
                { "print_mode", printMode }
            };

            AddIfHasValue(additionalData, "pages_printed", pagesPrinted);

            return Printer(printerName, errorCode, additionalData);
        }

        /// <summary>
        /// The chunk keys are written first and then replaced by any same-named entries in
        /// additionalData, which is copied into this new dictionary rather than stored itself.
        /// </summary>
        public static TelemetryContext Chunk(
            string printerName,
            int chunkIndex,
            int totalChunks,
            int startPage,
            int endPage,
            Dictionary<string, object> additionalData = null)
        {
            var data = new Dictionary<string, object>
            {
                { "chunk_index", chunkIndex },
                { "total_chunks", totalChunks },
                { "start_page", startPage },
                { "end_page", endPage }
            };

            Merge(data, additionalData);

            return Printer(printerName, data);
        }

        public static TelemetryContext ChunkError(
            string printerName,
            string errorCode,
            int chunkIndex,
            int totalChunks,
            int startPage,
            int endPage,
            Dictionary<string, object> additionalData = null)
        {
            // ErrorCode is set after building because Chunk takes no error-code parameter.
            var context = Chunk(printerName, chunkIndex, totalChunks, startPage, endPage, additionalData);
            context.ErrorCode = errorCode;
            return context;
        }

        /// <summary>
        /// When pageCount is given it appears twice, as PageCount and inside AdditionalData. Merge
        /// runs last, so additionalData can replace print_mode, document_size_mb or page_count.
        /// </summary>
        public static TelemetryContext PrintFailure(
            string printerName,
            int? pageCount,
            string errorCode,
            string printMode,
            double? documentSizeMb = null,
            Dictionary<string, object> additionalData = null)
        {
            var data = new Dictionary<string, object>
            {
                { "print_mode", printMode }
            };

            AddIfHasValue(data, "document_size_mb", documentSizeMb);
            if (pageCount.HasValue)
            {
                data["page_count"] = pageCount.Value;
            }

            Merge(data, additionalData);

            return Printer(printerName, pageCount, errorCode, data);
        }

        /// <summary>
        /// The dictionary is stored as given, not copied, so later changes by the caller show in
        /// the context; null becomes a new empty dictionary.
        /// </summary>
        public static TelemetryContext Printer(string printerName, Dictionary<string, object> additionalData)
        {
            return new TelemetryContext
            {
                PrinterName = printerName,
                AdditionalData = additionalData ?? new Dictionary<string, object>()
            };
        }

        /// <summary>
        /// A literal null as the second argument would match both this and the errorCode overload
        /// and fail to compile, so callers pass typed values.
        /// </summary>
        public static TelemetryContext Printer(string printerName, int? pageCount = null, Dictionary<string, object> additionalData = null)
        {
            return new TelemetryContext
            {
                PrinterName = printerName,
                PageCount = pageCount,
                AdditionalData = additionalData ?? new Dictionary<string, object>()
            };
        }

        public static TelemetryContext Printer(string printerName, string errorCode, Dictionary<string, object> additionalData)
        {
            return new TelemetryContext
            {
                PrinterName = printerName,
                ErrorCode = errorCode,
                AdditionalData = additionalData ?? new Dictionary<string, object>()
            };
        }

        /// <summary>
        /// Sets every top-level field that PrintFailure needs; pageCount may be null.
        /// </summary>
        public static TelemetryContext Printer(string printerName, int? pageCount, string errorCode, Dictionary<string, object> additionalData)
        {
            return new TelemetryContext
            {
                PrinterName = printerName,
                PageCount = pageCount,
                ErrorCode = errorCode,
                AdditionalData = additionalData ?? new Dictionary<string, object>()
            };
        }

        /// <summary>
        /// For events with no printer: only AdditionalData is set.
        /// </summary>
        public static TelemetryContext Additional(Dictionary<string, object> additionalData)
        {
            return new TelemetryContext
            {
                AdditionalData = additionalData ?? new Dictionary<string, object>()
            };
        }

        /// <summary>
        /// A null value adds no key at all; a present value overwrites any existing entry under the
        /// same key.
        /// </summary>
        private static void AddIfHasValue(Dictionary<string, object> data, string key, int? value)
        {
            if (value.HasValue)
            {
                data[key] = value.Value;
            }
        }

        /// <summary>
        /// Applies the same rule to doubles such as document_size_mb.
        /// </summary>
        private static void AddIfHasValue(Dictionary<string, object> data, string key, double? value)
        {
            if (value.HasValue)
            {
                data[key] = value.Value;
            }
        }

        /// <summary>
        /// Entries from additionalData replace same-named keys already in data; a null
        /// additionalData adds nothing.
        /// </summary>
        private static void Merge(Dictionary<string, object> data, Dictionary<string, object> additionalData)
        {
            if (additionalData == null)
            {
                return;
            }

            foreach (var kvp in additionalData)
            {
                data[kvp.Key] = kvp.Value;
            }
        }
    }
}
