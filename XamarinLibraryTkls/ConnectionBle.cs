using System;
using System.Collections.Generic;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using TklsConsts;
using Xamarin.Forms;
using XamarinLibraryTkls.Devices;
using XamarinLibraryTkls.DevicesParam;
using XamarinLibraryTkls.Events;

namespace XamarinLibraryTkls
{
   /// <summary>
   /// The link to one sensor and its frame transport; everything here runs on the UI thread. A frame is
   /// [length lo, hi][time, 4 bytes][0x82][command][payload][CRC-8 1-Wire]; it goes out in writes of at most
   /// 20 bytes, and the notifications coming back are joined by the length of each frame. Requests go one at
   /// a time: each waits for the frame of the same command (its answer) or for its timeout, which answers it
   /// with null. Frames nobody asked for are the readings (command 0xF6) or go to OnOtherFrame.
   /// </summary>
   internal class ConnectionBle
   {
      internal static readonly Guid ServiceId = new Guid("5d3a0001-7f4e-4b1c-9a0e-2c5b8d1f6a01");
      internal static readonly Guid WriteId = new Guid("5d3a0002-7f4e-4b1c-9a0e-2c5b8d1f6a01");
      internal static readonly Guid NotifyId = new Guid("5d3a0003-7f4e-4b1c-9a0e-2c5b8d1f6a01");

      internal const int REPLY_TIMEOUT_MS = 3000;
      const int RECONNECT_MS = 2000;
      const int WRITE_SIZE = 20;

      readonly IAdapter _adapter;
      readonly Queue<Request> _queue = new Queue<Request>();
      readonly List<byte> _rx = new List<byte>();
      Request _current;
      IDevice _ble;
      ICharacteristic _write, _notify;
      bool _wanted, _connecting;

      internal ConnectionBle(BaseDeviceBle device, IAdapter adapter)
      {
         Device = device;
         _adapter = adapter;
      }

      /// <summary>The sensor as the page that connected it knows it.</summary>
      internal BaseDeviceBle Device { get; }

      internal ManagerConnectEvent Manager { get; } = new ManagerConnectEvent();

      /// <summary>Told of the link (null parameter), of each reading and of each configuration read.</summary>
      internal Action<bool, DeviceBaseParam> InitForm { get; set; }

      internal bool IsConnected { get; private set; }

      /// <summary>Connects, and keeps connecting again after a loss, until Stop. InitForm hears at once that the
      /// link is not up yet.</summary>
      internal void Start()
      {
         _wanted = true;
         if (!IsConnected)
         {
            InitForm?.Invoke(false, null);
         }
         if (!IsConnected && !_connecting)
         {
            Connect();
         }
      }

      internal void Stop()
      {
         _wanted = false;
         InitForm = null;
         _queue.Clear();
         _current = null;
         if (IsConnected)
         {
            IsConnected = false;
            _notify.ValueUpdated -= OnValueUpdated;
            _ = _adapter.DisconnectDeviceAsync(_ble);
         }
      }

      async void Connect()
      {
         _connecting = true;
         try
         {
            IDevice ble = BluetoothService.FindBleDevice(Device.NameLLS) ?? throw new InvalidOperationException("not found");
            await _adapter.ConnectToDeviceAsync(ble, new ConnectParameters(BluetoothService.GetPin(Device.NameLLS)));
            IService service = await ble.GetServiceAsync(ServiceId) ?? throw new InvalidOperationException("no sensor service");
            ICharacteristic write = await service.GetCharacteristicAsync(WriteId);
            ICharacteristic notify = await service.GetCharacteristicAsync(NotifyId);
            if (!_wanted)
            {
               await _adapter.DisconnectDeviceAsync(ble);
               return;
            }
            _ble = ble;
            _write = write;
            _notify = notify;
            _rx.Clear();
            _notify.ValueUpdated += OnValueUpdated;
            await _notify.StartUpdatesAsync();
            IsConnected = true;
            InitForm?.Invoke(true, null);
            ReadConfig();
         }
         catch (Exception ex)
         {
            BluetoothService.Error($"Connect {Device.NameLLS}: {ex.Message}");
            ConnectLater();
         }
         finally
         {
            _connecting = false;
         }
      }

      void ConnectLater()
      {
         Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(RECONNECT_MS), () =>
         {
            if (_wanted && !IsConnected && !_connecting)
            {
               Connect();
            }
            return false;
         });
      }

      /// <summary>The link was lost: pending requests are answered with null, and the pages told.</summary>
      internal void Lost()
      {
         if (!IsConnected)
         {
            return;
         }
         IsConnected = false;
         _notify.ValueUpdated -= OnValueUpdated;
         var pending = new List<Request>(_queue);
         _queue.Clear();
         if (_current != null)
         {
            pending.Insert(0, _current);
            _current = null;
         }
         foreach (var request in pending)
         {
            Complete(request, null);
         }
         InitForm?.Invoke(false, null);
         Manager.OnUpdateFormConnect(new UpdateConnectEventArgs(false, null));
         Manager.OnUpdateFormConfig(new UpdateConnectEventArgs(false, null));
         ConnectLater();
      }

