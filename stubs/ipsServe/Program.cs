// Stand-in for ipsServe.exe, the file transfer listener that hands the server's accounting logs to outside
// accounting systems. That listener is a host program of its own; this stand-in only takes its command line
// (-v verbose, -m, -d <folder to serve>, -k <folder of its keys>), checks that the folder is there, reports
// what it serves and stays running until the server ends it.
namespace IpsServe
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// The listener's start.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = null;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-d")
                {
                    folder = args[i + 1];
                }
            }

            if (folder == null || !Directory.Exists(folder))
            {
                Console.Error.WriteLine("ipsServe: no folder to serve (-d).");
                return 1;
            }

            Console.WriteLine("ipsServe: serving {0}", folder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
