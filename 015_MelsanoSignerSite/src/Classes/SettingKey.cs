namespace Melsano.Signer.Site.Classes
{
    /// <summary>
    /// Key of a row in the Settings table with the value type it is read as and the value used when
    /// no row (or a null value) is stored.
    /// </summary>
    public class SettingKey<T>
    {
        public SettingKey(string key, T defaultValue = default)
        {
            Key = key;
            DefaultValue = defaultValue;
        }

        public string Key { get; }

        public T DefaultValue { get; }
    }
}
