/*
 * Downloads an archive from the configured API by key over HTTPS, opens it in memory as a zip
 * (optionally password-protected), and returns the first entry's bytes and name in a
 * DownloadResult. Redeem posts the same kind of key to a second endpoint as form data. Web
 * failures from either call become user-facing messages through GetHttpErrorMessage, and download
 * failures are also logged with telemetry carrying the key and error type. Progress goes to an
 * optional callback: WebClient percentages while downloading, then 50 before extraction and 100
 * once the entry is read.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using IxmeDex.Models;
using IxmeDex.Utils;

namespace IxmeDex.Service
{
    internal class DownloadService : IDisposable
    {
        /// <summary>
        /// Supplies BaseApiUrl, to which each endpoint constant is appended.
        /// </summary>
        private readonly Config _config;
        private readonly AppLogService _appLog;
        private bool disposedValue;

        public DownloadService(Config config, AppLogService appLog)
        {
            _config = config;
            _appLog = appLog;
        }
        
        /// <summary>
        /// Throws unless the URL parses as absolute with the https scheme; because both callers
        /// invoke it inside their try blocks, the exception ends up as a failed result rather than
        /// propagating.
        /// </summary>
        private void EnsureHttps(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri result) || result.Scheme != Uri.UriSchemeHttps)
            {
                throw new InvalidOperationException("Only HTTPS connections are allowed.");
            }
        }

        /// <summary>
        /// Never throws for download or archive errors; every failure path returns a DownloadResult
        /// with success false and a message. An empty zipPassword means the archive is opened
        /// without a password.
        /// </summary>
        public DownloadResult Download(string downloadKey, string zipPassword = "", Action<int> progressCallback = null)
        {
            try
            {
                // The key is appended to the query string as given, so the final URL is base +
                // endpoint + "?key=" + key.
                string url = $"{_config.BaseApiUrl}{Constants.DownloadApiEndpoint}?key={downloadKey}";
                EnsureHttps(url);
                using (WebClient webClient = new WebClient())
                {
                    // Subscribe to progress events if a callback is provided
                    if (progressCallback != null)
                    {
                        webClient.DownloadProgressChanged += (s, e) =>
                        {
                            progressCallback?.Invoke(e.ProgressPercentage);
                        };
                        webClient.DownloadFileCompleted += (s, e) =>
                        {
                            // When download completes, set to 50%
                            progressCallback?.Invoke(50);
                        };
                    }
                    
                    // Download the file
                    byte[] zipData = webClient.DownloadData(url);
                    // The whole archive is held in memory; ZipFile reads its central directory
                    // from this seekable stream.
                    using (var zipStream = new MemoryStream(zipData))
                    using (var zipFile = new ZipFile(zipStream))
                    {
                        // Set before any entry is read, since decryption happens when
                        // GetInputStream is called below.
                        if (!string.IsNullOrEmpty(zipPassword))
                        {
                            zipFile.Password = zipPassword;
                        }

                        // An archive with no entries is reported as a bad key rather than an
                        // error, and nothing is logged.
                        if (zipFile.Count == 0)
                        {
                            return new DownloadResult(false, "The downloaded file is empty. Please check your download key.");
                        }

                        // Extraction process is roughly the last 50% of total progress
                        progressCallback?.Invoke(50);
                        
                        // Only the first entry is used; any further entries in the archive are
                        // ignored.
                        ZipEntry entry = zipFile[0];
                        if (entry == null)
                        {
                            return new DownloadResult(false, "No valid content found in the downloaded file.");
                        }

                        // The entry is decompressed fully into memory and returned as a byte array
                        // with the entry name as the file name.
                        using (Stream entryStream = zipFile.GetInputStream(entry))
                        using (var ms = new MemoryStream())
                        {
                            entryStream.CopyTo(ms);
                            progressCallback?.Invoke(100);
                            return new DownloadResult(true, $"Downloaded and extracted: {entry.Name}", ms.ToArray(), entry.Name);
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                // Caught before the general handler so HTTP and network failures get
                // status-specific messages and telemetry.
                return HandleWebException(webEx, downloadKey);
            }
            catch (Exception ex)
            {
                // Covers everything else, including the HTTPS check and zip or password errors;
                // ErrorCode records the exception type name, e.g. "ZipException".
                var telemetryContext = new TelemetryContext
                {
                    DownloadKey = downloadKey,
                    ErrorCode = ex.GetType().Name
                };
        
                _appLog.Error(Constants.EventDownloadFailed, $"An unexpected error occurred during download: {ex.Message}", ex, telemetryContext, downloadKey);
                return new DownloadResult(false, $"An unexpected error occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// The returned message comes from GetHttpErrorMessage, while telemetry records the
        /// WebExceptionStatus name (e.g. "ProtocolError") plus the HTTP status code only when the
        /// server actually sent a response.
        /// </summary>
        private DownloadResult HandleWebException(WebException webEx, string downloadKey)
        {
            string errorMessage = GetHttpErrorMessage(webEx, "download key");
            
            var telemetryContext = new TelemetryContext
            {
                DownloadKey = downloadKey,
                ErrorCode = webEx.Status.ToString()
            };

            if (webEx.Response is HttpWebResponse errorResponse)
            {
                telemetryContext.AdditionalData["http_status_code"] = errorResponse.StatusCode;
            }
            
            _appLog.Error(Constants.EventDownloadFailed, $"Download failed with WebException: {errorMessage}", webEx, telemetryContext, downloadKey);
            return new DownloadResult(false, errorMessage);
        }
        
        /// <summary>
        /// Sends the key as a "key" form field via POST; the response body is decoded as UTF-8 and
        /// embedded in the success message. Unlike Download, failures here are not logged.
        /// </summary>
        public ApiResult Redeem(string downloadKey)
        {
            try
            {
                string url = _config.BaseApiUrl + Constants.RedeemApiEndpoint;
                EnsureHttps(url);
                using (WebClient webClient = new WebClient())
                {
                    NameValueCollection values = new NameValueCollection();
                    values["key"] = downloadKey;

                    byte[] response = webClient.UploadValues(url, "POST", values);
                    string resultText = Encoding.UTF8.GetString(response);

                    return new ApiResult(true, $"Redeem successful: {resultText}");
                }
            }
            catch (WebException webEx)
            {
                return HandleRedeemWebException(webEx);
            }
            catch (Exception ex)
            {
                return new ApiResult(false, $"Redeem failed: {ex.Message}");
            }
        }

        private ApiResult HandleRedeemWebException(WebException webEx)
        {
            return new ApiResult(false, GetHttpErrorMessage(webEx, "redemption"));
        }

        /// <summary>
        /// Chooses a status-code message when the server answered, otherwise a network-level
        /// message; the operation phrase is passed through for wording.
        /// </summary>
        private string GetHttpErrorMessage(WebException webEx, string operation)
        {
            // Check if we have an HTTP response with status code
            if (webEx.Response is HttpWebResponse httpResponse)
            {
                return HttpErrorHandler.GetHttpStatusMessage(httpResponse.StatusCode, operation);
            }

            // Fallback for network-level errors
            return HttpErrorHandler.GetNetworkErrorMessage(webEx, operation);
        }


        /// <summary>
        /// Only records that disposal happened, so repeated calls do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so callers reach it only through IDisposable, for
        /// example with a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
