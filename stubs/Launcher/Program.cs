// Stand-in for the phone's launcher: makes the device folder and the application, launches MainActivity (ACTION_VIEW for a file when one is given), runs the main thread until idle, prints the screen.
using System;
using StandIn;

Host.UseDevice();
Host.Launch(typeof(CyvaRex.MainActivity).Assembly, args.Length > 0 ? args[0] : null);
Console.WriteLine(Host.Screen());
Environment.Exit(0);
