// Stand-in for Plugin.BLE (not served here): the radio's contracts with the members BluetoothService calls.
// The radio behind them is SimulatedBluetoothLE, whose sensors are simulated (SimulatedSensor).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;

namespace Plugin.BLE.Abstractions.Contracts
{
   public enum BluetoothState
   {
      Unknown,
      Unavailable,
      On,
      Off
   }

   public interface IBluetoothLE
   {
      BluetoothState State { get; }
      IAdapter Adapter { get; }
      event EventHandler<BluetoothStateChangedArgs> StateChanged;
   }

   public interface IAdapter
   {
      /// <summary>How long one StartScanningForDevicesAsync runs, in milliseconds.</summary>
      int ScanTimeout { get; set; }
      event EventHandler<DeviceEventArgs> DeviceAdvertised;
      event EventHandler<DeviceEventArgs> DeviceConnectionLost;
      Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);
      /// <summary>Throws DeviceConnectionException when the device refuses the link or its pairing PIN.</summary>
      Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters, CancellationToken cancellationToken = default);
      Task DisconnectDeviceAsync(IDevice device);
   }

   public interface IDevice
   {
      Guid Id { get; }
      string Name { get; }
      int Rssi { get; }
      IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
      Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
      Task<bool> UpdateRssiAsync();
   }

   public interface IService
   {
      Task<ICharacteristic> GetCharacteristicAsync(Guid id);
   }

   public interface ICharacteristic
   {
      byte[] Value { get; }
      event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
      Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
      Task StartUpdatesAsync(CancellationToken cancellationToken = default);
      Task StopUpdatesAsync(CancellationToken cancellationToken = default);
   }
}

namespace Plugin.BLE.Abstractions
{
   using Plugin.BLE.Abstractions.Contracts;

   public enum AdvertisementRecordType
   {
      CompleteLocalName = 0x09,
      ManufacturerSpecificData = 0xFF
   }

   public class AdvertisementRecord
   {
      public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
      {
         Type = type;
         Data = data;
      }

      public AdvertisementRecordType Type { get; }
      public byte[] Data { get; }
   }

   public class ConnectParameters
   {
      public ConnectParameters(string pin = null)
      {
         Pin = pin;
      }

      /// <summary>The PIN given when the device asks for pairing.</summary>
      public string Pin { get; }
   }

   public class DeviceConnectionException : Exception
   {
      public DeviceConnectionException(string message) : base(message) { }
   }

   public class BluetoothStateChangedArgs : EventArgs
   {
      public BluetoothStateChangedArgs(BluetoothState newState) { NewState = newState; }
      public BluetoothState NewState { get; }
   }

   public class DeviceEventArgs : EventArgs
   {
      public DeviceEventArgs(IDevice device) { Device = device; }
      public IDevice Device { get; }
   }

   public class CharacteristicUpdatedEventArgs : EventArgs
   {
      public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) { Characteristic = characteristic; }
      public ICharacteristic Characteristic { get; }
   }
}

namespace Plugin.BLE
{
   using Plugin.BLE.Abstractions.Contracts;

   public static class CrossBluetoothLE
   {
      static readonly Lazy<IBluetoothLE> _current = new Lazy<IBluetoothLE>(() => new Simulation.SimulatedBluetoothLE());

      public static IBluetoothLE Current => _current.Value;
   }
}
