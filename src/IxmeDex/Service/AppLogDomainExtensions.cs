/*
 * Wraps each application and print event in a named extension method on AppLogService. Each method
 * picks an event name from Constants, formats the message and builds the context through
 * TelemetryContextFactory. It then makes a single Info, Warning or Error call, which writes to
 * Serilog and enqueues telemetry. The uuid or jobUuid argument passes through unchanged, tying the
 * event to a transaction or print job. Several methods share an event name and differ only in
 * their context, so the event name alone does not tell them apart.
 */
using System;
using System.Collections.Generic;
using IxmeDex.Models;

namespace IxmeDex.Service
{
    internal static class AppLogDomainExtensions
    {
        /// <summary>
        /// No context is attached; the device ID appears only in the message text.
        /// </summary>
        public static void ApplicationStarted(this AppLogService appLog, string deviceId, string uuid)
        {
            appLog.Info(
                Constants.EventApplicationStart,
                $"Application started successfully with Device ID: {deviceId}",
                null,
                uuid);
        }

        /// <summary>
        /// Reads exception.Message when building the message, so the exception must not be null.
        /// The exception goes to the Error call while the context stays null.
        /// </summary>
        public static void PasteFailed(this AppLogService appLog, Exception exception, string uuid)
        {
            appLog.Error(
                Constants.EventApplicationError,
                $"Failed to paste from clipboard: {exception.Message}",
                exception,
                null,
                uuid);
        }

        /// <summary>
        /// The caller supplies the message. The key and error code travel only in the download
        /// context.
        /// </summary>
        public static void DownloadFailed(this AppLogService appLog, string message, Exception exception, string downloadKey, string errorCode, string uuid)
        {
            appLog.Error(
                Constants.EventDownloadFailed,
                message,
                exception,
                TelemetryContextFactory.Download(downloadKey, errorCode),
                uuid);
        }

        /// <summary>
        /// The selection index and printer count go into the context unchanged, so their base is
        /// whatever the caller uses.
        /// </summary>
        public static void PrinterSelected(this AppLogService appLog, string printerName, int selectionIndex, int totalPrinters, string uuid)
        {
            appLog.Info(
                Constants.EventPrinterSelected,
                $"Printer selected: {printerName}",
                TelemetryContextFactory.PrinterSelected(printerName, selectionIndex, totalPrinters),
                uuid);
        }

        /// <summary>
        /// The printer names arrive as one string already joined by the caller, together with the
        /// connection type.
        /// </summary>
        public static void PrinterListLoaded(this AppLogService appLog, int printerCount, string printerNames, string connectionType, string uuid)
        {
            appLog.Info(
                Constants.EventPrinterListLoaded,
                $"Loaded {printerCount} available printers",
                TelemetryContextFactory.PrinterListLoaded(printerCount, printerNames, connectionType),
                uuid);
        }

        /// <summary>
        /// Fills the optional totalChunks slot of PrintJob by name and leaves the other optional
        /// slots at their defaults.
        /// </summary>
        public static void PrintJobStarted(this AppLogService appLog, string printerName, int pageCount, string printMode, string pageRanges, bool duplexEnabled, string duplexOrientation, int totalChunks, string uuid)
        {
            appLog.Info(
                Constants.EventPrintJobStarted,
                $"Print job started: {pageRanges} to {printerName} (mode: {printMode})",
                TelemetryContextFactory.PrintJob(printerName, pageCount, printMode, pageRanges, duplexEnabled, duplexOrientation, totalChunks: totalChunks),
                uuid);
        }

        /// <summary>
        /// Uses the same event name as ChunkedPrintProcessingStarted. It is told apart only by its
        /// message and by leaving out the chunk fields.
        /// </summary>
        public static void PrintProcessingStarted(this AppLogService appLog, string printerName, int pageCount, string printMode, string pageRanges, bool duplexEnabled, string duplexOrientation, string jobUuid)
        {
            appLog.Info(
                Constants.EventPrintJobProcessingStarted,
                $"Full document print started: {pageCount} pages to {printerName}",
                TelemetryContextFactory.PrintJob(printerName, pageCount, printMode, pageRanges, duplexEnabled, duplexOrientation),
                jobUuid);
        }

