/*
 * Holds process-wide JPK_V7 parameters decoded from the single command-line argument; Initialize
 * must run before Parameters is read, otherwise Parameters is null.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using System;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class JPK_V7ParametersService
    {
        public static JPK_V7Parameters Parameters { get; internal set; }

        public static void Initialize()
        {
            try
            {
                var args = Environment.GetCommandLineArgs();
                // GetCommandLineArgs puts the program path at index 0, so exactly one user
                // argument is expected.
                if (args.Length != 2)
                {
                    throw new Exception("Błędne parametry wywołania.");
                }

                Parameters = new JPK_V7Parameters();
                Parameters.DecodeFromString(args[1]);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
