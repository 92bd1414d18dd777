using System;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.Events;

namespace XamarinLibraryTkls
{
   /// <summary>
   /// Firmware update over Bluetooth: the image is announced to the sensor's bootloader, which answers through
   /// UpdateLoadFw with the offset of the piece it wants next; each SendPieceFw is answered the same way until
   /// the offset reaches the image length (the bootloader has checked the CRC-32), then ResetDevice restarts
   /// the sensor into the new firmware, and the connection comes back on its own.
   /// </summary>
   public static partial class BluetoothService
   {
      public static void SendReleaseFw(BaseDeviceBle device, string version, int length, uint crc, uint time)
      {
         SendLoadFw(device, RequestLoadFw.Announce(RequestLoadFw.CMD_FW_RELEASE, version, length, crc, time));
      }

      public static void SendBetaFw(BaseDeviceBle device, string version, int length, uint crc, uint time)
      {
         SendLoadFw(device, RequestLoadFw.Announce(RequestLoadFw.CMD_FW_BETA, version, length, crc, time));
      }

      /// <summary>Sends the piece of image at offset with the command (mode) the bootloader asked for.</summary>
      public static void SendPieceFw(BaseDeviceBle device, byte mode, string version, int offset, byte[] image)
      {
         SendLoadFw(device, RequestLoadFw.Piece(mode, version, offset, image));
      }

      /// <summary>Restarts the sensor; it drops the link, which is taken up again.</summary>
      public static void ResetDevice(BaseDeviceBle device)
      {
         GetConnection(device)?.Send(RequestLoadFw.Reset(), answer => { });
      }

      static void SendLoadFw(BaseDeviceBle device, byte[] frame)
      {
         ConnectionBle connection = GetConnection(device);
         connection?.Send(frame, answer =>
         {
            if (answer == null)
            {
               Error($"{device.NameLLS}: no answer of the bootloader");
               return;
            }
            connection.Manager.OnUpdateLoadFw(new UpdateLoadFwEventArgs(LoadFwToDeviceResult.ParsResult(answer, 8)));
         });
      }
   }
}
