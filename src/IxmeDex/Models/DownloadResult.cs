/*
 * Outcome of a download: a success flag and message, plus the unzipped bytes and file name when
 * there are any.
 */
namespace IxmeDex.Models
{
    public class DownloadResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public byte[] UnzippedData { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// Bytes and filename default to null, so a failure can be reported with just the flag and
        /// message.
        /// </summary>
        public DownloadResult(bool success, string message, byte[] unzippedData = null, string filename = null)
        {
            Success = success;
            Message = message;
            UnzippedData = unzippedData;
            Filename = filename;
        }
    }
}
