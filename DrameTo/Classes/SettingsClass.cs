/*
 * Keeps the app's settings in Plugin.Settings storage, with simple values under their getter's
 * name and objects as JSON under their type's name. The per-sensor dictionary is read on first use
 * and then cached, so every caller shares one instance that saves change and write back whole.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using XamarinLibraryTkls;

namespace DrameTo.Classes
{
    /// <summary>
    /// The app's stored settings (Plugin.Settings); objects are kept as JSON. Getters never return
    /// null: what was never saved comes back with its default.
    /// </summary>
    public static class SettingsClass
    {
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Null until the first read; afterwards the same instance goes to every caller.
        /// </summary>
        private static Dictionary<string, IndividualSensorSettings> _allIndividualSensorSettings;

        /// <summary>
        /// Every sensor saved so far, by its name. BluetoothService keeps this dictionary and
        /// reads the passwords, PINs and vehicle numbers from it, so saving updates it in place.
        /// </summary>
        public static IDictionary<string, IndividualSensorSettings> GetIndividualSensorSettings()
        {
            // Storage is read only here, once; later calls return the cached dictionary without
            // reading it again.
            if (_allIndividualSensorSettings == null)
                _allIndividualSensorSettings = GetObject<Dictionary<string, IndividualSensorSettings>>(nameof(IndividualSensorSettings));
            return _allIndividualSensorSettings;
        }

        public static IndividualSensorSettings GetIndividualSensorSettings(string nameLLS)
        {
            // A null name is looked up as the empty key, as saving stores it; an unknown name gets
            // a new default object that is not added, so changes to it stay unsaved.
            return GetIndividualSensorSettings().TryGetValue(nameLLS ?? string.Empty, out var settings) ? settings : new IndividualSensorSettings();
        }

        public static void SaveIndividualSensorSettings(string nameLLS, IndividualSensorSettings individualSensorSettings)
        {
            // Going through the getter loads the cache first, so the following write stores every
            // known sensor and not only this one.
            GetIndividualSensorSettings()[nameLLS ?? string.Empty] = individualSensorSettings;
            SaveObject(nameof(IndividualSensorSettings), _allIndividualSensorSettings);
        }

        /// <summary>
        /// Each key is the getter's name via nameof, shared with the matching save method; renaming
        /// a getter leaves its old value under the old key. Brightness control defaults to on.
        /// </summary>
        public static bool GetScreenBrightControl() => AppSettings.GetValueOrDefault(nameof(GetScreenBrightControl), true);
        public static void SaveScreenBrightControl(bool value) => AppSettings.AddOrUpdateValue(nameof(GetScreenBrightControl), value);

        /// <summary>
        /// Default tag 0 is SoundManager's first beep; -1 turns the sound off.
        /// </summary>
        public static int GetSoundAddRowManualTare() => AppSettings.GetValueOrDefault(nameof(GetSoundAddRowManualTare), 0);
        public static void SaveSoundAddRowManualTare(int tag) => AppSettings.AddOrUpdateValue(nameof(GetSoundAddRowManualTare), tag);

        public static int GetSoundFinishAutoTare() => AppSettings.GetValueOrDefault(nameof(GetSoundFinishAutoTare), 0);
        public static void SaveSoundFinishAutoTare(int tag) => AppSettings.AddOrUpdateValue(nameof(GetSoundFinishAutoTare), tag);

        public static bool GetCheckBatteryOptimization() => AppSettings.GetValueOrDefault(nameof(GetCheckBatteryOptimization), true);
        public static void SetCheckBatteryOptimization(bool value) => AppSettings.AddOrUpdateValue(nameof(GetCheckBatteryOptimization), value);

        public static string GetEMailTareTable() => AppSettings.GetValueOrDefault(nameof(GetEMailTareTable), string.Empty);
        public static void SaveEMailTareTable(string email) => AppSettings.AddOrUpdateValue(nameof(GetEMailTareTable), email ?? string.Empty);

        public static AutoTareParam GetAutoTareParam() => GetObject<AutoTareParam>(nameof(AutoTareParam));
        public static void SaveAutoTareParam(AutoTareParam param) => SaveObject(nameof(AutoTareParam), param);

        public static ManualTareParam GetManualTareParam() => GetObject<ManualTareParam>(nameof(ManualTareParam));
        public static void SaveManualTareParam(ManualTareParam param) => SaveObject(nameof(ManualTareParam), param);

        public static ManualTareBackup GetManualTareBackup() => GetObject<ManualTareBackup>(nameof(ManualTareBackup));
        public static void SaveManualTareBackup(ManualTareBackup backup) => SaveObject(nameof(ManualTareBackup), backup);

        /// <summary>
        /// T needs a parameterless constructor: a missing key, empty text or the JSON literal null
        /// all give new T(), so a never-saved AutoTareParam comes back with its defaults.
        /// </summary>
        private static T GetObject<T>(string key) where T : new()
        {
            string json = AppSettings.GetValueOrDefault(key, string.Empty);
            return string.IsNullOrEmpty(json) ? new T() : JsonConvert.DeserializeObject<T>(json) ?? new T();
        }

        private static void SaveObject(string key, object value)
        {
            AppSettings.AddOrUpdateValue(key, JsonConvert.SerializeObject(value));
        }
    }
}
