/*
 * Compile-time constants for the application's display name, base API address and build
 * environment label.
 */
namespace IxmeDex
{
    internal static class BuildInfo
    {
        public const string AppName = "Printer Agent - LanreNex";
        public const string BaseApiUrl = "https://live.printservice.example";
        public const string BuildEnvironment = "Production";
    }
}
