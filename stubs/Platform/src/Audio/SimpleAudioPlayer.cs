// Stand-in for Plugin.SimpleAudioPlayer (not served here; no sound device): Load remembers the sound, Play
// records it in Played and writes it to the console instead of playing it.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
   public interface ISimpleAudioPlayer : IDisposable
   {
      bool IsPlaying { get; }
      bool Load(Stream audioStream);
      bool Load(string fileName);
      void Play();
      void Stop();
   }

   public static class CrossSimpleAudioPlayer
   {
      static readonly Lazy<ISimpleAudioPlayer> _current = new Lazy<ISimpleAudioPlayer>(CreateSimpleAudioPlayer);

      public static ISimpleAudioPlayer Current => _current.Value;

      /// <summary>Every sound played, in order: the file name, or "stream (n bytes)".</summary>
      public static ConcurrentQueue<string> Played { get; } = new ConcurrentQueue<string>();

      public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new RecordingAudioPlayer();

      class RecordingAudioPlayer : ISimpleAudioPlayer
      {
         string _sound;

         public bool IsPlaying { get; private set; }

         public bool Load(Stream audioStream)
         {
            if (audioStream == null)
               return false;
            var bytes = new MemoryStream();
            audioStream.CopyTo(bytes);
            _sound = "stream (" + bytes.Length + " bytes)";
            return true;
         }

         public bool Load(string fileName)
         {
            _sound = fileName;
            return !string.IsNullOrEmpty(fileName);
         }

         public void Play()
         {
            if (_sound == null)
               return;
            Played.Enqueue(_sound);
            Console.WriteLine("[sound] " + _sound);
            IsPlaying = false;
         }

         public void Stop() => IsPlaying = false;

         public void Dispose() => _sound = null;
      }
   }
}