      /// <summary>
      /// Queues a frame; onReply gets the answer (a whole frame with the same command) or null when the frame
      /// is null, the link is down or no answer came in time. onReply always runs later, never inside Send.
      /// </summary>
      internal void Send(byte[] frame, Action<byte[]> onReply, int timeoutMs = REPLY_TIMEOUT_MS)
      {
         var request = new Request(frame, onReply, timeoutMs);
         if (frame == null || !IsConnected)
         {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Complete(request, null));
            return;
         }
         _queue.Enqueue(request);
         SendNext();
      }

      void SendNext()
      {
         if (_current != null || _queue.Count == 0 || !IsConnected)
         {
            return;
         }
         Request request = _current = _queue.Dequeue();
         WriteFrame(request.Frame);
         Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(request.TimeoutMs), () =>
         {
            if (_current == request)
            {
               _current = null;
               BluetoothService.Error($"{Device.NameLLS}: no answer to command {request.Frame[7]:X2}");
               Complete(request, null);
               SendNext();
            }
            return false;
         });
      }

      async void WriteFrame(byte[] frame)
      {
         try
         {
            for (int offset = 0; offset < frame.Length; offset += WRITE_SIZE)
            {
               byte[] chunk = new byte[Math.Min(WRITE_SIZE, frame.Length - offset)];
               Array.Copy(frame, offset, chunk, 0, chunk.Length);
               await _write.WriteAsync(chunk);
            }
         }
         catch (Exception ex)
         {
            BluetoothService.Error($"Write {Device.NameLLS}: {ex.Message}");
         }
      }

      void Complete(Request request, byte[] answer)
      {
         try
         {
            request.OnReply(answer);
         }
         catch (Exception ex)
         {
            BluetoothService.Error($"{Device.NameLLS}: {ex}");
         }
      }

      void OnValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
      {
         byte[] chunk = (byte[])e.Characteristic.Value.Clone();
         Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Received(chunk));
      }

      void Received(byte[] chunk)
      {
         if (!IsConnected)
         {
            return;
         }
         _rx.AddRange(chunk);
         while (_rx.Count >= 2)
         {
            int length = _rx[0] | (_rx[1] << 8);
            if (length < 9)
            {
               _rx.Clear();
               break;
            }
            if (_rx.Count < length)
            {
               break;
            }
            byte[] frame = _rx.GetRange(0, length).ToArray();
            _rx.RemoveRange(0, length);
            if (TKLSConfigConst.CRC_1wire(frame, 0, length - 1) != frame[length - 1])
            {
               BluetoothService.Error($"{Device.NameLLS}: frame with a wrong checksum");
               continue;
            }
            OnFrame(frame);
         }
      }

      void OnFrame(byte[] frame)
      {
         if (_current != null && frame[7] == _current.Frame[7])
         {
            Request request = _current;
            _current = null;
            Complete(request, frame);
            SendNext();
            return;
         }
         switch (frame[7])
         {
            case TKLSMeasuringConst.CMD_MEASURING:
               OnMeasuring(frame);
               break;
            default:
               BluetoothService.Error($"{Device.NameLLS}: unexpected command {frame[7]:X2}");
               break;
         }
      }

      /// <summary>The parameters of an answer or a reading frame, parsed as the sensor's family has them.</summary>
      internal DeviceBaseParam Parse(byte[] frame, bool isConfigRequest)
      {
         if (Device.TypeDeviceBle == TypePrefixFw.AMWL)
         {
            return DeviceAngleParam.ParsParam(frame, 8, frame.Length - 9, isConfigRequest);
         }
         return DeviceLlsParam.ParsParam(frame, 8, frame.Length - 9, isConfigRequest);
      }

      /// <summary>Reads the configuration; the answer goes to InitForm and UpdateFormConfig. Read again
      /// while no answer comes and the link holds.</summary>
      internal void ReadConfig()
      {
         byte[] tags = Device.TypeDeviceBle == TypePrefixFw.AMWL ? DeviceAngleParam.ReadTags : DeviceLlsParam.ReadTags;
         var request = new ClassesSender.RequestReadParam(BluetoothService.GetPassword(Device.NameLLS), tags);
         Send(request.WriteParam(), answer =>
         {
            if (answer == null)
            {
               if (IsConnected)
               {
                  ReadConfig();
               }
               return;
            }
            DeviceBaseParam config = Parse(answer, true);
            InitForm?.Invoke(true, config);
            Manager.OnUpdateFormConfig(new UpdateConnectEventArgs(true, config));
         });
      }

      async void OnMeasuring(byte[] frame)
      {
         DeviceBaseParam param = Parse(frame, false);
         InitForm?.Invoke(true, param);
         Manager.OnUpdateFormConnect(new UpdateConnectEventArgs(true, param));
         IDevice ble = _ble;
         if (await ble.UpdateRssiAsync() && IsConnected)
         {
            Manager.OnUpdateRssiBle(new UpdateRssiBleEventArgs(ble.Rssi));
         }
      }

      class Request
      {
         internal Request(byte[] frame, Action<byte[]> onReply, int timeoutMs)
         {
            Frame = frame;
            OnReply = onReply;
            TimeoutMs = timeoutMs;
         }

         internal byte[] Frame { get; }
         internal Action<byte[]> OnReply { get; }
         internal int TimeoutMs { get; }
      }
   }
}
