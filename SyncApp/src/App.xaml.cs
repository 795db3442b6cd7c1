/*
 * Configures Serilog when the WPF application starts and logs a version banner. It also logs fatal
 * unhandled exceptions and flushes the log on exit or crash. The logger has to exist before
 * anything else logs, so OnStartup builds it first and registers the crash handler last.
 */
using System;
using System.Reflection;
using System.Windows;
using Serilog;
using Serilog.Events;
using SyncApp.Common;

namespace SyncApp
{
    public partial class App : Application
    {
        private const string Separator = "------------------------------------------------------------------------------";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Verbose events go only to the debugger output, while the persistent file keeps
            // Information and above. The file rolls over at 5 × 1024 × 1024 = 5,242,880 bytes and
            // keeps at most 10 files.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .Enrich.WithThreadId()
                .Enrich.WithThreadName()
                .WriteTo.Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.PersistentFile(AppFilePaths.LogFilePath,
                    restrictedToMinimumLevel: LogEventLevel.Information,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss,fff} [{ThreadId}] {Level:u3}: {Message}{NewLine}{Exception}",
                    fileSizeLimitBytes: 5 * 1024 * 1024,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 10)
                .CreateLogger();

            Log.Information(GetAppStartingInfo());

            AppDomain.CurrentDomain.UnhandledException += UnhandledDomainException;
        }

        private static void UnhandledDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                Log.Fatal(exception, "An unhandled exception occurred.");
            }
            else
            {
                Log.Fatal("An unhandled exception occurred with non-exception object: {ExceptionObject}", e.ExceptionObject);
            }
            // Flushes here because the process may end right after this handler, and buffered
            // events would be lost.
            Log.CloseAndFlush();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.Logger.Information("Program exited without errors.");
            // Flushes before base.OnExit so the exit message is written while the process is still
            // running.
            Log.CloseAndFlush();
            base.OnExit(e);
        }

        /// <summary>
        /// Missing version parts fall back to 0. Version 2.1.7 gives "Version 2.1, Build 7",
        /// between two separator lines.
        /// </summary>
        private static string GetAppStartingInfo()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Concat(
                Environment.NewLine,
                Separator,
                Environment.NewLine,
                $"    SyncApp, Version {version?.Major ?? 0}.{version?.Minor ?? 0}, Build {version?.Build ?? 0} started",
                Environment.NewLine,
                Separator);
        }
    }
}
