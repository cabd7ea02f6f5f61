using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using IxmeDex.Models;
using PdfiumViewer;
using Serilog;

namespace IxmeDex.Service
{
    /// <summary>
    /// Keeps no job state apart from _currentOptions, which each Print call overwrites and both
    /// document-loading helpers read, so overlapping Print calls would read whichever options were
    /// stored last.
    /// </summary>
    internal class PrintWorkflowService
    {
        private readonly Config _config;
        private readonly PageRangeService _pageRangeService;
        private readonly ProcessMemoryService _processMemoryService;
        private readonly AppLogService _appLog;
        /// <summary>
        /// UI callbacks: status-line text, an error dialog that takes a message and a title, and
        /// the print button's enabled state.
        /// </summary>
        private readonly Action<string> _setMessageStatus;
        private readonly Action<string, string> _showErrorMessage;
        private readonly Action<bool> _setPrintButtonEnabled;
        /// <summary>
        /// Called with options.RedeemKey from each BeginPrint that is not a print-to-file job, so
        /// it runs at most once per PrintDocument: once per page range in full mode and once per
        /// chunk in chunked mode.
        /// </summary>
        private readonly Action<string> _redeemDownloadKey;
        /// <summary>
        /// Invoked again at every log call rather than read once, so each log entry carries
        /// whatever identifier the caller returns at that moment.
        /// </summary>
        private readonly Func<string> _getCurrentUuid;
        /// <summary>
        /// Set at the start of Print and read by CreateFreshPdfDocument and
        /// CreateOptimizedPdfDocument, which take their PDF bytes from here instead of from a
        /// parameter.
        /// </summary>
        private PrintOptions _currentOptions;

        public PrintWorkflowService(
            Config config,
            PageRangeService pageRangeService,
            ProcessMemoryService processMemoryService,
            AppLogService appLog,
            Action<string> setMessageStatus,
            Action<string, string> showErrorMessage,
            Action<bool> setPrintButtonEnabled,
            Action<string> redeemDownloadKey,
            Func<string> getCurrentUuid)
        {
            _config = config;
            _pageRangeService = pageRangeService;
            _processMemoryService = processMemoryService;
            _appLog = appLog;
            _setMessageStatus = setMessageStatus;
            _showErrorMessage = showErrorMessage;
            _setPrintButtonEnabled = setPrintButtonEnabled;
            _redeemDownloadKey = redeemDownloadKey;
            _getCurrentUuid = getCurrentUuid;
        }

        /// <summary>
        /// Full-document mode logs its errors and rethrows them, so they reach the handlers below
        /// and end in an error dialog. Chunked mode catches errors inside its own try and returns,
        /// so only exceptions raised before that try reach these handlers.
        /// </summary>
        public void Print(PrintOptions options)
        {
            // Must be stored before either mode runs, because the document-loading helpers read
            // the PDF bytes from this field.
            _currentOptions = options;

            // Checks the PdfDocument already carried in the options; the print modes then load
            // their own documents from PdfData rather than printing this one.
            if (options.PdfDocument.PageCount == 0)
            {
                _setMessageStatus.Invoke("No pages to print.");
                return;
            }

            // Disabled only after the empty check and re-enabled in finally, so every path past
            // this point, exceptions included, turns the button back on.
            _setPrintButtonEnabled.Invoke(false);

            try
            {
                // The mode comes only from configuration; nothing here falls back to the other
                // mode after a failure.
                if (_config.UseChunkedPrinting)
                {
                    Log.Information($"Using chunked printing mode for ranges {_pageRangeService.FormatPageRanges(options.PageRanges)}");
                    PrintDocumentInChunks(options);
                }
                else
                {
                    Log.Information($"Using full document printing mode for ranges {_pageRangeService.FormatPageRanges(options.PageRanges)}");
                    PrintEntireDocument(options);
                }
            }
            catch (OutOfMemoryException memEx)
            {
                // An OutOfMemoryException raised while loading the PDF does not arrive here,
                // because both loading helpers wrap it in InvalidOperationException; this handler
                // sees only out-of-memory errors thrown outside document loading.
                _setMessageStatus.Invoke("Document too large for printing. Please try chunked printing mode or contact support.");
                _appLog.PrintFailure($"Out of memory error during printing: {memEx.Message}",
                    memEx,
                    printerName: options.PrinterName,
                    pageCount: options.PdfDocument.PageCount,
                    exceptionKind: "OutOfMemoryException",
                    printMode: _config.UseChunkedPrinting ? "chunked" : "full_document",
                    documentSizeMb: GetDocumentSizeMb(options),
                    jobUuid: _getCurrentUuid());
                _showErrorMessage.Invoke("Document is too large to print in full document mode. The application ran out of memory. Please change UseChunkedPrinting to true in Config.cs and try again.", "Memory Error");
            }
            catch (SEHException sehEx)
            {
                // SEHException is how unmanaged structured exceptions, here from the native PDFium
                // library, reach managed code; the extras entry tags the log record with that
                // source.
                _setMessageStatus.Invoke("PDF rendering error. Document may be too large for full document printing.");
                _appLog.PrintFailure($"PDFium native library error during printing: {sehEx.Message}",
                    sehEx,
                    printerName: options.PrinterName,
                    pageCount: options.PdfDocument.PageCount,
                    exceptionKind: "SEHException",
                    printMode: _config.UseChunkedPrinting ? "chunked" : "full_document",
                    documentSizeMb: GetDocumentSizeMb(options),
                    jobUuid: _getCurrentUuid(),
                    extras: new Dictionary<string, object>
                    {
                        { "error_source", "PDFium_Native_Library" }
                    });
                _showErrorMessage.Invoke($"PDF rendering failed due to document size limitations. This document ({options.PdfDocument.PageCount} pages) may be too large for full document printing. Please try chunked printing mode by setting UseChunkedPrinting = true in Config.cs.", "PDF Rendering Error");
            }
            catch (Exception ex)
            {
                // Catches all other exceptions, including the InvalidOperationException wrappers
                // from document loading; the runtime type name is logged as the exception kind.
                _setMessageStatus.Invoke("Printing failed: " + ex.Message);
                _appLog.PrintFailure($"Printing failed with unexpected error: {ex.Message}",
                    ex,
                    printerName: options.PrinterName,
                    pageCount: options.PdfDocument.PageCount,
                    exceptionKind: ex.GetType().Name,
                    printMode: _config.UseChunkedPrinting ? "chunked" : "full_document",
                    documentSizeMb: GetDocumentSizeMb(options),
                    jobUuid: _getCurrentUuid());
                _showErrorMessage.Invoke("Printing failed: " + ex.Message, "Print Error");
            }
            finally
            {
                // Runs on success, failure and early return from either mode alike.
                _setPrintButtonEnabled.Invoke(true);
            }
        }

