namespace BrandedSetup.Repository
{
    /// <summary>
    /// The three campaign settings that the setup saves for the installed application.
    /// </summary>
    public class ExternalSettings
    {
        public string CampaignName { get; set; }
        public string Locale { get; set; }
        public string PartnerId { get; set; }
    }
}
