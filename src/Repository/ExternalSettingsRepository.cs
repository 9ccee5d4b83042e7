/*
 * Stores an ExternalSettings object as three string values through the IValueProvider passed to
 * the constructor, and rebuilds one from the same three keys. Save and Load share the key
 * constants, so each property is read back from the key it was written under.
 */
namespace BrandedSetup.Repository
{

    public class ExternalSettingsRepository
    {


        public IValueProvider ValueProvider { get; private set; }

        public ExternalSettingsRepository(IValueProvider valueProvider)
        {
            ValueProvider = valueProvider;
        }

        /// <summary>
        /// Save and Load both use these key names; renaming one leaves values already stored under
        /// the old name unread.
        /// </summary>
        public const string CAMPAIGN_NAME_KEY = "Campaign";
        public const string PARTNER_ID_KEY = "PartnerId";
        public const string LOCALE_KEY = "Locale";

        public void Save(ExternalSettings externalSettings)
        {
            ValueProvider.Save(CAMPAIGN_NAME_KEY, externalSettings.CampaignName);
            ValueProvider.Save(LOCALE_KEY, externalSettings.Locale);
            ValueProvider.Save(PARTNER_ID_KEY, externalSettings.PartnerId);
        }

        public ExternalSettings Load()
        {
            var externalSettings = new ExternalSettings
            {
                CampaignName = ValueProvider.Load(CAMPAIGN_NAME_KEY),
                Locale = ValueProvider.Load(LOCALE_KEY),
                PartnerId = ValueProvider.Load(PARTNER_ID_KEY),
            };
            return externalSettings;
        }
    }

}
