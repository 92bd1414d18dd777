/*
 * Drives BluetoothService through BleFixture against simulated sensors of four families: scanning,
 * connecting, reading, writing with a password and reading back. Each test gets its sensor from
 * the fixture by advertised name. Tests that write first register a restore action from
 * BleFixture.Keep. Dispose disconnects every device and then runs those actions in the order they
 * were added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TklsConsts;
using Xunit;
using XamarinLibraryTkls;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;

namespace DrameTo.Tests.Ble
{
   /// <summary>BluetoothService against the default sensors file (stubs/sensors.json); the sensors written to are
   /// put back after each test.</summary>
   [Collection("Ble")]
   public class BluetoothServiceTests : IDisposable
   {
      readonly BleFixture _ble;
      /// <summary>
      /// Filled only by tests that change a sensor; for read-only tests it stays empty, so Dispose
      /// only disconnects.
      /// </summary>
      readonly List<Action> _restore = new List<Action>();

      public BluetoothServiceTests(BleFixture ble)
      {
         _ble = ble;
      }

      public void Dispose()
      {
         // Disconnects on the UI thread before restoring, so the next test starts with no device
         // connected.
         BleFixture.OnUi(() => BluetoothService.DisconnectAllDevices());
         _restore.ForEach(restore => restore());
      }

      [Fact]
      public void ScanListsEachFamilyWithItsAdvertisedReadings()
      {
         // Assert.IsType checks the family's device class and returns the device typed; the three
         // level sensors are DeviceLls and only AMWL is DeviceAngle.
         var tkls = Assert.IsType<DeviceLls>(_ble.WaitFor("TKLS-100234"));
         var agls = Assert.IsType<DeviceLls>(_ble.WaitFor("AGLS-200117"));
         var lswl = Assert.IsType<DeviceLls>(_ble.WaitFor("LSWL-300452"));
         var amwl = Assert.IsType<DeviceAngle>(_ble.WaitFor("AMWL-400089"));

         Assert.Equal(new[] { TypePrefixFw.TKLS, TypePrefixFw.AGLS, TypePrefixFw.LSWL, TypePrefixFw.AMWL },
            new[] { tkls.TypeDeviceBle, agls.TypeDeviceBle, lswl.TypeDeviceBle, amwl.TypeDeviceBle });
         Assert.InRange(int.Parse(tkls.Level), 2000, 3100);
         // Advertised texts carry their units (" Hz" here, " mV" and '°' below), which are
         // stripped before the number is parsed.
         Assert.InRange(int.Parse(tkls.Frequency.Replace(" Hz", "")), 15000, 19000);
         Assert.InRange(int.Parse(lswl.StrBatteryLevel.Replace(" mV", "")), 3440, 3460);
         Assert.InRange(int.Parse(amwl.StrAngle.TrimEnd('°')), 0, 8);
         // The serial equals the digits after the prefix in the advertised name.
         Assert.Equal(100234, tkls.SerialNumberLLS);
         Assert.True(tkls.IsConnectable && !tkls.IsVeryOldFirmware);
         Assert.NotEqual(StatusStabilization.OfStabilization, tkls.LevelStabilization);
      }

      [Fact]
      public void ConnectingReadsTheConfigurationAndTheReadingsAndChecksThePassword()
      {
         var (device, config) = _ble.Connect("TKLS-100234");
         var lls = Assert.IsType<DeviceLlsParam>(config);
         // The first configuration after connecting includes the firmware version block, which is
         // why prefixFW, numberFW and serial below are filled.
         Assert.True(lls.NeedUpdateParsContains((byte)SettingsAddressItem.FirmwareVersion));
         Assert.Equal((TypePrefixFw.TKLS, 160, 100234u), (lls.prefixFW, lls.numberFW, lls.serial));
         Assert.Equal((9000u, 30000u, 1500, 500, 19200u, 4095), (lls.fullTank, lls.emptyTank, lls.freqFullTank, lls.freqEmptyTank, lls.baudRate, (int)lls.rangeOutFull));

         // Readings that follow the configuration are not config requests and carry live
         // frequency, level and temperature.
         var reading = Assert.IsType<DeviceLlsParam>(_ble.NextReading(device));
         Assert.False(reading.IsConfigRequest);
         Assert.InRange(reading.rawFreq, 15000, 19000);
         Assert.InRange(reading.levelTank, 2000, 3100);
         Assert.InRange(reading.temperature, 16, 20);

         // passwordResult: true is passed where the outcome of a password check is asserted;
         // "testtest" is the password the simulated sensors accept, and any other fails.
         Assert.True(_ble.Write(device, DeviceBaseParam.OnlyCheckPass("testtest"), passwordResult: true).IsSuccess);
         Assert.False(_ble.Write(device, DeviceBaseParam.OnlyCheckPass("wrongpas"), passwordResult: true).IsSuccess);
      }

      [Fact]
      public void AChangeIsWrittenAcknowledgedAndReadBackButRefusedWithAWrongPassword()
      {
         // Registered before connecting, so AGLS is put back even if an assertion below fails.
         _restore.Add(BleFixture.Keep("AGLS-200117"));
         var (device, config) = _ble.Connect("AGLS-200117");
         var lls = (DeviceLlsParam)config;
         lls.addr = 7;
         lls.NeedUpdateAdd((byte)ParametersDevice.Addr);
         lls.rangeOutFull = 2000;
         lls.NeedUpdateAdd((byte)ParametersDevice.RangeOutEmpty);

         // The same tagged changes sent with a wrong password are refused, and addr still reads
         // back as 2.
         Assert.False(_ble.Write(device, lls.GetToWrite(true, lls.NeedUpdate, "wrongpas"), passwordResult: true).IsSuccess);
         Assert.Equal(2, ((DeviceLlsParam)_ble.ReadConfig(device)).addr);

         // With the right password the changes land and read back as addr 7, rangeOutFull 2000 and
         // rangeOutEmpty 0.
         Assert.True(_ble.Write(device, lls.GetToWrite(true, lls.NeedUpdate, "testtest")).IsSuccess);
         var read = (DeviceLlsParam)_ble.ReadConfig(device);
         Assert.Equal((7, 2000, 0), ((int)read.addr, (int)read.rangeOutFull, (int)read.rangeOutEmpty));

         // Writing null reports failure through IsSuccess instead of throwing.
         Assert.False(_ble.Write(device, null).IsSuccess);
      }

      [Fact]
      public void BtIdPinOutputModeAndZeroLevelOfAnAngleSensorRoundTrip()
      {
         // Also keeps the two zero-level values, since OnlyWriteLevelZero below changes them.
         _restore.Add(BleFixture.Keep("AMWL-400089", "_zeroRoll", "_zeroTangage"));
         var (device, config) = _ble.Connect("AMWL-400089");
         var angle = Assert.IsType<DeviceAngleParam>(config);
         Assert.Equal((DeviceAngleOutputMode.InclinationRoll, (short)15), (angle.OutputMode1, angle.LevelUp1));
         // Copies into the existing arrays from index 0, keeping the length the sensor gave; the
         // strings read back as "CAR0042" and "4321".
         Encoding.ASCII.GetBytes("CAR0042").CopyTo(angle.arrayBtId, 0);
         angle.NeedUpdateAdd(TKLSConfigConst.PARAM_BLUETOOTH_ID);
         Encoding.ASCII.GetBytes("4321").CopyTo(angle.pin, 0);
         angle.NeedUpdateAdd(TKLSConfigConst.PARAM_BT_PIN);
         angle.OutputMode2 = DeviceAngleOutputMode.Temperature;
         angle.ActiveStateOutput2 = false;
         // One tag covers both OutputMode2 and ActiveStateOutput2; OutputMode1 is untagged and
         // reads back unchanged.
         angle.NeedUpdateAdd(TKAMConfigConst.PARAM_OUTPUT_MODE_2);

         var written = _ble.Write(device, angle.GetToWrite(true, angle.NeedUpdate, "testtest"));
         Assert.True(written.IsSuccess);
         var settings = new IndividualSensorSettings();
         // The written parameter holds a new pin but no new password, so only SetNewPin reports a
         // change and settings.pin becomes "4321".
         Assert.True(settings.SetNewPin(written.LastDeviceBaseParam) && !settings.SetNewPassword(written.LastDeviceBaseParam));
         Assert.Equal("4321", settings.pin);
         var read = (DeviceAngleParam)_ble.ReadConfig(device);
         Assert.Equal(("CAR0042", "4321"), (read.GetStringBtId(), read.GetStringBtPin()));
         Assert.Equal((DeviceAngleOutputMode.InclinationRoll, DeviceAngleOutputMode.Temperature, false),
            (read.OutputMode1, read.OutputMode2, read.ActiveStateOutput2));

         Assert.True(_ble.Write(device, DeviceAngleParam.OnlyWriteLevelZero("testtest")).IsSuccess);
         // After zeroing, the roll of the next reading is within one of zero.
         Assert.InRange(((DeviceAngleParam)_ble.NextReading(device)).Roll, -1, 1);
      }
   }
}
