// The host's command line: starts the phone with the app, then runs one command a line from
// standard input and prints what the screen shows after each.
using System;

namespace QuadaFen.Host
{
    public static class Program
    {
        public static int Main()
        {
            using (var host = HostApp.Start())
            {
                host.WriteOut(host.Run("show"));
                string line;
                while (!host.Quit && (line = Console.In.ReadLine()) != null)
                {
                    host.WriteOut("> " + line + Environment.NewLine);
                    host.WriteOut(host.Run(line));
                }
            }
            return 0;
        }
    }
}
