// Stand-in for a LorneDex receiver, started by hand: dotnet run --project stubs/ReceiverStandIn -- <ws800 4|ws800 8|dialog20|dialog10> [--port N] [--no-serial] [--quiet]
using System;
using System.Linq;
using System.Threading;

namespace ReceiverStandIn
{
    public static class Program
    {
        private const string Usage =
            "usage: ReceiverStandIn ws800 4|ws800 8|dialog20|dialog10 [--port N] [--no-serial] [--quiet]";

        public static int Main(string[] args)
        {
            var words = args.Select(a => a.ToLowerInvariant()).ToList();
            Family family;
            switch (words.FirstOrDefault())
            {
                case "ws800":
                    family = words.Contains("4") ? Family.WS840 : Family.WS880;
                    break;
                case "dialog20":
                    family = Family.Dialog20;
                    break;
                case "dialog10":
                    family = Family.Dialog10;
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
            var portAt = words.IndexOf("--port");
            var port = portAt >= 0 && portAt + 1 < words.Count ? int.Parse(words[portAt + 1]) : StandIn.DefaultPort;

            using (var standIn = new StandIn(family).Start(port, !words.Contains("--no-serial")))
            {
                Console.WriteLine("ReceiverStandIn: stands for " + standIn.Description);
                Console.WriteLine("Point the program at it: Ethernet address 127.0.0.1 (port " + standIn.Port +
                                  (standIn.SerialPath == null ? ")" : "), or serial port " + standIn.SerialPath));
                if (!words.Contains("--quiet"))
                    standIn.Log = Console.WriteLine;
                Console.WriteLine("Ctrl+C ends it.");
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    done.Set();
                };
                done.Wait();
            }
            return 0;
        }
    }
}
