/*
 * Checks that WorkResultsLogger appends one line per Log call to the file set by SetLogFilePath,
 * each prefixed with a text chosen by message type.
 */
using System.IO;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Services;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    public class WorkResultsLoggerTests
    {
        [Fact]
        public void Log_AppendsLinesPrefixedByMessageType()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            try
            {
                IWorkResultsLogger logger = new WorkResultsLogger();
                logger.SetLogFilePath(path);
                logger.Log(MessageType.Warning, "brak danych");
                logger.Log(MessageType.Error, "zapis nieudany");
                logger.Log(MessageType.Info, "wyeksportowano");
                logger.Log(MessageType.Information, "koniec");

                // Warning, Error and Info get the prefixes "Ostrzeżenie: ", "Błąd: " and
                // "Informacja: "; Information is written without a prefix.
                Assert.Equal(new[] { "Ostrzeżenie: brak danych", "Błąd: zapis nieudany", "Informacja: wyeksportowano", "koniec" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