        /// <summary>
        /// Loads a new PdfiumViewer document from _currentOptions.PdfData. Each call returns an
        /// independent object that the caller owns and must dispose. Chunked mode calls this once
        /// per chunk, and full mode calls it once per job unless the optimized path is chosen.
        /// </summary>
        private PdfDocument CreateFreshPdfDocument()
        {
            // Throws when Print has not stored options yet or the stored options carry no bytes.
            if (_currentOptions?.PdfData == null)
            {
                throw new InvalidOperationException("No PDF data available. Please download a document first.");
            }

            try
            {
                // Collect, wait for finalizers, collect again: the second pass reclaims objects
                // whose finalizers ran in between.
                if (_config.EnableMemoryOptimization)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    Log.Information("Memory optimization: Forced garbage collection before PDF creation");
                }

                // Converts bytes to megabytes for the log, e.g. 5,242,880 bytes prints as 5.00 MB.
                Log.Information($"Creating fresh PDF document from {_currentOptions.PdfData.Length / (1024.0 * 1024.0):F2} MB of data");

                var memoryStream = new MemoryStream(_currentOptions.PdfData);
                var pdfDocument = PdfDocument.Load(memoryStream);

                Log.Information($"Successfully created PDF document with {pdfDocument.PageCount} pages");
                return pdfDocument;
            }
            catch (OutOfMemoryException ex)
            {
                // The out-of-memory error is replaced by an InvalidOperationException with a
                // user-facing message, keeping the original as the inner exception.
                Log.Error(ex, "Out of memory while creating PDF document");
                throw new InvalidOperationException("Document is too large to process. Please try a smaller document or use chunked printing mode.", ex);
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original exception type, so the callers' SEHException
                // handlers still match.
                Log.Error(ex, "Error creating PDF document");
                throw;
            }
        }

        /// <summary>
        /// Same load as CreateFreshPdfDocument, but its optional cleanup depends on
        /// EnableAggressiveMemoryCleanup rather than EnableMemoryOptimization, and it logs process
        /// memory after loading. Full mode uses it only for jobs over 100 pages when
        /// UseLowMemoryMode is on.
        /// </summary>
        private PdfDocument CreateOptimizedPdfDocument()
        {
            if (_currentOptions?.PdfData == null)
            {
                throw new InvalidOperationException("No PDF data available. Please download a document first.");
            }

            try
            {
                Log.Information($"Creating memory-optimized PDF document from {_currentOptions.PdfData.Length / (1024.0 * 1024.0):F2} MB of data");

                if (_config.EnableAggressiveMemoryCleanup)
                {
                    PerformAggressiveMemoryCleanup();
                }

                var memoryStream = new MemoryStream(_currentOptions.PdfData);
                var pdfDocument = PdfDocument.Load(memoryStream);

                Log.Information($"Successfully created memory-optimized PDF document with {pdfDocument.PageCount} pages");
                _processMemoryService.LogMemoryInfo("After optimized PDF creation");

                return pdfDocument;
            }
            catch (OutOfMemoryException ex)
            {
                Log.Error(ex, "Out of memory while creating optimized PDF document");
                // Wrapped like the out-of-memory case in CreateFreshPdfDocument, so callers see an
                // InvalidOperationException here as well.
                throw new InvalidOperationException("Document is too large to process even with optimization. Please try chunked printing mode.", ex);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error creating optimized PDF document");
                throw;
            }
        }

