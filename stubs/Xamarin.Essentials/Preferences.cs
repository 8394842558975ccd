// Stand-in for Xamarin.Essentials (not served here): preferences kept in preferences.json in the
// data folder, so they last from one run to the next.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object fileLock = new object();

        static string FilePath => Path.Combine(DeviceStandIn.DataFolder, "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return Read(key, defaultValue);
        }

        public static int Get(string key, int defaultValue)
        {
            return Read(key, defaultValue);
        }

        /// <summary>
        /// Setting null removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            Write(key, value == null ? null : new JValue(value));
        }

        public static void Set(string key, int value)
        {
            Write(key, new JValue(value));
        }

        /// <summary>
        /// The stored value, or defaultValue when the key is missing or holds another type.
        /// </summary>
        static T Read<T>(string key, T defaultValue)
        {
            lock (fileLock)
            {
                var value = Load()[key];
                if (value == null || value.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                try
                {
                    return value.ToObject<T>();
                }
                catch (System.Exception)
                {
                    return defaultValue;
                }
            }
        }

        static void Write(string key, JToken value)
        {
            lock (fileLock)
            {
                var all = Load();
                if (value == null)
                {
                    all.Remove(key);
                }
                else
                {
                    all[key] = value;
                }
                Directory.CreateDirectory(DeviceStandIn.DataFolder);
                File.WriteAllText(FilePath, all.ToString());
            }
        }

        static JObject Load()
        {
            return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
        }
    }
}
