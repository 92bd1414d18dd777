using System;
using System.IO;
using DrameTo.Resource;
using Plugin.SimpleAudioPlayer;
using XamarinLibraryTkls;

namespace DrameTo.Classes
{
    /// <summary>
    /// The signal sounds of the calibration pages: "Off" (tag -1) and four beeps of different
    /// pitch (tags 0..3), made as short WAV tones.
    /// </summary>
    public static class SoundManager
    {
        private const int SAMPLE_RATE = 8000;
        private static readonly int[] frequencies = { 880, 1320, 660, 1760 };

        private static ISimpleAudioPlayer _player;

        /// <summary>
        /// The choices of the settings page: entry i has tag i - 1.
        /// </summary>
        public static NameCheck[] arraySound = new NameCheck[0];

        public static void Init()
        {
            arraySound = new NameCheck[]
            {
                new NameCheck(AGResources.StringOff, -1),
                new NameCheck(AGResources.StringSound1, 0),
                new NameCheck(AGResources.StringSound2, 1),
                new NameCheck(AGResources.StringSound3, 2),
                new NameCheck(AGResources.StringSound4, 3)
            };
            _player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        }

        /// <summary>
        /// Plays the sound of the tag; -1 or an unknown tag plays nothing. isRepeat beeps three
        /// times (the end of a calibration), an event sound is skipped while another one still
        /// plays, a preview stops the sound playing and starts its own.
        /// </summary>
        public static void Play(int tag, bool isRepeat, bool isEvent, bool isPreview)
        {
            if (_player == null || tag < 0 || tag >= frequencies.Length)
                return;
            if (_player.IsPlaying)
            {
                if (isEvent && !isPreview)
                    return;
                _player.Stop();
            }
            if (_player.Load(Beep(frequencies[tag], isRepeat ? 3 : 1)))
                _player.Play();
        }

        /// <summary>
        /// A 16-bit mono WAV of count beeps of 200 ms, 100 ms apart.
        /// </summary>
        private static Stream Beep(int frequency, int count)
        {
            int beep = SAMPLE_RATE / 5, gap = SAMPLE_RATE / 10;
            int samples = count * beep + (count - 1) * gap;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(new[] { 'R', 'I', 'F', 'F' });
            writer.Write(36 + samples * 2);
            writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(SAMPLE_RATE);
            writer.Write(SAMPLE_RATE * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(new[] { 'd', 'a', 't', 'a' });
            writer.Write(samples * 2);
            for (int i = 0; i < samples; i++)
            {
                bool isSound = i % (beep + gap) < beep;
                writer.Write(isSound ? (short)(Math.Sin(2 * Math.PI * frequency * i / SAMPLE_RATE) * 12000) : (short)0);
            }
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