        /// <summary>
        /// The print mode is fixed to "chunked". The chunk count, pages per chunk and delay fill
        /// PrintJob's named optional slots.
        /// </summary>
        public static void ChunkedPrintProcessingStarted(this AppLogService appLog, string printerName, int pageCount, string pageRanges, int totalChunks, int pagesPerChunk, int delayBetweenChunksMs, bool duplexEnabled, string duplexOrientation, string jobUuid)
        {
            appLog.Info(
                Constants.EventPrintJobProcessingStarted,
                $"Chunked print processing started: {pageCount} pages in {totalChunks} chunks to {printerName}",
                TelemetryContextFactory.PrintJob(
                    printerName,
                    pageCount,
                    "chunked",
                    pageRanges,
                    duplexEnabled,
                    duplexOrientation,
                    totalChunks: totalChunks,
                    pagesPerChunk: pagesPerChunk,
                    delayBetweenChunksMs: delayBetweenChunksMs),
                jobUuid);
        }

        /// <summary>
        /// Message and context both read from completion, so it must not be null. For example, 40
        /// of 50 pages in 1200 ms reads "40/50 pages … in 1200 ms".
        /// </summary>
        public static void PrintJobCompleted(this AppLogService appLog, PrintJobCompletionTelemetry completion, string uuid)
        {
            appLog.Info(
                Constants.EventPrintJobCompleted,
                $"Print job completed: {completion.PagesPrinted}/{completion.PageCount} pages to {completion.PrinterName} in {completion.DurationMs} ms",
                TelemetryContextFactory.PrintJobCompleted(completion),
                uuid);
        }

        /// <summary>
        /// Logs under the same event name as PrintFailure but with a bare printer context: printer
        /// name, page count and a null third argument.
        /// </summary>
        public static void PrintFailed(this AppLogService appLog, string message, Exception exception, string printerName, int? pageCount, string uuid)
        {
            appLog.Error(
                Constants.EventPrintFailed,
                message,
                exception,
                TelemetryContextFactory.Printer(printerName, pageCount, null),
                uuid);
        }

        /// <summary>
        /// Logs under the same event name as PrintFailed, with a richer context: exception kind,
        /// print mode, document size in MB and optional extras.
        /// </summary>
        public static void PrintFailure(this AppLogService appLog, string message, Exception exception, string printerName, int? pageCount, string exceptionKind, string printMode, double? documentSizeMb, string jobUuid, Dictionary<string, object> extras = null)
        {
            appLog.Error(
                Constants.EventPrintFailed,
                message,
                exception,
                TelemetryContextFactory.PrintFailure(printerName, pageCount, exceptionKind, printMode, documentSizeMb, extras),
                jobUuid);
        }

        /// <summary>
        /// Logs a Warning whose message is the caller's notes text, so the message content is
        /// whatever the caller passes.
        /// </summary>
        public static void PrintToFileDetected(this AppLogService appLog, string printerName, string printMode, int pageCount, string notes, string jobUuid)
        {
            appLog.Warning(
                Constants.EventPrintToFileDetected,
                notes,
                TelemetryContextFactory.PrintToFile(printerName, printMode, pageCount),
                jobUuid);
        }

        /// <summary>
        /// Uses the chunk cancel event name even though the mode recorded is
        /// "optimized_full_document".
        /// </summary>
        public static void OptimizedPrintCanceled(this AppLogService appLog, string printerName, int totalPages, int pagesPrinted, string jobUuid)
        {
            appLog.Warning(
                Constants.EventChunkPrintCanceled,
                "Optimized full document print job was canceled",
                TelemetryContextFactory.PrintCanceled(printerName, "optimized_full_document", totalPages, pagesPrinted),
                jobUuid);
        }

