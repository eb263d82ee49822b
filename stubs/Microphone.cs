// Stand-in for XNA's Microsoft.Xna.Framework.Audio.Microphone, the phone's microphone (a device):
// it records 16 kHz mono 16-bit PCM from the WAV file that AUDIOTOOLS_MICROPHONE names.
using System;
using audiotools;

namespace Microsoft.Xna.Framework.Audio
{
    public enum MicrophoneState
    {
        Started,
        Stopped
    }

    public sealed class Microphone
    {
        private static Microphone defaultMicrophone = new Microphone();
        private WaveRecording recording;

        public static Microphone Default
        {
            get { return defaultMicrophone; }
        }

        public event EventHandler<EventArgs> BufferReady;

        /// <summary>
        /// The setter accepts any span here, unlike XNA, which throws ArgumentOutOfRangeException
        /// for a duration outside 100 to 1000 ms or one that is not a multiple of 10 ms.
        /// </summary>
        public TimeSpan BufferDuration { get; set; }

        public MicrophoneState State
        {
            get { return recording == null ? MicrophoneState.Stopped : MicrophoneState.Started; }
        }

        private Microphone()
        {
            BufferDuration = TimeSpan.FromSeconds(1);
        }

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.TotalMilliseconds * 16) * 2;
        }

        /// <summary>
        /// Opens the WAV file and raises BufferReady once every BufferDuration.
        /// </summary>
        public void Start()
        {
            if (recording != null)
                return;
            WaveRecording wave = new WaveRecording();
            if (wave.SampleRate != 16000 || wave.Channels != 1)
            {
                wave.Dispose();
                throw new InvalidOperationException(string.Format(
                    "The microphone records 16 kHz mono: {0} names a {1} Hz, {2}-channel file.",
                    WaveRecording.Variable, wave.SampleRate, wave.Channels));
            }
            recording = wave;
            wave.Play(BufferDuration, () =>
            {
                EventHandler<EventArgs> handler = BufferReady;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            });
        }

        public void Stop()
        {
            WaveRecording wave = recording;
            recording = null;
            if (wave != null)
                wave.Dispose();
        }

        public int GetData(byte[] buffer)
        {
            WaveRecording wave = recording;
            return wave == null ? 0 : wave.Read(buffer);
        }
    }
}
