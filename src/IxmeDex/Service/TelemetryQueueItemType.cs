/*
 * Declares three severity values, Info, Warning and Error, explicitly numbered zero to two.
 */
using System.Runtime.CompilerServices;
using Serilog;

namespace IxmeDex.Service
{
    internal enum TelemetryQueueItemType
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