        /// <summary>
        /// Best effort: any exception is logged as a warning and swallowed, so the print work that
        /// called it carries on.
        /// </summary>
        private void PerformAggressiveMemoryCleanup()
        {
            try
            {
                Log.Information("Performing aggressive memory cleanup...");

                // Five rounds of collect, finalize and collect, so objects freed by one round's
                // finalizers are reclaimed in the next.
                for (int i = 0; i < 5; i++)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }

                // The third argument makes this forced generation-2 collection blocking, so it
                // completes before the following finalizer wait.
                GC.Collect(2, GCCollectionMode.Forced, true);
                GC.WaitForPendingFinalizers();

                Log.Information("Aggressive memory cleanup completed");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error during aggressive memory cleanup");
            }
        }

        /// <summary>
        /// Applies the settings for one print job. startPage and endPage are an inclusive page
        /// range passed on through FromPage and ToPage.
        /// </summary>
        private void ConfigurePrinterSettings(PrintDocument printDocument, PrintOptions options, int startPage, int endPage)
        {
            printDocument.PrinterSettings.PrinterName = options.PrinterName;
            // Copies is always set to 1, whatever the printer default is.
            printDocument.PrinterSettings.Copies = 1;
            // StandardPrintController prints without the progress dialog that the default
            // controller shows.
            printDocument.PrintController = new StandardPrintController();
            printDocument.PrinterSettings.FromPage = startPage;
            printDocument.PrinterSettings.ToPage = endPage;

            // Resolution is set only when memory optimization is on; otherwise the printer's
            // default resolution is kept.
            if (_config.EnableMemoryOptimization)
            {
                printDocument.DefaultPageSettings.PrinterResolution.X = _config.PrintDpi;
                printDocument.DefaultPageSettings.PrinterResolution.Y = _config.PrintDpi;
                Log.Information($"Set printer DPI to {_config.PrintDpi} for memory optimization");
            }

            ConfigureDuplexSettings(printDocument, options);
        }

        private void ConfigureDuplexSettings(PrintDocument printDocument, PrintOptions options)
        {
            // Only DuplexEnabled is read here: true selects Duplex.Vertical, false selects
            // Simplex.
            printDocument.PrinterSettings.Duplex = options.DuplexEnabled ? Duplex.Vertical : Duplex.Simplex;
        }

        /// <summary>
        /// Attaches the full-mode handlers to one PrintDocument. totalPages is the size of the
        /// current range, not of the whole job. currentPage is captured by all three lambdas and
        /// belongs to this PrintDocument alone, so each range counts again from zero.
        /// </summary>
        private void SetupOptimizedPrintEventHandlers(PrintDocument printDocument, PrintOptions options, int totalPages, PrintExecutionState executionState)
        {
            int currentPage = 0;

            printDocument.BeginPrint += (s, e) =>
            {
                try
                {
                    _setMessageStatus.Invoke($"Starting optimized full document print ({totalPages} pages)...");
                    Log.Information("Optimized full document print job started.");

                    // A print-to-file job is cancelled through e.Cancel and the download key is
                    // not redeemed. WasCanceled is set so PrintEntireDocument skips the remaining
                    // ranges.
                    if (e.PrintAction == PrintAction.PrintToFile)
                    {
                        e.Cancel = true;
                        executionState.WasCanceled = true;
                        _setMessageStatus.Invoke("Print to file is not supported.");
                        _appLog.PrintToFileDetected(
                            printerName: options.PrinterName,
                            printMode: "optimized_full_document",
                            pageCount: totalPages,
                            notes: "Print to file action detected and canceled for optimized full document",
                            jobUuid: _getCurrentUuid());
                    }
                    else
                    {
                        Log.Information("Print action is valid, proceeding with optimized full document print job.");
                        // Runs at job start, before any PrintPage event for this document.
                        _redeemDownloadKey(options.RedeemKey);
                    }
                }
                catch (Exception ex)
                {
                    // Errors here, including one from the redeem callback, are logged but not
                    // rethrown, so the job continues.
                    _appLog.OptimizedBeginPrintFailed(options.PrinterName, totalPages, ex, _getCurrentUuid());
                }
            };

            printDocument.PrintPage += (s, e) =>
            {
                try
                {
                    // Counts PrintPage events for this document; the memory intervals, progress
                    // text and printed-page totals below are all based on this count.
                    currentPage++;

                    // With both flags on and an interval of 25, this runs at pages 25, 50, 75 and
                    // so on. An interval of 0 makes the modulo throw DivideByZeroException, which
                    // the catch below logs on each page.
                    if (_config.EnableMemoryOptimization && _config.ForceGarbageCollection && currentPage % _config.MemoryCheckInterval == 0)
                    {
                        _processMemoryService.LogMemoryInfo($"Before GC at page {currentPage}");

                        if (_config.EnableAggressiveMemoryCleanup)
                        {
                            PerformAggressiveMemoryCleanup();
                        }
                        else
                        {
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                        }

                        _processMemoryService.LogMemoryInfo($"After GC at page {currentPage}");

                        // The critical check comes first so a critical state is never reported
                        // only as high; both branches show the same progress text.
                        if (_processMemoryService.IsMemoryUsageCritical())
                        {
                            Log.Error($"CRITICAL memory usage at page {currentPage} - Application may crash soon!");
                            _setMessageStatus.Invoke($"Printing page {currentPage}/{totalPages}...");
                        }
                        else if (_processMemoryService.IsMemoryUsageHigh())
                        {
                            Log.Warning($"High memory usage at page {currentPage} - Consider using chunked printing mode");
                            _setMessageStatus.Invoke($"Printing page {currentPage}/{totalPages}...");
                        }
                    }

                    // Independent of the block above, so when both intervals fall on the same page
                    // the aggressive cleanup can run twice for that page.
                    if (_config.EnableAggressiveMemoryCleanup && currentPage % _config.MemoryCleanupInterval == 0)
                    {
                        Log.Information($"Performing additional memory cleanup at page {currentPage}");
                        PerformAggressiveMemoryCleanup();
                    }

                    // Progress text appears only for ranges over 50 pages, every 10th page; a
                    // 120-page range updates at 10, 20 and so on up to 120.
                    if (totalPages > 50 && currentPage % 10 == 0)
                    {
                        _setMessageStatus.Invoke($"Printing page {currentPage}/{totalPages}...");
                        Log.Information($"Printing page {currentPage}/{totalPages}");

                        // The inner modulo test is already true here, so only the page count
                        // decides: ranges over 200 pages also log memory every 10 pages.
                        if (totalPages > 200 && currentPage % 10 == 0)
                        {
                            _processMemoryService.LogMemoryInfo($"Page {currentPage} progress");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed so a failure in this bookkeeping does not abort the
                    // job.
                    Log.Error(ex, $"Error during PrintPage event at page {currentPage}");
                }
            };

            printDocument.EndPrint += (s, e) =>
            {
                try
                {
                    Log.Information($"Optimized full document print job ended.");
                    // A cancelled job records the number of pages counted so far as pagesPrinted,
                    // but adds nothing to executionState.PagesPrinted.
                    if (e.Cancel)
                    {
                        executionState.WasCanceled = true;
                        _setMessageStatus.Invoke("Optimized full document print was canceled.");
                        _appLog.OptimizedPrintCanceled(
                            printerName: options.PrinterName,
                            totalPages: totalPages,
                            pagesPrinted: currentPage,
                            jobUuid: _getCurrentUuid());
                    }
                    else
                    {
                        // Added rather than assigned, because one state object collects counts
                        // across every range of the job. For ranges 1-5 and 10-12 that raise one
                        // event per page, it adds 5 and then 3, giving 8.
                        executionState.PagesPrinted += currentPage;

                        Log.Information($"Optimized full document print completed successfully. Printed {currentPage} pages.");
                        _setMessageStatus.Invoke($"Document printed successfully! ({currentPage} pages)");
                    }
                }
                catch (Exception ex)
                {
                    _setMessageStatus.Invoke("Error occurred after printing optimized full document.");
                    _appLog.OptimizedEndPrintFailed(
                        printerName: options.PrinterName,
                        totalPages: totalPages,
                        pagesPrinted: currentPage,
                        exception: ex,
                        jobUuid: _getCurrentUuid());
                }
            };
        }

        /// <summary>
        /// Attaches the chunk-mode handlers to one PrintDocument. Unlike the full-mode handlers,
        /// these do no memory checks or cleanup.
        /// </summary>
        private void SetupPrintEventHandlers(PrintDocument printDocument, PrintOptions options, int chunkIndex, int totalChunks, int startPage, int endPage, PrintExecutionState executionState)
        {
            // Starts one below startPage so the first PrintPage shows startPage; a chunk covering
            // pages 51-100 shows 51, 52 and so on.
            int currentDisplayPage = startPage - 1;
            printDocument.PrintPage += (s, e) =>
            {
                currentDisplayPage++;
                _setMessageStatus.Invoke($"Printing page {currentDisplayPage} (chunk {chunkIndex + 1}/{totalChunks})...");
            };

            printDocument.BeginPrint += (s, e) =>
            {
                try
                {
                    _setMessageStatus.Invoke($"Starting chunk {chunkIndex + 1}/{totalChunks} (pages {startPage}-{endPage})...");
                    Log.Information($"Chunk {chunkIndex + 1} print job started.");

                    // Cancels print-to-file the same way as full mode. Setting WasCanceled makes
                    // PrintSingleChunk report the chunk as cancelled, and the chunk loop then
                    // stops.
                    if (e.PrintAction == PrintAction.PrintToFile)
                    {
                        e.Cancel = true;
                        executionState.WasCanceled = true;
                        _setMessageStatus.Invoke("Print to file is not supported.");
                        _appLog.ChunkPrintToFileDetected(
                            printDocument.PrinterSettings.PrinterName,
                            chunkIndex,
                            totalChunks,
                            startPage,
                            endPage,
                            _getCurrentUuid());
                    }
                    else
                    {
                        Log.Information("Print action is valid, proceeding with chunk print job.");
                        // Each chunk is its own job here, so the key is redeemed again for every
                        // chunk that starts normally.
                        _redeemDownloadKey(options.RedeemKey);
                    }
                }
                catch (Exception ex)
                {
                    _appLog.ChunkBeginPrintFailed(
                        printDocument.PrinterSettings.PrinterName,
                        chunkIndex,
                        totalChunks,
                        startPage,
                        endPage,
                        ex,
                        _getCurrentUuid());
                }
            };

            printDocument.EndPrint += (s, e) =>
            {
                try
                {
                    Log.Information($"Chunk {chunkIndex + 1} print job ended.");
                    if (e.Cancel)
                    {
                        executionState.WasCanceled = true;
                        _setMessageStatus.Invoke($"Chunk {chunkIndex + 1} print was canceled.");
                        _appLog.ChunkPrintCanceled(
                            printDocument.PrinterSettings.PrinterName,
                            chunkIndex,
                            totalChunks,
                            startPage,
                            endPage,
                            _getCurrentUuid());
                    }
                    else
                    {
                        Log.Information($"Chunk {chunkIndex + 1} completed successfully.");
                        // Assigned rather than added, because each chunk has its own state object.
                        // The value is the planned chunk size, not a count of PrintPage events.
                        executionState.PagesPrinted = endPage - startPage + 1;

                        // Depends on the loop's chunk index agreeing with the count from
                        // PageRangeService; if the two differ, this final message does not appear.
                        if (chunkIndex == totalChunks - 1)
                        {
                            _setMessageStatus.Invoke("All chunks printed successfully!");
                            Log.Information("All chunks printed successfully.");
                        }
                        else
                        {
                            _setMessageStatus.Invoke($"Chunk {chunkIndex + 1} completed. Preparing next chunk...");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _setMessageStatus.Invoke($"Error occurred after printing chunk {chunkIndex + 1}.");
                    _appLog.ChunkEndPrintFailed(
                        printDocument.PrinterSettings.PrinterName,
                        chunkIndex,
                        totalChunks,
                        startPage,
                        endPage,
                        ex,
                        _getCurrentUuid());
                }
            };
        }

        /// <summary>
        /// Prints pages startPage to endPage from a newly loaded document and reports the outcome
        /// instead of throwing: any exception is caught, logged and turned into a result with
        /// Success false and WasCanceled false.
        /// </summary>
        private ChunkPrintResult PrintSingleChunk(PrintOptions options, int chunkIndex, int totalChunks, int startPage, int endPage)
        {
            PdfDocument pdfObject = null;
            var stopwatch = Stopwatch.StartNew();
            // A new state object for each chunk, so cancellation and page counts never carry over
            // from an earlier chunk.
            var executionState = new PrintExecutionState();
            var result = new ChunkPrintResult();

            try
            {
                // A new document for each chunk, disposed in finally, so no loaded document
                // outlives its chunk.
                pdfObject = CreateFreshPdfDocument();
                Log.Information($"Created fresh PDF object for chunk {chunkIndex + 1}");

                // The using block disposes the PrintDocument before the finally block disposes the
                // PDF document it was created from.
                using (var printDocument = pdfObject.CreatePrintDocument())
                {
                    ConfigurePrinterSettings(printDocument, options, startPage, endPage);
                    SetupPrintEventHandlers(printDocument, options, chunkIndex, totalChunks, startPage, endPage, executionState);
                    // Print raises BeginPrint, PrintPage and EndPrint before it returns, so
                    // executionState is complete when the next line reads it.
                    printDocument.Print();
                }

                result.WasCanceled = executionState.WasCanceled;
                // A cancelled chunk counts as unsuccessful; the caller uses WasCanceled to tell a
                // cancellation from a failure.
                result.Success = !executionState.WasCanceled;
            }
            catch (SEHException sehEx)
            {
                _appLog.ChunkPdfiumFailed(
                    options.PrinterName,
                    chunkIndex,
                    totalChunks,
                    startPage,
                    endPage,
                    sehEx,
                    GetDocumentSizeMb(options),
                    _getCurrentUuid());
                _setMessageStatus.Invoke($"PDF rendering error in chunk {chunkIndex + 1}. Document may be corrupted or too complex.");
            }
            catch (Exception ex)
            {
                _appLog.ChunkFreshPdfFailed(
                    options.PrinterName,
                    chunkIndex,
                    totalChunks,
                    startPage,
                    endPage,
                    ex,
                    GetDocumentSizeMb(options),
                    _getCurrentUuid());
                _setMessageStatus.Invoke($"Error creating PDF object for chunk {chunkIndex + 1}: {ex.Message}");
            }
            finally
            {
                // Set in finally, so failed chunks also report how long they ran.
                stopwatch.Stop();
                result.DurationMs = stopwatch.ElapsedMilliseconds;

                // Null when loading failed, in which case there is nothing to dispose.
                pdfObject?.Dispose();
                Log.Information($"Disposed fresh PDF object for chunk {chunkIndex + 1}");
            }

            return result;
        }

        /// <summary>
        /// Loads one document and prints each page range as its own job from it. Every exception is
        /// logged here and rethrown, so Print also handles it and shows the error dialog.
        /// </summary>
        private void PrintEntireDocument(PrintOptions options)
        {
            // Ranges are inclusive, e.g. (1,5) and (10,12) give 5 + 3 = 8 pages.
            var totalPages = options.PageRanges.Sum(range => range.endPage - range.startPage + 1);
            var rangeString = _pageRangeService.FormatPageRanges(options.PageRanges);

            _processMemoryService.LogMemoryInfo("Before full document printing");
            // Kept for the memory analysis that runs only after a successful job.
            var memoryBeforePrint = _processMemoryService.GetProcessMemoryUsageMB();

            _setMessageStatus.Invoke($"Preparing to print pages {rangeString}...");
            _appLog.PrintProcessingStarted(
                printerName: options.PrinterName,
                pageCount: totalPages,
                printMode: "full_document",
                pageRanges: rangeString,
                duplexEnabled: options.DuplexEnabled,
                duplexOrientation: options.DuplexOrientation,
                jobUuid: _getCurrentUuid());

            PdfDocument fullDocument = null;
            var stopwatch = Stopwatch.StartNew();
            var executionState = new PrintExecutionState();

            try
            {
                _setMessageStatus.Invoke("Creating optimized PDF document for printing...");

                // The optimized loader is used only when both conditions hold; a 100-page job
                // always takes the fresh path.
                if (totalPages > 100 && _config.UseLowMemoryMode)
                {
                    fullDocument = CreateOptimizedPdfDocument();
                    Log.Information("Created optimized PDF object for large document printing");
                }
                else
                {
                    fullDocument = CreateFreshPdfDocument();
                    Log.Information("Created fresh PDF object for full document printing");
                }

                _processMemoryService.LogMemoryInfo("After creating PDF");
                _setMessageStatus.Invoke("Starting optimized print job...");

                // One PrintDocument per range, all created from the same loaded PDF and sharing
                // one executionState.
                foreach (var pageRange in options.PageRanges)
                {
                    _setMessageStatus.Invoke($"Printing pages {pageRange.startPage}-{pageRange.endPage}...");
                    using (var printDocument = fullDocument.CreatePrintDocument())
                    {
                        ConfigurePrinterSettings(printDocument, options, pageRange.startPage, pageRange.endPage);
                        // Passes the range's own page count, which drives the per-range progress
                        // thresholds in the handlers.
                        SetupOptimizedPrintEventHandlers(
                            printDocument,
                            options,
                            pageRange.endPage - pageRange.startPage + 1,
                            executionState);

                        printDocument.Print();
                    }

                    // A cancellation in any range stops the remaining ranges. The method returns
                    // without completion telemetry or memory analysis, and the finally block still
                    // disposes the document.
                    if (executionState.WasCanceled)
                    {
                        stopwatch.Stop();
                        return;
                    }
                }

                stopwatch.Stop();
                _setMessageStatus.Invoke("Document printed successfully!");
                Log.Information("Full document printing completed successfully");
                // PagesPrinted here is the sum that the EndPrint handlers added up across all
                // ranges.
                _appLog.PrintJobCompleted(CreatePrintJobCompletion(
                    options,
                    totalPages,
                    "full_document",
                    rangeString,
                    executionState.PagesPrinted,
                    stopwatch.ElapsedMilliseconds), _getCurrentUuid());

                _processMemoryService.LogMemoryInfo("After printing completed");
                var memoryAfterPrint = _processMemoryService.GetProcessMemoryUsageMB();
                _processMemoryService.AnalyzeMemoryUsagePatterns(totalPages, memoryBeforePrint, memoryAfterPrint);
            }
            catch (SEHException sehEx)
            {
                _setMessageStatus.Invoke("PDF rendering error during full document printing.");
                _appLog.PrintFailure($"PDFium native library error during full document printing: {sehEx.Message}",
                    sehEx,
                    printerName: options.PrinterName,
                    pageCount: totalPages,
                    exceptionKind: "SEHException",
                    printMode: "full_document",
                    documentSizeMb: GetDocumentSizeMb(options),
                    jobUuid: _getCurrentUuid(),
                    extras: new Dictionary<string, object>
                    {
                        { "error_source", "PDFium_Native_Library" }
                    });
                _setMessageStatus.Invoke($"PDF rendering failed. Document ({totalPages} pages) may be too large for full document printing.");
                // Rethrown so Print's SEHException handler also runs and shows the rendering error
                // dialog.
                throw;
            }
            catch (Exception ex)
            {
                _appLog.PrintFailure($"Full document printing failed: {ex.Message}",
                    ex,
                    printerName: options.PrinterName,
                    pageCount: totalPages,
                    exceptionKind: ex.GetType().Name,
                    printMode: "full_document",
                    documentSizeMb: GetDocumentSizeMb(options),
                    jobUuid: _getCurrentUuid());
                _setMessageStatus.Invoke("Printing failed: " + ex.Message);
                // Rethrown so Print's general handler shows the dialog; an
                // InvalidOperationException from document loading takes this path.
                throw;
            }
            finally
            {
                // Null when loading failed before assignment; otherwise the single document is
                // released whatever the outcome.
                fullDocument?.Dispose();
                Log.Information("Disposed fresh PDF object for full document printing");
            }
        }

        /// <summary>
        /// Splits each page range into chunks of at most MaxPagesPerChunk pages and prints them one
        /// after another, loading a new document for each chunk. Failures stop the loop and are
        /// logged here, not rethrown, so Print finishes normally for them.
        /// </summary>
        private void PrintDocumentInChunks(PrintOptions options)
        {
            var totalPages = options.PageRanges.Sum(range => range.endPage - range.startPage + 1);
            // This precomputed count is used for labels, the last-chunk test and the inter-chunk
            // delay test; the loop below does its own splitting.
            var chunksNeeded = _pageRangeService.CalculateChunkCount(options.PageRanges, _config.MaxPagesPerChunk);
            var rangeString = _pageRangeService.FormatPageRanges(options.PageRanges);

            var stopwatch = Stopwatch.StartNew();
            var totalPagesPrinted = 0;
            var completedChunks = 0;
            // Reads the managed heap size without forcing a collection; memory held by the native
            // PDF library is not included.
            var memoryBefore = GC.GetTotalMemory(false);

            Log.Information($"Memory usage before chunked printing: {memoryBefore / (1024.0 * 1024.0):F2} MB");
            _setMessageStatus.Invoke($"Printing pages {rangeString} in {chunksNeeded} chunks...");
            _appLog.ChunkedPrintProcessingStarted(
                printerName: options.PrinterName,
                pageCount: totalPages,
                pageRanges: rangeString,
                totalChunks: chunksNeeded,
                pagesPerChunk: _config.MaxPagesPerChunk,
                delayBetweenChunksMs: _config.DelayBetweenChunksMs,
                duplexEnabled: options.DuplexEnabled,
                duplexOrientation: options.DuplexOrientation,
                jobUuid: _getCurrentUuid());

            try
            {
                var chunkIndex = 0;

                // Each range is split on its own, so a chunk never spans two ranges.
                foreach (var (rangeStart, rangeEnd) in options.PageRanges)
                {
                    var currentPage = rangeStart;
                    while (currentPage <= rangeEnd)
                    {
                        // With MaxPagesPerChunk 50, range 1-120 gives chunks 1-50, 51-100 and
                        // 101-120. MaxPagesPerChunk must be at least 1: with 0, endPage is
                        // currentPage - 1 and currentPage never advances.
                        var endPage = Math.Min(currentPage + _config.MaxPagesPerChunk - 1, rangeEnd);

                        _setMessageStatus.Invoke($"Printing chunk {chunkIndex + 1}/{chunksNeeded} (pages {currentPage}-{endPage})...");
                        Log.Information($"Printing chunk {chunkIndex + 1}/{chunksNeeded}: pages {currentPage} to {endPage}");

                        var chunkResult = PrintSingleChunk(options, chunkIndex, chunksNeeded, currentPage, endPage);

                        // Any unsuccessful chunk ends the whole job; later chunks and ranges are
                        // not attempted.
                        if (!chunkResult.Success)
                        {
                            // Cancellations were already logged by the BeginPrint or EndPrint
                            // handler, so only failures are logged here.
                            if (!chunkResult.WasCanceled)
                            {
                                _appLog.ChunkPrintFailed(
                                    options.PrinterName,
                                    chunkIndex,
                                    chunksNeeded,
                                    currentPage,
                                    endPage,
                                    totalPages,
                                    _getCurrentUuid());
                            }

                            // Returning here skips the job completion telemetry.
                            return;
                        }

                        // Adds the planned size of the chunk, e.g. 20 for pages 101-120.
                        totalPagesPrinted += (endPage - currentPage + 1);
                        completedChunks++;
                        _appLog.ChunkPrintCompleted(CreateChunkCompletion(
                            options.PrinterName,
                            chunkIndex,
                            chunksNeeded,
                            currentPage,
                            endPage,
                            chunkResult.DurationMs), _getCurrentUuid());

                        // No memory log or delay after the final chunk; before each other chunk
                        // the calling thread is blocked for DelayBetweenChunksMs.
                        if (chunkIndex < chunksNeeded - 1)
                        {
                            var memoryAfterChunk = GC.GetTotalMemory(false);
                            Log.Information($"Memory usage after chunk {chunkIndex + 1}: {memoryAfterChunk / (1024.0 * 1024.0):F2} MB");

                            Thread.Sleep(_config.DelayBetweenChunksMs);
                        }

                        // The index keeps counting across ranges, so chunk labels run continuously
                        // through the whole job.
                        chunkIndex++;
                        currentPage = endPage + 1;
                    }
                }

                stopwatch.Stop();

                _appLog.PrintJobCompleted(CreatePrintJobCompletion(
                    options,
                    totalPages,
                    "chunked",
                    rangeString,
                    totalPagesPrinted,
                    stopwatch.ElapsedMilliseconds,
                    chunksNeeded,
                    _config.MaxPagesPerChunk,
                    _config.DelayBetweenChunksMs,
                    completedChunks), _getCurrentUuid());
            }
            catch (SEHException sehEx)
            {
                _setMessageStatus.Invoke("PDF rendering error during chunked printing.");
                _appLog.PrintFailure($"PDFium native library error during chunked printing: {sehEx.Message}",
                    sehEx,
                    printerName: options.PrinterName,
                    pageCount: totalPages,
                    exceptionKind: "SEHException",
                    printMode: "chunked",
                    documentSizeMb: GetDocumentSizeMb(options),
                    jobUuid: _getCurrentUuid(),
                    extras: new Dictionary<string, object>
                    {
                        { "total_chunks", chunksNeeded },
                        { "error_source", "PDFium_Native_Library" }
                    });
                _setMessageStatus.Invoke("PDF rendering failed during chunked printing. Document may be corrupted or too complex.");
            }
            catch (Exception ex)
            {
                _setMessageStatus.Invoke("Chunked printing failed: " + ex.Message);
                _appLog.PrintFailure($"Chunked printing process failed: {ex.Message}",
                    ex,
                    printerName: options.PrinterName,
                    pageCount: totalPages,
                    exceptionKind: ex.GetType().Name,
                    printMode: "chunked",
                    documentSizeMb: GetDocumentSizeMb(options),
                    jobUuid: _getCurrentUuid(),
                    extras: new Dictionary<string, object>
                    {
                        { "total_chunks", chunksNeeded }
                    });
            }
        }

        /// <summary>
        /// Returns null when there are no PDF bytes; 3,145,728 bytes gives 3.0.
        /// </summary>
        private static double? GetDocumentSizeMb(PrintOptions options)
        {
            var bytes = options.PdfData?.Length;
            return bytes.HasValue ? bytes.Value / (1024.0 * 1024.0) : (double?)null;
        }

        /// <summary>
        /// The chunk-related fields default to null, so full-mode records leave them empty while
        /// chunked mode fills all four.
        /// </summary>
        private PrintJobCompletionTelemetry CreatePrintJobCompletion(
            PrintOptions options,
            int totalPages,
            string printMode,
            string pageRangeSummary,
            int pagesPrinted,
            long durationMs,
            int? totalChunks = null,
            int? pagesPerChunk = null,
            int? delayBetweenChunksMs = null,
            int? completedChunks = null)
        {
            return new PrintJobCompletionTelemetry
            {
                PrinterName = options.PrinterName,
                PageCount = totalPages,
                PrintMode = printMode,
                PageRanges = pageRangeSummary,
                DuplexEnabled = options.DuplexEnabled,
                DuplexOrientation = options.DuplexOrientation,
                PagesPrinted = pagesPrinted,
                DurationMs = durationMs,
                TotalChunks = totalChunks,
                PagesPerChunk = pagesPerChunk,
                DelayBetweenChunksMs = delayBetweenChunksMs,
                DocumentSizeMb = GetDocumentSizeMb(options),
                CompletedChunks = completedChunks
            };
        }

        /// <summary>
        /// Copies the chunk's printer, position, page bounds and duration into one telemetry
        /// record.
        /// </summary>
        private static ChunkPrintCompletionTelemetry CreateChunkCompletion(
            string printerName,
            int chunkIndex,
            int totalChunks,
            int startPage,
            int endPage,
            long durationMs)
        {
            return new ChunkPrintCompletionTelemetry
            {
                PrinterName = printerName,
                ChunkIndex = chunkIndex,
                TotalChunks = totalChunks,
                StartPage = startPage,
                EndPage = endPage,
                DurationMs = durationMs
            };
        }

        /// <summary>
        /// Shared by reference between a print method and the handlers it attaches; this is how the
        /// handlers report cancellation and page counts back once Print returns.
        /// </summary>
        private sealed class PrintExecutionState
        {
            public bool WasCanceled { get; set; }
            public int PagesPrinted { get; set; }
        }

        /// <summary>
        /// Defaults are false, false and 0, so a chunk whose printing throws keeps Success and
        /// WasCanceled false and is treated as a failure.
        /// </summary>
        private sealed class ChunkPrintResult
        {
            public bool Success { get; set; }
            public bool WasCanceled { get; set; }
            public long DurationMs { get; set; }
        }
    }
}
