using System.Configuration;

namespace BrandedSetup.Repository
{
    /// <summary>
    /// The campaign settings this build of the setup carries, read from the program's appSettings
    /// under the key names that ExternalSettingsRepository saves them with.
    /// </summary>
    public static class DefaultExternalSettingsFactory
    {
        public static ExternalSettings Create()
        {
            var appSettings = ConfigurationManager.AppSettings;
            return new ExternalSettings
            {
                CampaignName = appSettings[ExternalSettingsRepository.CAMPAIGN_NAME_KEY],
                Locale = appSettings[ExternalSettingsRepository.LOCALE_KEY],
                PartnerId = appSettings[ExternalSettingsRepository.PARTNER_ID_KEY],
            };
        }
    }
}