        /// <summary>
        /// The shared error path for print-event failures. The event name comes from the caller,
        /// and pagesPrinted stays null unless the caller passes it.
        /// </summary>
        public static void PrintEventFailed(this AppLogService appLog, string eventName, string message, Exception exception, string printerName, string errorCode, string printMode, int totalPages, string uuid, int? pagesPrinted = null)
        {
            appLog.Error(
                eventName,
                message,
                exception,
                TelemetryContextFactory.PrintEventError(printerName, errorCode, printMode, totalPages, pagesPrinted),
                uuid);
        }

        /// <summary>
        /// The error code is the exception's short type name (an IOException gives "IOException").
        /// pagesPrinted is left null. exception must not be null.
        /// </summary>
        public static void OptimizedBeginPrintFailed(this AppLogService appLog, string printerName, int totalPages, Exception exception, string uuid)
        {
            appLog.PrintEventFailed(
                Constants.EventChunkBeginPrintError,
                "Error during BeginPrint event for optimized full document: " + exception.Message,
                exception,
                printerName,
                exception.GetType().Name,
                "optimized_full_document",
                totalPages,
                uuid);
        }

        /// <summary>
        /// Same shape as OptimizedBeginPrintFailed, but it also forwards pagesPrinted, which the
        /// begin variant leaves null.
        /// </summary>
        public static void OptimizedEndPrintFailed(this AppLogService appLog, string printerName, int totalPages, int pagesPrinted, Exception exception, string jobUuid)
        {
            appLog.PrintEventFailed(
                Constants.EventChunkEndPrintError,
                "Error during EndPrint event for optimized full document: " + exception.Message,
                exception,
                printerName,
                exception.GetType().Name,
                "optimized_full_document",
                totalPages,
                jobUuid,
                pagesPrinted);
        }

        /// <summary>
        /// The chunk context gets one extra entry that marks the action as PrintToFile.
        /// </summary>
        public static void ChunkPrintToFileDetected(this AppLogService appLog, string printerName, int chunkIndex, int totalChunks, int startPage, int endPage, string uuid)
        {
            appLog.Warning(
                Constants.EventPrintToFileDetected,
                "Print to file action detected and canceled",
                TelemetryContextFactory.Chunk(printerName, chunkIndex, totalChunks, startPage, endPage, new Dictionary<string, object>
                {
                    ["print_action"] = "PrintToFile"
                }),
                uuid);
        }

        /// <summary>
        /// chunkIndex is zero-based and shown one-based. Index 0 of 3 chunks reads "Chunk 1/3".
        /// </summary>
        public static void ChunkPrintCanceled(this AppLogService appLog, string printerName, int chunkIndex, int totalChunks, int startPage, int endPage, string uuid)
        {
            appLog.Warning(
                Constants.EventChunkPrintCanceled,
                $"Chunk {chunkIndex + 1}/{totalChunks} print job was canceled",
                TelemetryContextFactory.Chunk(printerName, chunkIndex, totalChunks, startPage, endPage, new Dictionary<string, object>
                {
                    ["cancel_reason"] = "UserOrSystemCancel"
                }),
                uuid);
        }

        /// <summary>
        /// Shows the chunk one-based with its page range and duration. completion must not be null.
        /// </summary>
        public static void ChunkPrintCompleted(this AppLogService appLog, ChunkPrintCompletionTelemetry completion, string uuid)
        {
            appLog.Info(
                Constants.EventChunkPrintCompleted,
                $"Chunk {completion.ChunkIndex + 1}/{completion.TotalChunks} completed: pages {completion.StartPage}-{completion.EndPage} to {completion.PrinterName} in {completion.DurationMs} ms",
                TelemetryContextFactory.ChunkCompleted(completion),
                uuid);
        }

        /// <summary>
        /// The shared error path for chunk failures. additionalData is optional and goes unchanged
        /// to ChunkError with the chunk's position and page range.
        /// </summary>
        public static void ChunkEventFailed(this AppLogService appLog, string eventName, string message, Exception exception, string printerName, string errorCode, int chunkIndex, int totalChunks, int startPage, int endPage, string uuid, Dictionary<string, object> additionalData = null)
        {
            appLog.Error(
                eventName,
                message,
                exception,
                TelemetryContextFactory.ChunkError(printerName, errorCode, chunkIndex, totalChunks, startPage, endPage, additionalData),
                uuid);
        }

