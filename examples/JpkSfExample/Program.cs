using System;

namespace JpkSfExample
{
    /// <summary>
    /// Short example of part 002 (JPK_SF): each part runs from its own file through a static Run, one line in Main each.
    /// Usage: mono JpkSfExample.exe [statement_1-0.xml [converted_1-2.xml]]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                CreateExample.Run(System.IO.Path.GetTempPath());
                ConvertReportExample.Run(args);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 1;
            }
        }
    }
}
