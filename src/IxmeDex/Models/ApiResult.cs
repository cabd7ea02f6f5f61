/*
 * A mutable success flag and message pair; TelemetryResult extends it with a log id and a retry
 * flag.
 */
namespace IxmeDex.Models
{
    public class ApiResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public ApiResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
