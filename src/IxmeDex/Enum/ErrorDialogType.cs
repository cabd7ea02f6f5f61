/*
 * Two severities, Warning and Error, for classifying an error dialog.
 */
using System;

namespace IxmeDex.Enum
{
    public enum ErrorDialogType
    {
        Warning,
        Error
    }
}
