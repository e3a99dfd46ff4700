// Starts the stand-in signage server for a manual run: SignageServer.exe [port], 8080 by default.
using System;

namespace SignageServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var server = new SignageServer(args.Length > 0 ? int.Parse(args[0]) : 8080))
            {
                Console.WriteLine("Signage server stand-in at " + server.Url + "; ads reports at " + server.Url + "/ads/report. Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
