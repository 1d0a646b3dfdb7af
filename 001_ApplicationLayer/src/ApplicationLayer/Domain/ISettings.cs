/*
 * Declares the contracts for locating application folders and for storing named settings. The
 * repository stores string values and the service stores MemoryStream contents; both can remove an
 * entry, test whether it exists and report when it was last modified. IArchivalPathSettings
 * exposes an editable archival path list and a Save method to persist it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public interface IApplicationFolders
    {
        string GetApplicationDataSpecialFolder(Environment.SpecialFolder specialFolder);
        String ApplicationFolderPart { get; }
        String WindowsUserApplicationDataFolder { get; }
        String ApplicationExeFolder { get; }
    }

    public interface ISettingsRepository
    {
        void SaveSettings(string name, string value);
        void ReadSettings(string name, out string value);
        void RemoveSettings(string name);
        bool IsExist(string name);
        DateTime LastModified(string name);
    }

    public interface ISettingsService
    {
        void SaveSettings(string name, MemoryStream stream);
        void ReadSettings(string name, out MemoryStream stream);
        void RemoveSettings(string name);
        bool IsExist(string name);
        DateTime LastModified(string name);
    }

    public interface IArchivalPathSettings
    {
        List<ArchivalPath> ArchivalPathList { get; set; }
        bool Save();
    }

}
