using System;
using System.Threading;
using Renlarex.ML.Products.DWA;

// Usage: PORT [on N | off N | allon | alloff | buzzon | buzzoff]...
// Runs the commands in order, then asks for the status and the version and prints them.
if (args.Length == 0)
{
	Console.WriteLine("Usage: PORT [on N | off N | allon | alloff | buzzon | buzzoff]...");
	return;
}
DWA100 dwa = new DWA100();
dwa.PortNumber = args[0];
for (int i = 1; i < args.Length; i++)
{
	switch (args[i])
	{
		case "on": dwa.On(byte.Parse(args[++i])); break;
		case "off": dwa.Off(byte.Parse(args[++i])); break;
		case "allon": dwa.AllOn(); break;
		case "alloff": dwa.AllOff(); break;
		case "buzzon": dwa.BuzzOn(); break;
		case "buzzoff": dwa.BuzzOff(); break;
	}
}
dwa.GetStatus();
dwa.GetVersion();
Thread.Sleep(500);
dwa.PrintStatus();
Console.WriteLine(dwa.Version);
dwa.Close();
