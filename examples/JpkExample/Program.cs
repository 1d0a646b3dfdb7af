using System;
using System.IO;

namespace JpkExample
{
    /// <summary>
    /// Runs the jobs of part 001 one after another; each job's example lives in its own file with a static Run(folder).
    /// Usage: mono JpkExample.exe &lt;output folder&gt;
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var folder = Path.GetFullPath(args.Length > 0 ? args[0] : "jpk-out");
            Directory.CreateDirectory(folder);

            ExportToXmlExample.Run(folder);
            KrPdExample.Run(folder);
            if (args.Length > 1) SendExample.Run(folder, args[1]);

            return 0;
        }
    }
}
