namespace KioskClient.Core;

public class KioskConfiguration
{
    // The page the kiosk shows.
    public string Url { get; set; } = "about:blank";

    // The browser program, started with --kiosk and Url.
    public string BrowserPath { get; set; } = "chromium";
}
