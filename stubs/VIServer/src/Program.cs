// Runs the video-server stand-in as a program: VIServer.exe [port] [data.xml]
// (port 4011 and the built-in data when not given). Enter ends it.
using System;

namespace VIServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4011;
            using (StandInServer server = new StandInServer(args.Length > 1 ? args[1] : null, port))
            {
                Console.WriteLine("VI server stand-in on 127.0.0.1:" + server.Port + ", Enter ends it.");
                Console.ReadLine();
            }
        }
    }
}
