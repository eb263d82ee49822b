// Stand-in helper for the phone's microphone, a device: the microphone stand-ins
// (Microphone, CaptureSource) record from the WAV file that AUDIOTOOLS_MICROPHONE names.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace audiotools
{
    internal sealed class WaveRecording : IDisposable
    {
        public const string Variable = "AUDIOTOOLS_MICROPHONE";

        public readonly int Channels;
        public readonly int SampleRate;
        public readonly int BitsPerSample;

        private Stream stream;
        private long remaining;
        private Timer timer;
        private TimeSpan period;
        private Action tick;

        /// <summary>
        /// Opens the WAV file and finds its 16-bit PCM data.
        /// </summary>
        public WaveRecording()
        {
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new InvalidOperationException(string.Format(
                    "No microphone: set {0} to a 16-bit PCM WAV file to record from (it names '{1}').", Variable, path));

            stream = File.OpenRead(path);
            try
            {
                BinaryReader reader = new BinaryReader(stream);
                if (ReadId(reader) != "RIFF" || reader.ReadInt32() < 0 || ReadId(reader) != "WAVE")
                    throw new InvalidDataException("not a RIFF WAVE file");
                int format = 0;
                while (true)
                {
                    string id = ReadId(reader);
                    long size = reader.ReadUInt32();
                    if (id == "data")
                    {
                        remaining = size;
                        break;
                    }
                    long next = stream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        format = reader.ReadInt16();
                        Channels = reader.ReadInt16();
                        SampleRate = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadInt16();
                        BitsPerSample = reader.ReadInt16();
                    }
                    stream.Position = next;
                }
                if (format != 1 || BitsPerSample != 16 || Channels < 1)
                    throw new InvalidDataException("not 16-bit PCM");
            }
            catch (Exception e)
            {
                stream.Dispose();
                if (e is InvalidDataException || e is EndOfStreamException)
                    throw new InvalidOperationException(string.Format(
                        "{0} names '{1}', which is {2}: the microphone needs a 16-bit PCM WAV file.",
                        Variable, path, e is EndOfStreamException ? "cut short" : e.Message));
                throw;
            }
        }

        private static string ReadId(BinaryReader reader)
        {
            byte[] id = reader.ReadBytes(4);
            if (id.Length < 4)
                throw new EndOfStreamException();
            return Encoding.ASCII.GetString(id);
        }

        /// <summary>
        /// Copies the next bytes of the recording; returns how many (0 at its end).
        /// </summary>
        public int Read(byte[] buffer)
        {
            lock (this)
            {
                if (stream == null)
                    return 0;
                // Reading ends with the file's data chunk: once that is used up, or the recording
                // is disposed, each call returns 0, whereas a device microphone keeps delivering
                // sound for as long as it records.
                int count = (int)Math.Min(buffer.Length, remaining), done = 0;
                while (done < count)
                {
                    int read = stream.Read(buffer, done, count - done);
                    if (read == 0)
                        break;
                    done += read;
                }
                remaining -= done;
                return done;
            }
        }

        /// <summary>
        /// Calls tick once every period, from a timer, until disposed.
        /// </summary>
        public void Play(TimeSpan period, Action tick)
        {
            this.period = period;
            this.tick = tick;
            timer = new Timer(Tick, null, period, Timeout.InfiniteTimeSpan);
        }

        private void Tick(object state)
        {
            tick();
            lock (this)
            {
                if (stream != null)
                    timer.Change(period, Timeout.InfiniteTimeSpan);
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                if (timer != null)
                    timer.Dispose();
                if (stream != null)
                    stream.Dispose();
                stream = null;
            }
        }
    }
}
