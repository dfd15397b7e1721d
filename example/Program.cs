using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- DATA_DIR: boots the game on the data folder (default
    /// ./appdata) and runs the commands read from standard input, one a line; at the end of input
    /// it quits.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host(args.Length > 0 ? args[0] : "appdata");
            host.Boot();
            string line;
            while (!host.Quit && (line = Console.In.ReadLine()) != null)
            {
                host.Execute(line);
            }
            host.Shutdown();
            return 0;
        }
    }
}
