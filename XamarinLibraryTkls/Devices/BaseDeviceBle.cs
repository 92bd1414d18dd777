using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TklsConsts;

namespace XamarinLibraryTkls.Devices
{
   /// <summary>
   /// A sensor found by the scan, with what it advertises. The list rows bind its properties; a change of the
   /// state their icons show replaces the item in the list (BluetoothService), the readings change in place.
   /// </summary>
   public class BaseDeviceBle : INotifyPropertyChanged
   {
      string _strVehicleNumber;

      public event PropertyChangedEventHandler PropertyChanged;

      public string NameLLS { get; internal set; }

      public string StrVehicleNumber
      {
         get { return _strVehicleNumber; }
         internal set { SetProperty(ref _strVehicleNumber, value); }
      }

      public bool IsConnectable { get; internal set; }

      /// <summary>The sensor's error code, 0 when it has none.</summary>
      public sbyte Error { get; internal set; }

      /// <summary>The family the sensor advertises.</summary>
      public TypePrefixFw TypeDeviceBle { get; internal set; }

      public int SerialNumberLLS { get; internal set; }

      /// <summary>The advertised firmware number (major*100+minor).</summary>
      internal int NumberFw { get; set; }

      internal DateTime LastSeen { get; set; }

      /// <summary>Moves the sensor to the top of the list.</summary>
      public void ActionUpList()
      {
         BluetoothService.MoveToTop(this);
      }

      /// <summary>Whether the other advertisement of this sensor shows the same state on the row's icons.</summary>
      internal virtual bool SameIcons(BaseDeviceBle other)
      {
         return other.GetType() == GetType() && other.Error == Error && other.IsConnectable == IsConnectable;
      }

      /// <summary>Takes the readings of a newer advertisement of this sensor.</summary>
      internal virtual void UpdateFrom(BaseDeviceBle other)
      {
         LastSeen = other.LastSeen;
         NumberFw = other.NumberFw;
      }

      protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
      {
         if (!Equals(field, value))
         {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
         }
      }
   }
}
