/*
 * Contract that reads or saves the whole send settings object in one call.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    public interface IJpkSettingsService
    {
        SendJpkSettings ReadSettings();

        void SaveSettings(SendJpkSettings value);
    }
}
