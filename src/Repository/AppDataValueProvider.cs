using System;
using System.IO;

namespace BrandedSetup.Repository
{
    /// <summary>
    /// Keeps each key as a file of that name in a BrandedSetup folder under the user's
    /// ApplicationData folder.
    /// </summary>
    public class AppDataValueProvider : IValueProvider
    {
        private static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrandedSetup");

        public void Save(string key, string value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, key), value);
        }

        public string Load(string key)
        {
            var path = Path.Combine(Folder, key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
