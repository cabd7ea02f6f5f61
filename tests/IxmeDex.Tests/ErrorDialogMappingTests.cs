/*
 * Pins how status codes and network failures become messages through HttpErrorHandler, and how
 * ErrorDialogHelper turns those messages into a dialog type and title.
 */
using System.Net;
using IxmeDex.Enum;
using IxmeDex.Utils;
using Xunit;

namespace IxmeDex.Tests
{
    public class ErrorDialogMappingTests
    {
        [Fact]
        public void DownloadErrorMessagesGetTheirDialogs()
        {
            (ErrorDialogType, string) DialogFor(HttpStatusCode status) =>
                ErrorDialogHelper.GetErrorDialogInfo(HttpErrorHandler.GetHttpStatusMessage(status, "download key"));

            // Key problems (400, 401, 404) and 403 give warnings; the timeout and server statuses
            // below give errors.
            Assert.Equal((ErrorDialogType.Warning, "Invalid Download Key"), DialogFor(HttpStatusCode.BadRequest));
            Assert.Equal((ErrorDialogType.Warning, "Invalid Download Key"), DialogFor(HttpStatusCode.Unauthorized));
            Assert.Equal((ErrorDialogType.Warning, "Invalid Download Key"), DialogFor(HttpStatusCode.NotFound));
            Assert.Equal((ErrorDialogType.Warning, "Access Denied"), DialogFor(HttpStatusCode.Forbidden));
            Assert.Equal((ErrorDialogType.Error, "Connection Error"), DialogFor(HttpStatusCode.RequestTimeout));
            Assert.Equal((ErrorDialogType.Error, "Server Error"), DialogFor(HttpStatusCode.InternalServerError));
            Assert.Equal((ErrorDialogType.Error, "Server Error"), DialogFor(HttpStatusCode.ServiceUnavailable));
            // 409 belongs to neither group and gets the generic Download Failed title.
            Assert.Equal((ErrorDialogType.Error, "Download Failed"), DialogFor(HttpStatusCode.Conflict));

            // A refused connection arrives as a WebException with ConnectFailure rather than a
            // status code, yet maps to the same Connection Error title as a 408.
            var refused = new WebException("Connection refused", WebExceptionStatus.ConnectFailure);
            Assert.Equal("Connection Error", ErrorDialogHelper.GetErrorDialogInfo(HttpErrorHandler.GetNetworkErrorMessage(refused, "download key")).Title);
            // The second argument shapes the text: the same 404 reads as a missing service in the
            // redemption context.
            Assert.Equal("Redemption service not found. Please try again later.", HttpErrorHandler.GetHttpStatusMessage(HttpStatusCode.NotFound, "redemption"));
        }
    }
}
