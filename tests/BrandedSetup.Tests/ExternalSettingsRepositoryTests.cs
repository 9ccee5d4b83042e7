/*
 * Round-trips the build's default campaign settings through ExternalSettingsRepository over each
 * store, reading them back with new provider and repository instances so the values must come from
 * the store itself.
 */
using System;
using BrandedSetup.Repository;
using Xunit;

namespace BrandedSetup.Tests
{
    /// <summary>
    /// The Install step's save of the campaign settings, as InstallerViewModel does it: AppData
    /// first, the registry as the fallback.
    /// </summary>
    public class ExternalSettingsRepositoryTests
    {
        [Theory]
        [InlineData(typeof(AppDataValueProvider))]
        [InlineData(typeof(RegistryValueProvider))]
        public void SavedSettingsLoadBackThroughANewRepository(Type providerType)
        {
            // The values come from the test program's appSettings; the asserts below fail unless
            // all three are non-empty.
            var externalSettings = DefaultExternalSettingsFactory.Create();
            new ExternalSettingsRepository((IValueProvider)Activator.CreateInstance(providerType)).Save(externalSettings);

            // This second instance shares nothing with the one that saved.
            var provider = (IValueProvider)Activator.CreateInstance(providerType);
            var loaded = new ExternalSettingsRepository(provider).Load();

            Assert.False(string.IsNullOrEmpty(externalSettings.CampaignName));
            Assert.False(string.IsNullOrEmpty(externalSettings.Locale));
            Assert.False(string.IsNullOrEmpty(externalSettings.PartnerId));
            Assert.Equal(externalSettings.CampaignName, loaded.CampaignName);
            Assert.Equal(externalSettings.Locale, loaded.Locale);
            Assert.Equal(externalSettings.PartnerId, loaded.PartnerId);
            // A random key that was never saved must load as null.
            Assert.Null(provider.Load("NeverSaved" + Guid.NewGuid().ToString("N")));
        }
    }
}
