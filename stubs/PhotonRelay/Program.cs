// Stand-in for the Photon cloud: starts the relay on loopback and runs until the process ends.
// Port: the first argument, else env PHOTON_PORT, else the port of env PHOTON_SERVER, else 5055.
using System;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        string server = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PHOTON_PORT")
            ?? (server != null && server.Contains(':') ? server.Substring(server.LastIndexOf(':') + 1) : "5055");
        var relay = new RelayServer();
        relay.Start(int.Parse(port));
        Console.WriteLine("Photon relay listening on 127.0.0.1:" + relay.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}
