/*
 * Contract for writing typed messages, with the log file path given through SetLogFilePath.
 */
using PrilaDex.Common.Interfaces;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    public interface IWorkResultsLogger
    {
        void SetLogFilePath(string logFilePath);

        void Log(MessageType messageType, string message);
    }
}
