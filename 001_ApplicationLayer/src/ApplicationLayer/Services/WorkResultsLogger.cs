/*
 * Appends one line per message to a text file, adding a Polish label that depends on the message
 * type. SetLogFilePath must be called before Log, because Log writes to whatever path is stored.
 */
using System;
using System.IO;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Interface;

namespace PrilaDex.JPK.ApplicationLayer.Services
{
    public class WorkResultsLogger : IWorkResultsLogger
    {
        private string _logFilePath;

        public void SetLogFilePath(string logFilePath)
        {
            _logFilePath = logFilePath;
        }

        public void Log(MessageType messageType, string message)
        {
            var prefix = GetTypePrefix(messageType);
            // Opens and closes the file on each call, creating the file if it does not exist; a
            // path that was never set makes AppendAllText throw.
            File.AppendAllText(_logFilePath, prefix + message + Environment.NewLine);
        }

        private static string GetTypePrefix(MessageType messageType)
        {
            string prefix;
            switch (messageType)
            {
                case MessageType.Warning:
                    prefix = "Ostrzeżenie: ";
                    break;
                case MessageType.Error:
                    prefix = "Błąd: ";
                    break;
                case MessageType.Info:
                    prefix = "Informacja: ";
                    break;
                // Message types without a label are written with no prefix.
                default:
                    prefix = "";
                    break;
            }

            return prefix;
        }
    }
}
