using System.Diagnostics;
using Xunit;

namespace KioskClient.Tests;

// Starts the built client as its own process, with a shell script as the browser.
public class KioskClientTests
{
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    Process Start(string browserSeconds)
    {
        var browser = Path.Combine(dir, "browser.sh");
        File.WriteAllText(browser, $"#!/bin/sh\necho \"$@\" >> args\necho $$ > pid\nexec sleep {browserSeconds}\n");
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "KioskClient.dll"));
        info.ArgumentList.Add($"--Kiosk:BrowserPath={browser}");
        info.ArgumentList.Add("--Kiosk:Url=http://kiosk.test/");
        return Process.Start(info)!;
    }

    string Read(string name) => File.Exists(Path.Combine(dir, name)) ? File.ReadAllText(Path.Combine(dir, name)) : "";

    static bool Until(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            Thread.Sleep(100);
        return done();
    }

    [Fact]
    public void ShowsTheUrlInKioskModeAndRestartsTheBrowserWhenItExits()
    {
        using var client = Start("0");
        var twice = "--kiosk http://kiosk.test/\n--kiosk http://kiosk.test/\n";
        Assert.True(Until(() => Read("args").StartsWith(twice)));
        client.Kill(true);
    }

    [Fact]
    public void SigtermStopsTheClientAndClosesTheBrowser()
    {
        using var client = Start("600");
        Assert.True(Until(() => Read("pid").EndsWith('\n')));
        var browser = int.Parse(Read("pid"));
        Process.Start("kill", ["-TERM", client.Id.ToString()]).WaitForExit();
        Assert.True(client.WaitForExit(30000));
        // A killed browser may linger as a zombie until it is reaped.
        var stat = $"/proc/{browser}/stat";
        Assert.True(Until(() => !File.Exists(stat) || File.ReadAllText(stat).Contains(") Z ")));
    }

    [Fact]
    public void BrokenSettingsEndTheClientWithACrashLogEntry()
    {
        var crashLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TheiaCast", "crash.log");
        var before = File.Exists(crashLog) ? new FileInfo(crashLog).Length : 0;
        File.WriteAllText(Path.Combine(dir, "appsettings.json"), "{ broken");
        using var client = Start("600");
        Assert.True(client.WaitForExit(30000));
        Assert.Contains("FATAL: Unhandled exception", client.StandardError.ReadToEnd());
        Assert.True(new FileInfo(crashLog).Length > before);
    }
}
