/*
 * Samples this process's memory through Environment and Process, writes it to the Serilog log, and
 * compares it with warning and critical limits read from Config. LogMemoryInfo and
 * AnalyzeMemoryUsagePatterns build on GetProcessMemoryUsageMB and the two threshold checks. Each
 * public method that logs catches its own exceptions and reports them only as a warning. Every
 * check takes a fresh sample, so two checks in a row may see different values.
 */
using System;
using System.Diagnostics;
using Serilog;
using IxmeDex;

namespace IxmeDex.Service
{
    /// <summary>
    /// Service for monitoring and logging process memory usage
    /// </summary>
    internal class ProcessMemoryService
    {
        /// <summary>
        /// Source of MemoryWarningThresholdMB and MemoryCriticalThresholdMB, both compared against
        /// megabyte figures.
        /// </summary>
        private readonly Config _config;

        public ProcessMemoryService(Config config)
        {
            _config = config;
        }

        /// <summary>
        /// Logs application architecture and memory information at startup
        /// </summary>
        public void LogApplicationArchitecture()
        {
            try
            {
                var is64BitProcess = Environment.Is64BitProcess;
                var is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
                var platform = Environment.OSVersion.Platform;
                // Converts bytes to megabytes: 1,073,741,824 bytes gives 1024.00.
                var workingSetMB = Environment.WorkingSet / (1024.0 * 1024.0);

                Log.Information("Application Architecture: Process={ProcessBit}bit, OS={OSBit}bit, Platform={Platform}, WorkingSet={WorkingSet:F2}MB",
                    is64BitProcess ? "64" : "32",
                    is64BitOperatingSystem ? "64" : "32",
                    platform,
                    workingSetMB);

                // Log warning for 32-bit processes
                if (!is64BitProcess)
                {
                    Log.Warning("32-bit process detected - Memory limitations may cause crashes with large documents");
                }
                else
                {
                    Log.Information("64-bit process detected - Large document printing should be more stable");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to log application architecture information");
            }
        }

        /// <summary>
        /// Gets the current working set of the process in MB
        /// </summary>
        public double GetProcessMemoryUsageMB()
        {
            try
            {
                // GetCurrentProcess returns a new Process object on each call, so it is disposed
                // here.
                using (Process process = Process.GetCurrentProcess())
                {
                    return process.WorkingSet64 / (1024.0 * 1024.0);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to get process memory usage");
                // A failed sample reads as 0 MB, which makes both threshold checks return false.
                return 0;
            }
        }

        /// <summary>
        /// Checks if memory usage exceeds the warning threshold
        /// </summary>
        public bool IsMemoryUsageHigh()
        {
            // Strictly greater, so usage exactly equal to the threshold does not count as high.
            return GetProcessMemoryUsageMB() > _config.MemoryWarningThresholdMB;
        }

        /// <summary>
        /// Checks if memory usage exceeds the critical threshold
        /// </summary>
        public bool IsMemoryUsageCritical()
        {
            return GetProcessMemoryUsageMB() > _config.MemoryCriticalThresholdMB;
        }

        /// <summary>
        /// Logs current memory usage with context
        /// </summary>
        public void LogMemoryInfo(string context)
        {
            try
            {
                var currentUsage = GetProcessMemoryUsageMB();
                // Passing false means no collection is forced first, so the figure includes
                // garbage not yet collected.
                var managedMemory = GC.GetTotalMemory(false) / (1024.0 * 1024.0);
                // Working set and managed heap are measured differently, so this difference is
                // only an approximation of unmanaged use.
                var unmanagedMemory = currentUsage - managedMemory;

                Log.Information($"Memory Info [{context}]: Process={currentUsage:F2} MB, Managed={managedMemory:F2} MB, Unmanaged={unmanagedMemory:F2} MB");

                // Critical is tested first so at most one of the two messages is written; each
                // test takes a new sample rather than reusing currentUsage.
                if (IsMemoryUsageCritical())
                {
                    Log.Error($"CRITICAL memory usage detected: {currentUsage:F2} MB - Application may crash soon! Consider using chunked printing mode");
                }
                else if (IsMemoryUsageHigh())
                {
                    Log.Warning($"High memory usage detected: {currentUsage:F2} MB - Consider using chunked printing mode");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to log memory info for context: " + context);
            }
        }

        /// <summary>
        /// Analyzes memory usage patterns during PDF rendering
        /// </summary>
        public void AnalyzeMemoryUsagePatterns(int pageCount, double initialMemory, double currentMemory)
        {
            try
            {
                var memoryIncrease = currentMemory - initialMemory;
                // Example: initial 300 MB, current 660 MB and 30 pages give a 360 MB increase and
                // 12 MB per page, which trips the per-page warning below. A pageCount of 0 makes
                // this double division yield infinity or NaN rather than throw.
                var memoryPerPage = memoryIncrease / pageCount;
                
                Log.Information($"Memory Analysis: Initial={initialMemory:F2} MB, Current={currentMemory:F2} MB, Increase={memoryIncrease:F2} MB, Per Page={memoryPerPage:F2} MB");
                
                // These two limits are fixed in code, unlike the configured thresholds used
                // further down.
                if (memoryPerPage > 10) // More than 10MB per page is concerning
                {
                    Log.Warning($"High memory usage per page ({memoryPerPage:F2} MB/page) - Consider reducing DPI or enabling bitmap compression");
                }
                
                if (memoryIncrease > 1000) // More than 1GB increase
                {
                    Log.Warning($"Significant memory increase ({memoryIncrease:F2} MB) - Consider using chunked printing for documents over {pageCount} pages");
                }
                
                // Estimate total memory for all pages based on current pattern
                var estimatedTotalMemory = initialMemory + (memoryPerPage * pageCount);
                Log.Information($"Estimated memory for full document ({pageCount} pages): {estimatedTotalMemory:F2} MB");
                
                // Uses the same configured critical threshold that IsMemoryUsageCritical applies
                // to a live sample.
                if (estimatedTotalMemory > _config.MemoryCriticalThresholdMB)
                {
                    Log.Warning($"Full document estimated memory ({estimatedTotalMemory:F2} MB) exceeds critical threshold - Chunked printing recommended");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to analyze memory usage patterns");
            }
        }
    }
}
