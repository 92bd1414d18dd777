using System;
using System.Threading;
using System.Threading.Tasks;
using DrameTo.Tests.Ble;
using FrimwareTools.Server;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTkls.ClassesSender;
using XamarinLibraryTkls.Devices;

namespace DrameTo.Tests.Firmware
{
   /// <summary>
   /// A simulated LSWL flashed with an image LoaderFw downloads from the firmware server but announced with a wrong
   /// CRC, driven as UpdateFwPage drives it: announce, a piece for each offset the bootloader asks for, reset,
   /// reconnect.
   /// </summary>
   [Collection("Ble")]
   public class FlashSensorTests : IDisposable
   {
      readonly BleFixture _ble;

      public FlashSensorTests(BleFixture ble) => _ble = ble;

      public void Dispose() => BleFixture.OnUi(() => BluetoothService.DisconnectAllDevices());

      [Fact]
      public async Task AWrongCrcEndsInALoaderErrorAndTheOldFirmware()
      {
         var (device, config) = _ble.Connect("LSWL-300452");
         ResultCheckFw beta = (await new LoaderFw().CheckFw(config.GetStringNumberFW(), CancellationToken.None)).BetaFw;
         ResultLoadFw image = await new LoaderFw().LoadFw(TypeComand.REQUEST_FW_BETA, beta, CancellationToken.None);

         Assert.Equal(ELoaderCmd.RspCrcErr, Flash(device, beta, image.ArrayFw, beta.CrcFw ^ 1).ELoaderCmd);
         Assert.Equal(config.numberFW, Restart(device).numberFW);
      }

      /// <summary>Announces the beta image and sends each piece asked for; returns the first answer that asks for none.</summary>
      static LoadFwToDeviceResult Flash(BaseDeviceBle device, ResultCheckFw fw, byte[] image, uint crc) =>
         BleFixture.Wait<LoadFwToDeviceResult>(done =>
         {
            BluetoothService.GetManagerConnectEvent(device).UpdateLoadFw += (s, e) =>
            {
               LoadFwToDeviceResult result = e.LoadFwResult;
               if (result.ELoaderCmd == ELoaderCmd.RspSuccess && result.OffsetStepFw < image.Length)
                  BluetoothService.SendPieceFw(device, result.ModeReadWrite, fw.VersionFw, result.OffsetStepFw, image);
               else
                  done(result);
            };
            BluetoothService.SendBetaFw(device, fw.VersionFw, fw.LenghtFw, crc, fw.TimeT);
         });

      /// <summary>Resets the sensor and returns the configuration read once it is connected again.</summary>
      static TklsConsts.DeviceBaseParam Restart(BaseDeviceBle device) => BleFixture.Wait<TklsConsts.DeviceBaseParam>(done =>
      {
         BluetoothService.GetManagerConnectEvent(device).UpdateFormConfig += (s, e) =>
         {
            if (e.IsConnect)
               done(e.DeviceBaseParam);
         };
         BluetoothService.ResetDevice(device);
      });
   }
}
