// Stand-in for Plugin.Settings (Xam.Plugins.Settings, not served here): key/value settings kept in the JSON file
// settings.json under Platform.AppDataPath.Root, read on first use and written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Plugin.Settings.Abstractions
{
   public interface ISettings
   {
      string GetValueOrDefault(string key, string defaultValue);
      bool GetValueOrDefault(string key, bool defaultValue);
      int GetValueOrDefault(string key, int defaultValue);
      bool AddOrUpdateValue(string key, string value);
      bool AddOrUpdateValue(string key, bool value);
      bool AddOrUpdateValue(string key, int value);
      void Remove(string key);
      bool Contains(string key);
   }
}

namespace Plugin.Settings
{
   using Plugin.Settings.Abstractions;

   public static class CrossSettings
   {
      public static ISettings Current { get; } = new JsonFileSettings();

      class JsonFileSettings : ISettings
      {
         readonly object _lock = new object();
         Dictionary<string, JToken> _values;

         static string FilePath => Path.Combine(Platform.AppDataPath.Root, "settings.json");

         Dictionary<string, JToken> Values
         {
            get
            {
               if (_values == null)
                  _values = File.Exists(FilePath)
                     ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath))
                     : new Dictionary<string, JToken>();
               return _values;
            }
         }

         T Get<T>(string key, T defaultValue)
         {
            lock (_lock)
               return Values.TryGetValue(key, out var token) && token.Type != JTokenType.Null ? token.ToObject<T>() : defaultValue;
         }

         bool Set<T>(string key, T value)
         {
            lock (_lock)
            {
               Values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
               Save();
               return true;
            }
         }

         void Save()
         {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
         }

         public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
         public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
         public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);
         public bool AddOrUpdateValue(string key, string value) => Set(key, value);
         public bool AddOrUpdateValue(string key, bool value) => Set(key, value);
         public bool AddOrUpdateValue(string key, int value) => Set(key, value);

         public void Remove(string key)
         {
            lock (_lock)
            {
               if (Values.Remove(key))
                  Save();
            }
         }

         public bool Contains(string key)
         {
            lock (_lock)
               return Values.ContainsKey(key);
         }
      }
   }
}
