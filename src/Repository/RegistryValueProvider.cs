/*
 * Stores each setting as a string value under one per-user registry key, and creates that key on
 * the first save.
 */
using Microsoft.Win32;

namespace BrandedSetup.Repository
{
    /// <summary>
    /// Keeps each key as a value under HKEY_CURRENT_USER\Software\BrandedSetup.
    /// </summary>
    public class RegistryValueProvider : IValueProvider
    {
        private const string SubKey = @"Software\BrandedSetup";

        public void Save(string key, string value)
        {
            using (var registryKey = Registry.CurrentUser.CreateSubKey(SubKey))
            {
                registryKey.SetValue(key, value);
            }
        }

        public string Load(string key)
        {
            using (var registryKey = Registry.CurrentUser.OpenSubKey(SubKey))
            {
                // OpenSubKey gives null when nothing was ever saved, and GetValue gives null for a
                // missing value, so Load returns null in both cases as IValueProvider requires.
                return registryKey == null ? null : (string)registryKey.GetValue(key);
            }
        }
    }
}
