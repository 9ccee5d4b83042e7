namespace BrandedSetup.Repository
{
    /// <summary>
    /// A store of string values by key. Load of a key that was never saved returns null.
    /// </summary>
    public interface IValueProvider
    {
        void Save(string key, string value);
        string Load(string key);
    }
}
