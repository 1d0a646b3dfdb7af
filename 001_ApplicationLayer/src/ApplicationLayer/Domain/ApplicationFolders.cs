/*
 * Builds the folder paths the application uses. A per-user data folder is formed by joining a
 * chosen special folder with a fixed two-level subfolder, and the executable folder is the base
 * directory of the current application domain.
 */
using System;
using System.IO;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ApplicationFolders : IApplicationFolders
    {
        public string GetApplicationDataSpecialFolder(Environment.SpecialFolder specialFolder)
        {
            return Path.Combine(Environment.GetFolderPath(specialFolder), ApplicationFolderPart);
        }

        public String ApplicationFolderPart { get { return Path.Combine("Sage", "Jpk"); } }

        public String WindowsUserApplicationDataFolder { get { return GetApplicationDataSpecialFolder(Environment.SpecialFolder.ApplicationData); } }

        public String ApplicationExeFolder { get { return AppDomain.CurrentDomain.BaseDirectory; } }
    }
}
