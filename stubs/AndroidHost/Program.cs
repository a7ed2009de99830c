// Stand-in for the phone's launcher (not part of the app): boots the phone stand-in with the app installed, taps
// the app's launcher icon (its MainLauncher activity) or opens a link as another app would (the app's matching
// VIEW intent filter), and pumps the main thread until Ctrl-C or --exit-after seconds.
// Usage: AndroidHost [--data DIR] [--fresh] [--link URL] [--exit-after SECONDS]
using System;
using System.IO;
using System.Threading;
using AndroidStandIn;

// The phone's app data folder: beside the servers' data when SELSAVIA_DATA_DIR names one.
var data = Path.Combine(Environment.GetEnvironmentVariable("SELSAVIA_DATA_DIR") is { Length: > 0 } dir ? dir : Path.GetTempPath(), "selsavia-phone");
string link = null;
var exitAfter = Timeout.InfiniteTimeSpan;
var fresh = false;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--data":
            data = args[++i];
            break;
        case "--fresh":
            fresh = true;
            break;
        case "--link":
            link = args[++i];
            break;
        case "--exit-after":
            exitAfter = TimeSpan.FromSeconds(double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture));
            break;
        default:
            Console.Error.WriteLine("Usage: AndroidHost [--data DIR] [--fresh] [--link URL] [--exit-after SECONDS]");
            return 2;
    }
}

if (fresh && Directory.Exists(data))
{
    Directory.Delete(data, true);
}

using var stop = new CancellationTokenSource(exitAfter);
Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    stop.Cancel();
};

// Loads the app so the phone finds its activities.
_ = typeof(Selsavia.Droid.SplashScreen).Assembly;
Phone.Boot(data);
if (link == null)
{
    Phone.Launch();
}
else
{
    Phone.OpenLink(link);
}

try
{
    Phone.Looper.Run(stop.Token);
    return 0;
}
catch (Exception)
{
    return 1;
}
