/*
 * Checks that the wizard's translation keys resolve to real texts from the BrandedSetup.Strings
 * resources.
 */
using System.Resources;
using BrandedSetup.Repository;
using TranslationByMarkupExtension;
using Xunit;

namespace BrandedSetup.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// Every key the wizard names has a text in Strings.resx, handed over as App does it.
        /// </summary>
        [Fact]
        public void EveryWizardKeyTranslatesToItsText()
        {
            // ExternalSettings serves only to name the assembly that holds BrandedSetup.Strings.
            TranslationManager.Instance.ResourceManager = new ResourceManager("BrandedSetup.Strings", typeof(ExternalSettings).Assembly);
            var keys = new[]
            {
                "Installer_NextButton_Next", "Installer_NextButton_Install", "Installer_NextButton_Finish",
                "Installer_NextButton_Close", "Installer_Error_CouldNotSetCampaignDetails",
                "Installer_Error_DownloadFailed", "Installer_Error_ManifestRetrievalFailed",
            };
            foreach (var key in keys)
            {
                var text = TranslationManager.Instance.Translate(key).ToString();
                Assert.False(string.IsNullOrEmpty(text), key);
                // Translate returns the key itself when it finds no text, so equality would mean
                // the text is missing.
                Assert.NotEqual(key, text);
            }
        }
    }
}
