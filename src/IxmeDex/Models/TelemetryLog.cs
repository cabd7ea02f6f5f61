/*
 * Defines the JSON payload posted as a telemetry event. TelemetryLog carries identity fields, the
 * event type, name and message, a context and stack trace entries. TelemetryContext holds optional
 * job details plus a free-form dictionary. The JsonProperty attributes fix the snake_case wire
 * names, so renaming a C# property does not change the payload. TelemetryResult is what a send
 * returns: the ApiResult fields plus the server's response as a log id and whether the failure may
 * be retried.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace IxmeDex.Models
{
    public class TelemetryLog
    {
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } // EventType: error, warning, info

        [JsonProperty("event_name")]
        public string EventName { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("context")]
        public TelemetryContext Context { get; set; }

        /// <summary>
        /// Holds whole exception strings; the sender adds one entry for each logged exception.
        /// </summary>
        [JsonProperty("stack_trace")]
        public List<string> StackTrace { get; set; }

        [JsonProperty("client_timestamp")]
        public string ClientTimestamp { get; set; }

        /// <summary>
        /// Pre-creates the list and context so callers can append without null checks. The
        /// timestamp is UTC, formatted with the invariant culture so it does not vary with the
        /// machine locale; the T and Z are literal characters. The sender overwrites this value at
        /// send time.
        /// </summary>
        public TelemetryLog()
        {
            StackTrace = new List<string>();
            Context = new TelemetryContext();
            ClientTimestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Chaining to the parameterless constructor keeps the empty list, the context and the
        /// timestamp defaults.
        /// </summary>
        public TelemetryLog(string deviceId, string version, string type, string eventName, string message, string uuid = null) : this()
        {
            DeviceId = deviceId;
            Version = version;
            Type = type;
            EventName = eventName;
            Message = message;
            Uuid = uuid;
        }
    }

    public class TelemetryContext
    {
        [JsonProperty("customer_id")]
        public int? CustomerId { get; set; }

        [JsonProperty("order_id")]
        public string OrderId { get; set; }

        [JsonProperty("endpoint")]
        public string Endpoint { get; set; }

        [JsonProperty("http_status")]
        public int? HttpStatus { get; set; }

        [JsonProperty("retry_count")]
        public int? RetryCount { get; set; }

        [JsonProperty("printer_name")]
        public string PrinterName { get; set; }

        [JsonProperty("page_count")]
        public int? PageCount { get; set; }

        [JsonProperty("download_key")]
        public string DownloadKey { get; set; }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Values serialize as whatever JSON their runtime type produces; the factory stores ints,
        /// longs, strings, bools and doubles here.
        /// </summary>
        [JsonProperty("additional_data")]
        public Dictionary<string, object> AdditionalData { get; set; }

        public TelemetryContext()
        {
            // Starts empty so the factory and the sender can add keys directly.
            AdditionalData = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// IsRetryable is true only when the third constructor is given true; the sender's retry loop
    /// reads it to decide whether to try again.
    /// </summary>
    public class TelemetryResult : ApiResult
    {
        public string LogId { get; set; }
        public bool IsRetryable { get; set; }

        public TelemetryResult(bool success, string message) : base(success, message)
        {
            IsRetryable = false;
        }

        /// <summary>
        /// On a successful send, LogId holds the raw response body.
        /// </summary>
        public TelemetryResult(bool success, string message, string logId) : base(success, message)
        {
            LogId = logId;
            IsRetryable = false;
        }

        public TelemetryResult(bool success, string message, bool isRetryable) : base(success, message)
        {
            IsRetryable = isRetryable;
        }
    }
}
