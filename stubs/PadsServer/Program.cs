// Stand-in for the game's server (api.pads.example): `dotnet run --project stubs/PadsServer -- --port 5080 [--kits DIR]`
// starts it on 127.0.0.1 and logs the requests to the console until it is killed.
using System;
using System.Threading;

int port = 5080;
string kits = null;
for (int i = 0; i + 1 < args.Length; i++)
{
	if (args[i] == "--port") port = int.Parse(args[++i]);
	else if (args[i] == "--kits") kits = args[++i];
}

using var server = new PadsServer.Server(kits) { Log = Console.Out };
Console.WriteLine("Pads server stand-in listening on " + server.Start(port));
Thread.Sleep(Timeout.Infinite);
