using System;
using System.Net;

namespace IxmeDex.Utils
{
    /// <summary>
    /// Helper class for handling HTTP error responses and generating user-friendly messages
    /// </summary>
    public static class HttpErrorHandler
    {
        // Private constants to avoid hardcoded operation strings
        private const string RedemptionOperation = "redemption";

        /// <summary>
        /// Generates a user-friendly error message based on HTTP status code and operation type
        /// </summary>
        /// <param name="statusCode">The HTTP status code from the response</param>
        /// <param name="operation">The operation being performed (e.g., "redemption", "download")</param>
        /// <returns>A user-friendly error message</returns>
        public static string GetHttpStatusMessage(HttpStatusCode statusCode, string operation)
        {
            // The operation string is compared exactly against "redemption"; any other value,
            // including null, gets the download wording.
            return statusCode switch
            {
                HttpStatusCode.Unauthorized => operation == RedemptionOperation 
                    ? "Invalid key for redemption. Please check your download key."
                    : "Invalid download key. Please check your key and try again.",
                    
                HttpStatusCode.Forbidden => operation == RedemptionOperation
                    ? "Access denied for redemption. This key may have expired."
                    : "Access denied. This download key may have expired or been revoked.",
                    
                HttpStatusCode.NotFound => operation == RedemptionOperation
                    ? "Redemption service not found. Please try again later."
                    : "Download key not found. Please verify your key is correct.",
                    
                HttpStatusCode.BadRequest => operation == RedemptionOperation
                    ? "Invalid redemption request. Please check your key format."
                    : "Invalid request. Please check your download key format.",
                    
                HttpStatusCode.InternalServerError => operation == RedemptionOperation
                    ? "Server error during redemption. Please try again later."
                    : "Server error occurred. Please try again later.",
                    
                HttpStatusCode.ServiceUnavailable =>
                    "Service temporarily unavailable. Please try again later.",
                    
                HttpStatusCode.RequestTimeout =>
                    "Request timed out. Please check your internet connection and try again.",
                    
                _ => operation == RedemptionOperation
                    ? $"Redemption failed: {statusCode}"
                    : $"Server returned error: {statusCode}"
            };
        }

        /// <summary>
        /// Generates a user-friendly message for network/connection errors
        /// </summary>
        /// <param name="webEx">The exception to analyze</param>
        /// <param name="operation">The operation being performed</param>
        /// <returns>A user-friendly error message</returns>
        public static string GetNetworkErrorMessage(Exception webEx, string operation)
        {
            // Substring checks on the exception message are case-sensitive, so "Timeout" with a
            // capital T falls through to the generic message.
            if (webEx.Message.Contains("timeout") || webEx.Message.Contains("timed out"))
            {
                return "Connection timed out. Please check your internet connection and try again.";
            }
            else if (webEx.Message.Contains("resolve") || webEx.Message.Contains("DNS"))
            {
                return "Cannot connect to server. Please check your internet connection.";
            }
            
            return operation == RedemptionOperation
                ? "Network error during redemption. Please check your internet connection."
                : "Network error occurred. Please check your internet connection and try again.";
        }
    }
}
