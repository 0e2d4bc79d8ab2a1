// Stand-in for the panel device (for development and tests of the configurator), not the real panel.
// Usage: PanelStandIn.exe DATAFILE DEVICEPATH [SAVEFILE]
using System;
using System.Threading;

namespace PanelStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 3)
            {
                Console.Error.WriteLine("usage: PanelStandIn.exe DATAFILE DEVICEPATH [SAVEFILE]");
                return 2;
            }
            var panel = new Panel(args[0], args.Length > 2 ? args[2] : null);
            panel.Start(args[1]);
            Console.WriteLine("panel stand-in on " + args[1]);
            // Runs until killed (SIGTERM / kill); the end of stdin does not stop it.
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
