// Stand-in for the Xam.Plugin.SimpleAudioPlayer package (not served by any registry here): the members
// the app calls. It makes no sound: it keeps the loaded bytes, reads the duration from the WAV header and
// keeps the position by the clock while playing.
using System;
using System.Diagnostics;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        double Duration { get; }
        double CurrentPosition { get; }
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Pause();
        void Stop();
        void Seek(double position);
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayerImplementation();
    }

    class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        readonly Stopwatch clock = new Stopwatch();
        double startPosition;

        public double Duration { get; private set; }

        public double CurrentPosition
        {
            get
            {
                var position = startPosition + clock.Elapsed.TotalSeconds;
                if (position >= Duration)
                {
                    clock.Reset();
                    startPosition = 0;
                    return Duration;
                }
                return position;
            }
        }

        public bool IsPlaying => clock.IsRunning && CurrentPosition < Duration;

        public bool Load(Stream audioStream)
        {
            var memory = new MemoryStream();
            audioStream.CopyTo(memory);
            Duration = WavDuration(memory.ToArray());
            Stop();
            return true;
        }

        // A RIFF/WAVE file: the byte rate stands at offset 28 (in the "fmt " chunk), the sound in the "data" chunk.
        static double WavDuration(byte[] bytes)
        {
            if (bytes.Length < 44 || System.Text.Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                throw new InvalidDataException("not a WAV file");
            }
            var byteRate = BitConverter.ToInt32(bytes, 28);
            for (var offset = 12; offset + 8 <= bytes.Length; offset += 8 + BitConverter.ToInt32(bytes, offset + 4))
            {
                if (System.Text.Encoding.ASCII.GetString(bytes, offset, 4) == "data")
                {
                    return (double)BitConverter.ToInt32(bytes, offset + 4) / byteRate;
                }
            }
            throw new InvalidDataException("no data chunk");
        }

        public void Play()
        {
            if (CurrentPosition >= Duration)
            {
                startPosition = 0;
            }
            clock.Start();
        }

        public void Pause()
        {
            startPosition = CurrentPosition;
            clock.Reset();
        }

        public void Stop()
        {
            clock.Reset();
            startPosition = 0;
        }

        public void Seek(double position)
        {
            startPosition = Math.Max(0, Math.Min(position, Duration));
            if (clock.IsRunning)
            {
                clock.Restart();
            }
        }
    }
}