        /// <summary>
        /// Passes the exception's type name as the error code and adds no extra data.
        /// </summary>
        public static void ChunkBeginPrintFailed(this AppLogService appLog, string printerName, int chunkIndex, int totalChunks, int startPage, int endPage, Exception exception, string uuid)
        {
            appLog.ChunkEventFailed(
                Constants.EventChunkBeginPrintError,
                $"Error during BeginPrint event for chunk {chunkIndex + 1}: {exception.Message}",
                exception,
                printerName,
                exception.GetType().Name,
                chunkIndex,
                totalChunks,
                startPage,
                endPage,
                uuid);
        }

        /// <summary>
        /// Differs from ChunkBeginPrintFailed only in event name and message text.
        /// </summary>
        public static void ChunkEndPrintFailed(this AppLogService appLog, string printerName, int chunkIndex, int totalChunks, int startPage, int endPage, Exception exception, string uuid)
        {
            appLog.ChunkEventFailed(
                Constants.EventChunkEndPrintError,
                $"Error during EndPrint event for chunk {chunkIndex + 1}: {exception.Message}",
                exception,
                printerName,
                exception.GetType().Name,
                chunkIndex,
                totalChunks,
                startPage,
                endPage,
                uuid);
        }

        /// <summary>
        /// Logs under the general print-failure event, not a chunk event. The error code is fixed
        /// to "SEHException" whatever the exception's actual type. document_size_mb may be null.
        /// </summary>
        public static void ChunkPdfiumFailed(this AppLogService appLog, string printerName, int chunkIndex, int totalChunks, int startPage, int endPage, Exception exception, double? documentSizeMb, string uuid)
        {
            appLog.ChunkEventFailed(
                Constants.EventPrintFailed,
                $"PDFium native library error during chunk {chunkIndex + 1} printing: {exception.Message}",
                exception,
                printerName,
                "SEHException",
                chunkIndex,
                totalChunks,
                startPage,
                endPage,
                uuid,
                new Dictionary<string, object>
                {
                    ["error_source"] = "PDFium_Native_Library",
                    ["document_size_mb"] = documentSizeMb
                });
        }

        /// <summary>
        /// Also uses the general print-failure event, but takes the error code from the exception's
        /// own type name.
        /// </summary>
        public static void ChunkFreshPdfFailed(this AppLogService appLog, string printerName, int chunkIndex, int totalChunks, int startPage, int endPage, Exception exception, double? documentSizeMb, string uuid)
        {
            appLog.ChunkEventFailed(
                Constants.EventPrintFailed,
                $"Error creating fresh PDF object for chunk {chunkIndex + 1}: {exception.Message}",
                exception,
                printerName,
                exception.GetType().Name,
                chunkIndex,
                totalChunks,
                startPage,
                endPage,
                uuid,
                new Dictionary<string, object>
                {
                    ["document_size_mb"] = documentSizeMb
                });
        }

        /// <summary>
        /// Passes no exception. completed_chunks equals chunkIndex because indexes are zero-based:
        /// a failure at index 2 means chunks 0 and 1 finished.
        /// </summary>
        public static void ChunkPrintFailed(this AppLogService appLog, string printerName, int chunkIndex, int totalChunks, int startPage, int endPage, int totalPages, string uuid)
        {
            appLog.Error(
                Constants.EventChunkPrintFailed,
                $"Failed to print chunk {chunkIndex + 1}/{totalChunks}, stopping print job",
                null,
                TelemetryContextFactory.Printer(printerName, "ChunkPrintFailure", new Dictionary<string, object>
                {
                    ["failed_chunk_index"] = chunkIndex,
                    ["total_chunks"] = totalChunks,
                    ["start_page"] = startPage,
                    ["end_page"] = endPage,
                    ["total_pages"] = totalPages,
                    ["completed_chunks"] = chunkIndex
                }),
                uuid);
        }
    }
}
