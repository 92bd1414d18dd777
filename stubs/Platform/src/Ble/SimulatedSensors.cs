// Stand-in for the sensors around the phone (no radio or sensor here): the simulated sensors of
// SimulatedSensor, read once from a JSON file: the one the environment variable DRAMETO_SENSORS names, else
// the default stubs/sensors.json that the build copies beside this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.BLE.Simulation
{
   public static class SimulatedSensors
   {
      const string EnvironmentVariable = "DRAMETO_SENSORS";

      static readonly Lazy<SensorsFile> _file = new Lazy<SensorsFile>(Load);

      /// <summary>The file the sensors came from.</summary>
      static string FilePath
      {
         get
         {
            string path = Environment.GetEnvironmentVariable(EnvironmentVariable);
            return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "sensors.json") : path;
         }
      }

      public static IReadOnlyList<SimulatedSensor> All => _file.Value.Sensors;

      /// <summary>The state of the phone's Bluetooth as the file sets it (On unless it says otherwise).</summary>
      internal static string BluetoothState => _file.Value.BluetoothState;

      static SensorsFile Load()
      {
         var file = JsonConvert.DeserializeObject<SensorsFile>(File.ReadAllText(FilePath)) ?? new SensorsFile();
         foreach (var sensor in file.Sensors)
            sensor.Start();
         return file;
      }

      class SensorsFile
      {
         public string BluetoothState = "On";
         public List<SimulatedSensor> Sensors = new List<SimulatedSensor>();
      }
   }
}
