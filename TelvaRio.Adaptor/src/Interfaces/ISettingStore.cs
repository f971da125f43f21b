/*
 * Typed key-value store for settings; Exists lets callers check a key before reading it.
 */
namespace TelvaRio.Adaptor.Interfaces
{
    public interface ISettingStore
    {
        void RemoveSetting(string key);
        T ReadSetting<T>(string key);
        void SaveSetting<T>(string key, T setting);
        bool Exists(string key);
    }
}
