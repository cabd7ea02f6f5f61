using System;
using System.Linq;
using IxmeDex.Enum;

namespace IxmeDex.Utils
{
    /// <summary>
    /// Helper class for categorizing error messages and determining appropriate dialog types
    /// </summary>
    public static class ErrorDialogHelper
    {
        /// <summary>
        /// Determines the appropriate dialog type and title based on error message content
        /// </summary>
        /// <param name="errorMessage">The error message to categorize</param>
        /// <returns>Tuple containing dialog type and title</returns>
        public static (ErrorDialogType DialogType, string Title) GetErrorDialogInfo(string errorMessage)
        {
            // Check for invalid/not found keys (Warning dialog)
            if (ContainsAny(errorMessage, Constants.InvalidKeyErrorTerms))
            {
                // Checks run in order and the first match wins, so a message containing terms from
                // two lists gets the earlier category.
                return (ErrorDialogType.Warning, "Invalid Download Key");
            }
            
            // Check for access denied/expired errors (Warning dialog)
            if (ContainsAny(errorMessage, Constants.AccessDeniedErrorTerms))
            {
                return (ErrorDialogType.Warning, "Access Denied");
            }
            
            // Check for network errors (Error dialog)
            if (ContainsAny(errorMessage, Constants.NetworkErrorTerms))
            {
                return (ErrorDialogType.Error, "Connection Error");
            }
            
            // Check for server errors (Error dialog)
            if (ContainsAny(errorMessage, Constants.ServerErrorTerms))
            {
                return (ErrorDialogType.Error, "Server Error");
            }
            
            // Default to error dialog
            return (ErrorDialogType.Error, "Download Failed");
        }
        
        /// <summary>
        /// Case-sensitive; a null text throws.
        /// </summary>
        private static bool ContainsAny(string text, string[] searchTerms)
        {
            return searchTerms.Any(term => text.Contains(term));
        }
    }
}
