// A console program that plays the phone for the app: it boots a device on a data folder (first
// argument, default ./device-data), launches the app's main launcher activity, prints the screen,
// then runs device commands read line by line from stdin (type ID TEXT, tap ID, pick ID N, sign ID,
// menu ID, press TEXT, back, show, quit) and prints the screen after each.
using System;
using System.Globalization;
using System.Threading;
using Android.Host;

// A phone set up in French, as the app's users have it.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
var dataDir = args.Length > 0 ? args[0] : "./device-data";
// Boot first: the app computes its database path from LocalApplicationData when DatasRepo is first used.
DeviceHost.Boot(dataDir);
try
{
    DeviceHost.LaunchMainLauncher(typeof(SwatMobile.Droid.SplashActivity).Assembly);
    Console.WriteLine(DeviceHost.Describe());
}
catch (AppCrashException e) { Console.WriteLine(e.Message); Console.WriteLine(DeviceHost.Describe()); }
catch (Exception e) { Console.WriteLine("error: " + e.Message); }

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line == "quit") break;
    if (line.Length == 0) continue;
    Console.WriteLine("> " + line);
    var screen = DeviceHost.Execute(line);
    if (!screen.StartsWith("error:"))
    {
        // The pause of a person reading the screen lets short timers (the customer search waits 300 ms) fire.
        Thread.Sleep(400);
        screen = DeviceHost.Execute("show");
    }
    Console.WriteLine(screen);
}
