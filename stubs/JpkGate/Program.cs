// Stand-in for the Ministry of Finance JPK gateway (e-dokumenty.mf.gov.pl), for runs and tests on this machine:
// mono JpkGate.exe PORT  listens on http://127.0.0.1:PORT/ until stopped (Ctrl+C).
using System;
using System.Threading;

namespace JpkGate
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            using (var gate = new Gate(port))
            {
                gate.Start();
                Console.WriteLine("JpkGate (stand-in for the MF JPK gateway) listens on {0}", gate.Url);
                Console.WriteLine("Its encryption certificate: {0}certificate", gate.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
