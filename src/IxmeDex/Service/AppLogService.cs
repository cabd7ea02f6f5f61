using IxmeDex.Models;
using System;
using Serilog;

namespace IxmeDex.Service
{
    /// <summary>
    /// Centralized logging service to eliminate code duplication in telemetry logging
    /// Provides consistent methods for local (Serilog) and remote (Telemetry) logging
    /// </summary>
    internal class AppLogService
    {
        /// <summary>
        /// Every event is also queued for remote delivery, so local and remote logs stay paired.
        /// </summary>
        private readonly TelemetryQueueService _telemetryQueue;

        /// <summary>
        /// A queue is required; null throws at construction rather than on the first log call.
        /// </summary>
        public AppLogService(TelemetryQueueService telemetryQueue)
        {
            _telemetryQueue = telemetryQueue ?? throw new ArgumentNullException(nameof(telemetryQueue));
        }

        /// <summary>
        /// Log information level event both locally and remotely
        /// </summary>
        /// <param name="eventName">Event identifier</param>
        /// <param name="message">Human-readable message for logs</param>
        /// <param name="context">Additional telemetry context</param>
        /// <param name="uuid">Optional payment transaction UUID</param>
        public void Info(string eventName, string message, TelemetryContext context = null, string uuid = null)
        {
            // Log locally first
            Log.Information("{EventName}: {Message}", eventName, message);
            
            // Enqueue for remote telemetry
            _telemetryQueue.EnqueueInfo(eventName, message, context, uuid);
        }

        /// <summary>
        /// Log warning level event both locally and remotely
        /// </summary>
        /// <param name="eventName">Event identifier</param>
        /// <param name="message">Human-readable message for logs</param>
        /// <param name="context">Additional telemetry context</param>
        /// <param name="uuid">Optional payment transaction UUID</param>
        public void Warning(string eventName, string message, TelemetryContext context = null, string uuid = null)
        {
            // Log locally first
            Log.Warning("{EventName}: {Message}", eventName, message);
            
            // Enqueue for remote telemetry
            _telemetryQueue.EnqueueWarning(eventName, message, context, uuid);
        }

        /// <summary>
        /// Log error level event both locally and remotely
        /// </summary>
        /// <param name="eventName">Event identifier</param>
        /// <param name="message">Human-readable message for logs</param>
        /// <param name="exception">Exception details for local logging</param>
        /// <param name="context">Additional telemetry context</param>
        /// <param name="uuid">Optional payment transaction UUID</param>
        public void Error(string eventName, string message, Exception exception = null, TelemetryContext context = null, string uuid = null)
        {
            // Log locally with exception details first
            Log.Error(exception, "{EventName}: {Message}", eventName, message);
            
            // Enqueue for remote telemetry with exception details
            _telemetryQueue.EnqueueError(eventName, message, exception, context, uuid);
        }
    }
}
