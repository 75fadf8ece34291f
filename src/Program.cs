using KioskClient.Core;
using KioskClient.Service;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

// Hide console window immediately (before any output)
try
{
    var handle = ConsoleWindow.GetConsoleWindow();
    if (handle != IntPtr.Zero)
    {
        // 0 is SW_HIDE: the window is hidden and leaves the taskbar, so kiosk users can't restore it.
        ConsoleWindow.ShowWindow(handle, 0); // SW_HIDE
    }
}
catch
{
    // Safe fail if Win32 APIs not available
}

// CRITICAL: Global exception handlers - MUST be first
AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
{
    // ExceptionObject is typed object; a non-Exception throw leaves exception null and the
    // messages print it as empty.
    var exception = e.ExceptionObject as Exception;
    var msg = $"FATAL: Unhandled exception in AppDomain. IsTerminating: {e.IsTerminating}";

    // Write to Windows Event Log (always persists)
    try
    {
        using var eventLog = new EventLog("Application");
        // Writing under an existing source avoids registering a new one, which needs admin rights;
        // any failure is swallowed so the console and file writes still run.
        eventLog.Source = ".NET Runtime";
        eventLog.WriteEntry($"{msg}\n\nException:\n{exception}", EventLogEntryType.Error, 1000);
    }
    catch { }

    // Write to console
    Console.Error.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {msg}");
    Console.Error.WriteLine($"Exception: {exception}");

    // Write to file (fallback)
    try
    {
        var crashLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TheiaCast", "crash.log");
        // Creates the TheiaCast folder on first crash; AppendAllText fails if the directory is
        // missing.
        Directory.CreateDirectory(Path.GetDirectoryName(crashLogPath)!);
        File.AppendAllText(crashLogPath, $"\n[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {msg}\nException: {exception}\n");
    }
    catch { }
};

TaskScheduler.UnobservedTaskException += (sender, e) =>
{
    var msg = "WARNING: Unobserved task exception (will not crash process)";

    // Write to Windows Event Log
    try
    {
        using var eventLog = new EventLog("Application");
        eventLog.Source = ".NET Runtime";
        eventLog.WriteEntry($"{msg}\n\nException:\n{e.Exception}", EventLogEntryType.Warning, 1000);
    }
    catch { }

    // Write to console
    Console.Error.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {msg}");
    Console.Error.WriteLine($"Exception: {e.Exception}");

    // Write to file
    try
    {
        var crashLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TheiaCast", "crash.log");
        Directory.CreateDirectory(Path.GetDirectoryName(crashLogPath)!);
        File.AppendAllText(crashLogPath, $"\n[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {msg}\nException: {e.Exception}\n");
    }
    catch { }

    // Marking the exception observed stops it escalating; this handler only runs when a faulted
    // task is finalized, so timing is not predictable.
    e.SetObserved(); // Prevent crash
};

var builder = Host.CreateApplicationBuilder(args);

// Configure Kiosk settings
var kioskConfig = new KioskConfiguration();
// Binds only the "Kiosk" section; missing keys keep the defaults set by KioskConfiguration.
builder.Configuration.GetSection("Kiosk").Bind(kioskConfig);

// The same bound instance is registered, so KioskWorker sees these values, not a fresh object.
builder.Services.AddSingleton(kioskConfig);
builder.Services.AddHostedService<KioskWorker>();

// Configure as Windows Service
builder.Services.AddWindowsService(options =>
{
    // AddWindowsService only takes effect when launched by the service manager; run from a console
    // it behaves as a normal host.
    options.ServiceName = "KioskClient";
});

var host = builder.Build();

// Log startup with global handler confirmation
var logger = host.Services.GetRequiredService<ILogger<Program>>();
logger.LogInformation("TheiaCast Kiosk Client starting with global exception handlers installed");

await host.RunAsync();
