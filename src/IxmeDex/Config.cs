using System;
using System.Reflection;
using IxmeDex.Utils;

namespace IxmeDex
{
    /// <summary>
    /// Runtime settings for the agent; most values are readonly and fixed at construction, while
    /// Uuid stays settable.
    /// </summary>
    public class Config
    {
        // API URL configuration
        public string BaseApiUrl { get; private set; }
        
        // Application settings
        public string AppName { get; private set; }
        /// <summary>
        /// Read once from the running assembly and appended to AppName, so the window title and
        /// logs carry the build version.
        /// </summary>
        public readonly static Version version = Assembly.GetExecutingAssembly().GetName().Version;
        public string Uuid { get; set; }
        
        // Printing settings
        public readonly Enum.PrinterConnectionType PrinterConnectionType;
        public readonly int PreviewPagesLimit = 10;
        /// <summary>
        /// Upper bound of pages sent per print job when chunked printing is used; a 400-page book
        /// would need 3 chunks (152, 152, 96).
        /// </summary>
        public readonly int MaxPagesPerChunk = 152;
        public readonly bool UseChunkedPrinting;
        /// <summary>
        /// Pause in milliseconds between consecutive chunk jobs.
        /// </summary>
        public readonly int DelayBetweenChunksMs = 1000; // Delay between chunks (1 second for stability)
        /// <summary>
        /// Render resolution for printed pages; higher values grow bitmap memory roughly with the
        /// square of the DPI.
        /// </summary>
        public readonly int PrintDpi = 150;
        
        // Performance and memory optimization settings
        public readonly bool EnableMemoryOptimization = true;     // Enable memory optimization features
        public readonly bool ForceGarbageCollection = true;      // Force garbage collection after each chunk
        public readonly int MemoryCheckInterval = 25;            // Check memory usage every 25 pages
        public readonly bool UseLowMemoryMode = true;            // Use low memory mode for large documents
        /// <summary>
        /// Thresholds are in megabytes, so 2000 means about 2 GB; the critical value must stay
        /// above the warning value.
        /// </summary>
        public readonly double MemoryWarningThresholdMB = 2000; // Memory warning threshold (2GB)
        public readonly double MemoryCriticalThresholdMB = 3000; // Memory critical threshold (3GB)
        public readonly bool Prefer64BitNativeLibraries = true;  // Prefer 64-bit native libraries when available
        public readonly bool EnableAggressiveMemoryCleanup = true; // Enable aggressive memory cleanup after each page
        public readonly bool EnableBitmapCompression = true;     // Enable bitmap compression for memory efficiency
        public readonly int MaxConcurrentPages = 1;              // Process one page at a time to prevent memory accumulation
        public readonly bool EnablePageStreaming = true;         // Enable page streaming to reduce memory usage
        public readonly int MemoryCleanupInterval = 10;          // Perform memory cleanup every N pages
        public readonly bool EnableNativeMemoryOptimization = true; // Enable native memory optimization
        
        // Telemetry settings
        public readonly bool EnableTelemetry = true;             // Enable telemetry logging
        /// <summary>
        /// Copied from Constants so both places share one timeout value.
        /// </summary>
        public readonly int TelemetryTimeoutSeconds = Constants.TelemetryTimeoutSeconds;  // Timeout for telemetry requests
        public readonly int MaxRetryAttempts = Constants.MaxRetryAttempts;            // Maximum number of retry attempts for telemetry requests
        /// <summary>
        /// Bounded size of the in-memory backlog while the service cannot be reached.
        /// </summary>
        public readonly int TelemetryQueueCapacity = 100;         // Maximum events kept in memory while the service is offline
        /// <summary>
        /// Upper limit on how long shutdown waits for queued telemetry to be sent.
        /// </summary>
        public readonly int TelemetryShutdownDrainSeconds = 5;   // Best-effort drain window before closing the app
        
        // Device identification
        public readonly string DeviceId;

