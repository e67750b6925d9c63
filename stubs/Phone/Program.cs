// Stand-in for the phone's screen and touch: starts the app's MainLauncher activity and takes the phone's
// commands from standard input, one a line, until end of input; after each it runs the main thread's due
// work and prints the screen. Toasts, alerts, vibration, sounds and results print as lines as they happen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Android.App;
using Com.Integratedbiometrics.Ibscanultimate;

BlockingCollection<string> oCommands = new BlockingCollection<string>();
Thread oReader = new Thread(() =>
{
    string sRead;
    while ((sRead = Console.ReadLine()) != null)
        oCommands.Add(sRead);
    oCommands.CompleteAdding();
}) { IsBackground = true };

Phone.Echo = Console.WriteLine;
Phone.Launch(Assembly.Load("FetchFPs"));
Console.Write(Phone.Screen());
oReader.Start();

while (!oCommands.IsCompleted)
{
    // The phone runs on while it waits for the next command
    if (!oCommands.TryTake(out string sLine, 50))
    {
        Phone.RunQueue();
        continue;
    }
    string[] asWords = sLine.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (asWords.Length == 0)
        continue;
    string sRest = sLine.Trim().Substring(asWords[0].Length).Trim();
    try
    {
        switch (asWords[0])
        {
            case "tap":
                Phone.Tap(sRest);
                break;
            case "select":
                Phone.Select(asWords[1], int.Parse(asWords[2]));
                break;
            case "type":
                Phone.Type(asWords[1], asWords.Length > 2 ? asWords[2] : "");
                break;
            case "up":
                Phone.Up();
                break;
            case "back":
                Phone.Back();
                break;
            case "start":
                Dictionary<string, object> oExtras = new Dictionary<string, object>();
                foreach (string sExtra in sRest.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1..])
                {
                    string[] asExtra = sExtra.Split('=', 2);
                    oExtras[asExtra[0]] = asExtra[1] == "true" || asExtra[1] == "false" ? bool.Parse(asExtra[1]) : asExtra[1];
                }
                Phone.StartForResult(asWords[1], oExtras);
                break;
            case "finger":
                IBScan.PlaceFinger(sRest);
                break;
            case "unplug":
                IBScan.Unplug();
                break;
            case "plug":
                IBScan.Plug();
                break;
            case "wait":
                Phone.Wait(double.Parse(sRest, CultureInfo.InvariantCulture));
                break;
            default:
                Console.WriteLine("unknown command: " + asWords[0]);
                continue;
        }
        Phone.RunQueue();
    }
    catch (Exception ex)
    {
        Console.WriteLine("error: " + ex.Message);
    }
    Console.Write(Phone.Screen());
}
