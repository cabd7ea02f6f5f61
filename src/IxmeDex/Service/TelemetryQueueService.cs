/*
 * Lets callers record telemetry without waiting on the network. The Enqueue methods add items to a
 * bounded BlockingCollection and return at once, and one background task, started by the
 * constructor, takes the items in order and sends each through the nested TelemetrySender. The
 * sender fills in device, version and uuid fields, adds system info to the context, serializes the
 * log to JSON and posts it over HTTPS, retrying timeouts and HTTP failures with a linear delay.
 * Items are dropped, with a log warning, when the queue is full or closed. Dispose stops new
 * items, waits a bounded time for the backlog, then cancels and releases resources.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using IxmeDex.Models;
using IxmeDex.Utils;

namespace IxmeDex.Service
{
    /// <summary>
    /// An immutable snapshot of one Enqueue call; Exception is set only for error items.
    /// </summary>
    internal class TelemetryQueueItem
    {
        public TelemetryQueueItemType Type { get; }
        public string EventName { get; }
        public string Message { get; }
        public Exception Exception { get; }
        public TelemetryContext Context { get; }
        public string Uuid { get; }

        public TelemetryQueueItem(
            TelemetryQueueItemType type,
            string eventName,
            string message,
            Exception exception,
            TelemetryContext context,
            string uuid)
        {
            Type = type;
            EventName = eventName;
            Message = message;
            Exception = exception;
            Context = context;
            Uuid = uuid;
        }
    }

    internal class TelemetryQueueService : IDisposable
    {
        /// <summary>
        /// Owned by this service and disposed with it; outside Dispose, only the worker task uses
        /// it.
        /// </summary>
        private readonly TelemetrySender _telemetrySender;
        /// <summary>
        /// Bounded to capacity items. TryAdd never blocks, so a full queue drops the event instead
        /// of stalling the caller.
        /// </summary>
        private readonly BlockingCollection<TelemetryQueueItem> _queue;
        private readonly Task _worker;
        /// <summary>
        /// Lets Dispose end the worker's wait on the queue when draining takes too long.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly TimeSpan _shutdownDrainTimeout;
        /// <summary>
        /// Set once by Dispose; Enqueue reads it to refuse new items.
        /// </summary>
        private bool _disposed;

        public TelemetryQueueService(Config config, int capacity, TimeSpan shutdownDrainTimeout)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            _telemetrySender = new TelemetrySender(config);
            // BlockingCollection rejects a capacity below 1 with ArgumentOutOfRangeException.
            _queue = new BlockingCollection<TelemetryQueueItem>(capacity);
            _shutdownDrainTimeout = shutdownDrainTimeout;
            // The worker starts immediately, so every field it uses must be assigned before this
            // line.
            _worker = Task.Run(ProcessQueueAsync);
        }

        /// <summary>
        /// A null context is replaced by a new one in the sender, so callers may omit it.
        /// </summary>
        public void EnqueueInfo(string eventName, string message, TelemetryContext context = null, string uuid = null)
        {
            Enqueue(new TelemetryQueueItem(TelemetryQueueItemType.Info, eventName, message, null, context, uuid));
        }

        public void EnqueueWarning(string eventName, string message, TelemetryContext context = null, string uuid = null)
        {
            Enqueue(new TelemetryQueueItem(TelemetryQueueItemType.Warning, eventName, message, null, context, uuid));
        }

        public void EnqueueError(string eventName, string message, Exception exception = null, TelemetryContext context = null, string uuid = null)
        {
            Enqueue(new TelemetryQueueItem(TelemetryQueueItemType.Error, eventName, message, exception, context, uuid));
        }

        private void Enqueue(TelemetryQueueItem item)
        {
            // Checked before TryAdd so a closed queue gets a plain warning; the catch below covers
            // a close that happens between this check and the add.
            if (_disposed || _queue.IsAddingCompleted)
            {
                Log.Warning("Telemetry queue is closed. Dropping telemetry event: {EventName}", item.EventName);
                return;
            }

            try
            {
                // With no timeout argument, TryAdd returns false at once when capacity is reached.
                if (!_queue.TryAdd(item))
                {
                    Log.Warning("Telemetry queue is full. Dropping telemetry event: {EventName}", item.EventName);
                }
            }
            catch (InvalidOperationException)
            {
                // Dispose closed the queue after the check above.
                Log.Warning("Telemetry queue is closed. Dropping telemetry event: {EventName}", item.EventName);
            }
        }

        private async Task ProcessQueueAsync()
        {
            try
            {
                // Blocks until an item arrives. The loop ends normally once CompleteAdding has
                // been called and the queue is empty, which is how Dispose drains the backlog.
                // Items are sent one at a time, so a send that is retrying, with its backoff
                // delays, holds up every item behind it.
                foreach (var item in _queue.GetConsumingEnumerable(_cancellationTokenSource.Token))
                {
                    await SendTelemetryAsync(item);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when Dispose cancels the token; any items still queued are not sent.
                Log.Debug("Telemetry queue worker canceled.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Telemetry queue worker stopped unexpectedly.");
            }
        }

        private async Task SendTelemetryAsync(TelemetryQueueItem item)
        {
            // Catching here keeps one failed event from ending the worker loop.
            try
            {
                switch (item.Type)
                {
                    case TelemetryQueueItemType.Info:
                        await _telemetrySender.LogInfoAsync(item.EventName, item.Message, item.Context, item.Uuid);
                        break;
                    case TelemetryQueueItemType.Warning:
                        await _telemetrySender.LogWarningAsync(item.EventName, item.Message, item.Context, item.Uuid);
                        break;
                    case TelemetryQueueItemType.Error:
                        await _telemetrySender.LogErrorAsync(item.EventName, item.Message, item.Exception, item.Context, item.Uuid);
                        break;
                    default:
                        Log.Warning("Unknown telemetry queue item type: {TelemetryType}", item.Type);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unhandled error while processing telemetry event: {EventName}", item.EventName);
            }
        }

        /// <summary>
        /// The order matters. CompleteAdding lets the worker finish the backlog and exit, the wait
        /// bounds how long shutdown blocks, and only then are the queue, token source and sender
        /// disposed. A second call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _queue.CompleteAdding();

            try
            {
                if (!_worker.Wait(_shutdownDrainTimeout))
                {
                    Log.Warning("Telemetry queue did not drain within {TimeoutSeconds} seconds.", _shutdownDrainTimeout.TotalSeconds);
                    // Cancellation stops the worker at its next wait on the queue; a send already
                    // in progress is not interrupted, because the token is never passed to the
                    // sender.
                    _cancellationTokenSource.Cancel();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error while draining telemetry queue.");
                _cancellationTokenSource.Cancel();
            }

            _queue.Dispose();
            _cancellationTokenSource.Dispose();
            _telemetrySender.Dispose();
        }

        /// <summary>
        /// Builds TelemetryLog objects, posts them with one HttpClient whose timeout comes from
        /// TelemetryTimeoutSeconds, and reports the outcome as a TelemetryResult.
        /// </summary>
        private class TelemetrySender : IDisposable
        {
            private readonly Config _config;
            private readonly HttpClient _httpClient;
            private bool _disposed = false;

            public TelemetrySender(Config config)
            {
                _config = config;
                _httpClient = new HttpClient();
                _httpClient.Timeout = TimeSpan.FromSeconds(_config.TelemetryTimeoutSeconds);
            }

            public async Task<TelemetryResult> SendTelemetryAsync(TelemetryLog telemetryLog)
            {
                // Reported as success, so the retry loop stops after one call and nothing is sent.
                if (!_config.EnableTelemetry)
                {
                    Log.Debug("Telemetry is disabled, skipping log send");
                    return new TelemetryResult(true, "Telemetry disabled");
                }

                try
                {
                    // Use HTTPS endpoint for telemetry
                    var telemetryEndpoint = _config.BaseApiUrl + Constants.TelemetryApiEndpoint;
                    // A relative or non-HTTPS address throws here and lands in the general catch
                    // below, which gives a non-retryable failure.
                    EnsureHttps(telemetryEndpoint);

                    // Add device ID and version if not set
                    if (string.IsNullOrEmpty(telemetryLog.DeviceId))
                    {
                        // Fills only empty fields; values already set on the log are kept.
                        telemetryLog.DeviceId = _config.DeviceId;
                    }

                    if (string.IsNullOrEmpty(telemetryLog.Version))
                    {
                        telemetryLog.Version = Config.version.ToString();
                    }

                    if (string.IsNullOrEmpty(telemetryLog.Uuid))
                    {
                        telemetryLog.Uuid = _config.Uuid;
                    }

                    // Set client timestamp
                    telemetryLog.ClientTimestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

                    // The timestamp set just above is renewed on every attempt, so a retried event
                    // carries the time of its last attempt. The JSON is indented and the same text
                    // goes to the debug log.
                    var json = JsonConvert.SerializeObject(telemetryLog, Formatting.Indented);
                    var content = new StringContent(json, Encoding.UTF8, Constants.TelemetryContentType);

                    Log.Debug("Sending telemetry: {EventName} - {data}", telemetryLog.EventName, json);
                    Log.Debug("Sending telemetry: {EventName} - {Message}", telemetryLog.EventName, telemetryLog.Message);
                    var response = await _httpClient.PostAsync(telemetryEndpoint, content);
                    // A non-success status throws HttpRequestException, which the first catch
                    // below treats as retryable.
                    response.EnsureSuccessStatusCode();

                    var responseContent = await response.Content.ReadAsStringAsync();
                    Log.Debug("Telemetry sent successfully: {Response}", responseContent);

                    // The response body is kept as LogId.
                    return new TelemetryResult(true, "Telemetry sent successfully", responseContent);
                }
                catch (HttpRequestException httpEx)
                {
                    Log.Error(httpEx, "HTTP error sending telemetry: {EventName}", telemetryLog.EventName);
                    return new TelemetryResult(false, "HTTP error: " + httpEx.Message, true); // Retryable
                }
                catch (TaskCanceledException timeoutEx)
                {
                    // HttpClient reports its own timeout as TaskCanceledException, so timeouts are
                    // retried too.
                    Log.Error(timeoutEx, "Timeout sending telemetry: {EventName}", telemetryLog.EventName);
                    return new TelemetryResult(false, "Request timeout", true); // Retryable
                }
                catch (Exception ex)
                {
                    // Anything else, such as a failed HTTPS check or a serialization error, is not
                    // retried.
                    Log.Error(ex, "Unexpected error sending telemetry: {EventName}", telemetryLog.EventName);
                    return new TelemetryResult(false, "Unexpected error: " + ex.Message, false); // Not retryable
                }
            }

            /// <summary>
            /// Example with MaxRetryAttempts 3 and a server that keeps timing out: attempt 1, wait
            /// 1000 ms, attempt 2, wait 2000 ms, attempt 3, then stop with no further wait. That
            /// takes at least 3 s plus three request timeouts.
            /// </summary>
            public async Task<TelemetryResult> SendTelemetryWithRetryAsync(TelemetryLog telemetryLog)
            {
                TelemetryResult result = null;
                var attempt = 0;

                // One attempt is always made, even when MaxRetryAttempts is 0 or less.
                while (attempt == 0 || attempt < _config.MaxRetryAttempts)
                {
                    attempt++;
                    result = await SendTelemetryAsync(telemetryLog);

                    // Stops on success and on any failure marked non-retryable, such as the HTTPS
                    // check failing.
                    if (result.Success || !result.IsRetryable)
                    {
                        break;
                    }

                    // Skips the delay after the last attempt.
                    if (attempt < _config.MaxRetryAttempts)
                    {
                        var delay = 1000 * attempt; // Linear backoff: 1s, 2s, 3s
                        Log.Warning("Telemetry attempt {Attempt} failed, retrying in {Delay}ms", attempt, delay);
                        await Task.Delay(delay);
                    }
                }

                // result is never null here, because the loop body runs at least once.
                if (!result.Success)
                {
                    Log.Error("Failed to send telemetry after {Attempts} attempts: {EventName}", attempt, telemetryLog.EventName);
                }

                return result;
            }

            /// <summary>
            /// The exception text goes into StackTrace as a single entry, and its type name
            /// overwrites any ErrorCode on the context. The caller's context object is changed in
            /// place, not copied.
            /// </summary>
            public async Task<TelemetryResult> LogErrorAsync(string eventName, string message, Exception exception = null, TelemetryContext context = null, string uuid = null)
            {
                var telemetryLog = new TelemetryLog(
                    deviceId: _config.DeviceId,
                    version: Config.version.ToString(),
                    type: Constants.EventTypeError,
                    eventName: eventName,
                    message: message,
                    uuid: uuid ?? _config.Uuid
                );

                if (exception != null)
                {
                    telemetryLog.StackTrace.Add(exception.ToString());

                    if (context == null)
                        context = new TelemetryContext();
                    context.ErrorCode = exception.GetType().Name;
                }

                // Covers the case with neither an exception nor a context.
                if (context == null)
                    context = new TelemetryContext();

                // Add system information to context
                AddSystemInfoToContext(context);

                telemetryLog.Context = context;

                return await SendTelemetryWithRetryAsync(telemetryLog);
            }

            /// <summary>
            /// Follows the same steps as LogErrorAsync, without the exception handling.
            /// </summary>
            public async Task<TelemetryResult> LogInfoAsync(string eventName, string message, TelemetryContext context = null, string uuid = null)
            {
                var telemetryLog = new TelemetryLog(
                    deviceId: _config.DeviceId,
                    version: Config.version.ToString(),
                    type: Constants.EventTypeInfo,
                    eventName: eventName,
                    message: message,
                    uuid: uuid ?? _config.Uuid
                );

                if (context == null)
                    context = new TelemetryContext();

                // Add system information to context
                AddSystemInfoToContext(context);

                telemetryLog.Context = context;

                return await SendTelemetryWithRetryAsync(telemetryLog);
            }

            /// <summary>
            /// Differs from LogInfoAsync only in the event type it records.
            /// </summary>
            public async Task<TelemetryResult> LogWarningAsync(string eventName, string message, TelemetryContext context = null, string uuid = null)
            {
                var telemetryLog = new TelemetryLog(
                    deviceId: _config.DeviceId,
                    version: Config.version.ToString(),
                    type: Constants.EventTypeWarning,
                    eventName: eventName,
                    message: message,
                    uuid: uuid ?? _config.Uuid
                );

                if (context == null)
                    context = new TelemetryContext();

                // Add system information to context
                AddSystemInfoToContext(context);

                telemetryLog.Context = context;

                return await SendTelemetryWithRetryAsync(telemetryLog);
            }

            /// <summary>
            /// Stores each system info entry under a system_ prefix, replacing any same key already
            /// present. A failure is logged at debug level and the event is sent without system
            /// info.
            /// </summary>
            private void AddSystemInfoToContext(TelemetryContext context)
            {
                try
                {
                    var systemInfo = SystemInfoHelper.GetSystemInfo();
                    
                    // Add system info to additional data
                    foreach (var kvp in systemInfo)
                    {
                        context.AdditionalData[$"system_{kvp.Key}"] = kvp.Value;
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug(ex, "Failed to add system information to telemetry context");
                }
            }

            /// <summary>
            /// Throws for relative URLs and for any scheme other than https.
            /// </summary>
            private void EnsureHttps(string url)
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
                    uri.Scheme != Uri.UriSchemeHttps)
                {
                    throw new InvalidOperationException("Only HTTPS connections are allowed for telemetry.");
                }
            }

            /// <summary>
            /// A second call does nothing.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                    return;

                _httpClient?.Dispose();
                _disposed = true;
            }
        }
    }
}
