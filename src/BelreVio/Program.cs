/*
 * Sets up Serilog to write to a daily rolling error.log and sends both unhandled-exception events
 * to it. It then runs the WinForms message loop on a new Main form and flushes the log when the
 * loop ends.
 */
using IxmeDex;
using Serilog;
using Serilog.Events;
using System;
using System.IO;
using System.Windows.Forms;

namespace BelreVio
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Chosen before the logger is built, because MinimumLevel is fixed when the logger is
            // created.
            var minimumLevel = GetMinimumLogLevel();
            // Files roll daily. Each file is capped at 1,073,741,824 bytes (1024³) and 31 files
            // are kept.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(minimumLevel)
                .WriteTo.File(
                    path: "error.log",
                    fileSizeLimitBytes: 1_073_741_824,
                    retainedFileCountLimit: 31,
                    rollingInterval: RollingInterval.Day,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();

            Application.ThreadException += (sender, args) => Log.Error(args.Exception, "Unhandled UI thread exception.");
            // ExceptionObject is typed as object, so the cast yields null when the thrown object
            // is not an Exception.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => Log.Error(args.ExceptionObject as Exception, "Unhandled non-UI thread exception.");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                Log.Information("Application starting up.");
                Application.Run(new Main());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unhandled exception in application startup.");
            }
            finally
            {
                // Runs after the catch as well, so buffered events reach the file before Main
                // returns.
                Log.CloseAndFlush();
            }
        }

        private static LogEventLevel GetMinimumLogLevel()
        {
            // BuildEnvironment equal to "Staging" in any letter case gives Debug. Every other
            // value, including null, gives Information.
            return string.Equals(BuildInfo.BuildEnvironment, "Staging", StringComparison.OrdinalIgnoreCase)
                ? LogEventLevel.Debug
                : LogEventLevel.Information;
        }
    }
}
