/*
 * Presents the JPK settings as an archival path list. The constructor reads the settings once, and
 * the list property reads and replaces the list on that snapshot. Save writes the whole snapshot
 * back through the settings service and always returns true.
 */
using System.Collections.Generic;
using PrilaDex.JPK.ApplicationLayer.Interface;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkArchivalPathSettings : IArchivalPathSettings
    {
        private IJpkSettingsService jpkSettingsService;
        private SendJpkSettings settings;
        public JpkArchivalPathSettings(IJpkSettingsService jpkSettingsService)
        {
            this.jpkSettingsService = jpkSettingsService;
            settings = jpkSettingsService.ReadSettings();
        }
        public List<ArchivalPath> ArchivalPathList { get => settings.DocumentsPathsArchivalList; set => settings.DocumentsPathsArchivalList = value; }

        public bool Save()
        {
            jpkSettingsService.SaveSettings(settings);
            return true;
        }
    }
}
