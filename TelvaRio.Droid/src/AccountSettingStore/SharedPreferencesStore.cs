/*
 * Persists settings as JSON strings in the app's default shared preferences. SaveSetting
 * serializes any value with Json.NET, ReadSetting turns the stored text back into the requested
 * type, and RemoveSetting and Exists work on the same keys. Each call fetches the preferences
 * object anew. Writes go through Apply, which updates the in-memory values at once and writes to
 * disk in the background.
 */
using System;
using System.Net;
using Android.App;
using Android.Content;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Adaptor.Extensions;
using Android.Preferences;
using Newtonsoft.Json;

namespace TelvaRio.Droid.AccountSettingStore
{
    public class SharedPreferencesStore : ISettingStore
    {
        private static ISharedPreferences SharedPreferences =>
            PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        /// <summary>
        /// Only opens an editor when the key is present, so removing a missing key writes nothing.
        /// </summary>
        public void RemoveSetting(string key)
        {
            if (SharedPreferences.Contains(key))
            {
                var editor = SharedPreferences.Edit();
                editor.Remove(key);
                editor.Apply();
            }
        }

        public T ReadSetting<T>(string key)
        {
            if (SharedPreferences.Contains(key))
            {
                var json = SharedPreferences.GetString(key, string.Empty);
                // A CookieCollection is stored as a JSON array of Cookie objects, so it is read
                // back as an array and each cookie is added to a new collection.
                if (typeof(T) == typeof(CookieCollection))
                {
                    var cookies = JsonConvert.DeserializeObject<Cookie[]>(json);
                    var collection = new CookieCollection();
                    cookies.ForEach(collection.Add);
                    return (T)Convert.ChangeType(collection, typeof(T));
                }
                return JsonConvert.DeserializeObject<T>(json);
            }
            // A missing key gives null for reference types and zero or false for value types.
            return default(T);
        }

        public void SaveSetting<T>(string key, T setting)
        {
            var editor = SharedPreferences.Edit();
            var json = JsonConvert.SerializeObject(setting);
            editor.PutString(key, json);
            editor.Apply();
        }

        public bool Exists(string key)
        {
            return SharedPreferences.Contains(key);
        }
    }
}