        /// <summary>
        /// Device ID is resolved here through hardware queries, so constructing a Config can be
        /// slow.
        /// </summary>
        public Config(string baseApiUrl)
        {
            BaseApiUrl = baseApiUrl;
            AppName = BuildVersionedAppName(BuildInfo.AppName);
            DeviceId = SystemInfoHelper.GetDeviceId();
        }

        /// <summary>
        /// Same as the other constructor but with the built-in service address.
        /// </summary>
        public Config()
        {
            BaseApiUrl = "https://live.printagent.example";
            AppName = BuildVersionedAppName(BuildInfo.AppName);
            DeviceId = SystemInfoHelper.GetDeviceId();
        }

        private static string BuildVersionedAppName(string configuredAppName)
        {
            return $"{configuredAppName} - {version}";
        }
    }

    /// <summary>
    /// Application constants and API endpoint definitions
    /// </summary>
    public static class Constants
    {
        // Default dialog titles
        public static readonly string DefaultWarningTitle = "Warning";
        public static readonly string DefaultErrorTitle = "Error";
        public static readonly string DefaultInfoTitle = "Information";
        
        // API Endpoints
        public static readonly string DownloadApiEndpoint = "/api/book_print/download";
        public static readonly string RedeemApiEndpoint = "/api/book_print/redeem";
        public static readonly string TelemetryApiEndpoint = "/api/book_print_logs";
        
        // Error message patterns for user dialogs
        public static readonly string[] InvalidKeyErrorTerms = { 
            "Invalid download key", 
            "Download key not found", 
            "Invalid request" 
        };
        
        public static readonly string[] AccessDeniedErrorTerms = { 
            "Access denied", 
            "expired", 
            "revoked" 
        };
        
        /// <summary>
        /// "timed out" matches both the request-timeout and connection-timeout messages.
        /// </summary>
        public static readonly string[] NetworkErrorTerms = { 
            "internet connection", 
            "Network error", 
            "Cannot connect", 
            "timed out" 
        };
        
        public static readonly string[] ServerErrorTerms = { 
            "Server error", 
            "Service temporarily unavailable" 
        };

        // Telemetry API Configuration
        public static readonly string TelemetryContentType = "application/json";
        public static readonly int TelemetryTimeoutSeconds = 30;
        public static readonly int MaxRetryAttempts = 3;

        // Telemetry event types
        public static readonly string EventTypeError = "error";
        public static readonly string EventTypeInfo = "info";
        public static readonly string EventTypeWarning = "warning";

        // Print event names
        public static readonly string EventDownloadFailed = "DownloadFailed";
        public static readonly string EventPrintFailed = "PrintFailed";
        public static readonly string EventPaymentFailed = "PaymentFailed";

        // Application event names
        public static readonly string EventApplicationStart = "ApplicationStart";
        public static readonly string EventApplicationError = "ApplicationError";
        public static readonly string EventPrinterListLoaded = "PrinterListLoaded";
        public static readonly string EventPrinterSelected = "PrinterSelected";
        public static readonly string EventPrintJobStarted = "PrintJobStarted";
        public static readonly string EventPrintJobProcessingStarted = "PrintJobProcessingStarted"; // Full document processing started
        public static readonly string EventChunkPrintStarted = "ChunkPrintStarted";
        public static readonly string EventChunkPrintCompleted = "ChunkPrintCompleted";
        public static readonly string EventChunkPrintFailed = "ChunkPrintFailed";
        public static readonly string EventChunkPrintCanceled = "ChunkPrintCanceled";
        public static readonly string EventPrintJobCompleted = "PrintJobCompleted";
        
        // Additional Print event names for detailed telemetry
        public static readonly string EventChunkBeginPrintError = "ChunkBeginPrintError";
        public static readonly string EventChunkEndPrintError = "ChunkEndPrintError";
        public static readonly string EventPrintToFileDetected = "PrintToFileDetected";
    }
}
