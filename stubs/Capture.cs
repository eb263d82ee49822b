// Stand-in for Silverlight's audio capture API in System.Windows.Media, the phone's microphone
// (a device): the default device records from the WAV file that AUDIOTOOLS_MICROPHONE names.
using System;
using System.Collections.ObjectModel;
using audiotools;

namespace System.Windows.Media
{
    public class AudioFormat
    {
        public int BitsPerSample { get; private set; }
        public int Channels { get; private set; }
        public int SamplesPerSecond { get; private set; }

        internal AudioFormat(int bitsPerSample, int channels, int samplesPerSecond)
        {
            BitsPerSample = bitsPerSample;
            Channels = channels;
            SamplesPerSecond = samplesPerSecond;
        }
    }

    public class AudioCaptureDevice
    {
        public ReadOnlyCollection<AudioFormat> SupportedFormats { get; private set; }
        public AudioFormat DesiredFormat { get; set; }
        public int AudioFrameSize { get; set; }

        internal AudioCaptureDevice(AudioFormat format)
        {
            SupportedFormats = new ReadOnlyCollection<AudioFormat>(new AudioFormat[] { format });
            DesiredFormat = format;
            AudioFrameSize = 1000;
        }
    }

    public static class CaptureDeviceConfiguration
    {
        public static bool AllowedDeviceAccess { get; private set; }

        /// <summary>
        /// Grants access at once in this stub, whereas Silverlight asks the user in a consent
        /// prompt and returns their answer.
        /// </summary>
        public static bool RequestDeviceAccess()
        {
            AllowedDeviceAccess = true;
            return true;
        }

        /// <summary>
        /// The device that records the WAV file, with the file's format as its only one.
        /// </summary>
        public static AudioCaptureDevice GetDefaultAudioCaptureDevice()
        {
            using (WaveRecording wave = new WaveRecording())
                return new AudioCaptureDevice(new AudioFormat(wave.BitsPerSample, wave.Channels, wave.SampleRate));
        }
    }

    public abstract class AudioSink
    {
        private CaptureSource source;

        public CaptureSource CaptureSource
        {
            get { return source; }
            set { source = value; source.Sink = this; }
        }

        protected abstract void OnCaptureStarted();
        protected abstract void OnCaptureStopped();
        protected abstract void OnFormatChange(AudioFormat audioFormat);
        protected abstract void OnSamples(long sampleTime, long sampleDuration, byte[] sampleData);

        internal void Started(AudioFormat format) { OnCaptureStarted(); OnFormatChange(format); }
        internal void Stopped() { OnCaptureStopped(); }
        internal void Samples(long time, long duration, byte[] data) { OnSamples(time, duration, data); }
    }

    public class CaptureSource
    {
        private WaveRecording recording;

        internal AudioSink Sink;

        public AudioCaptureDevice AudioCaptureDevice { get; set; }

        /// <summary>
        /// Hands the sink AudioFrameSize milliseconds of PCM at a time.
        /// </summary>
        public void Start()
        {
            if (recording != null)
                return;
            AudioFormat format = AudioCaptureDevice.DesiredFormat;
            int frames = format.SamplesPerSecond * AudioCaptureDevice.AudioFrameSize / 1000;
            long duration = AudioCaptureDevice.AudioFrameSize * TimeSpan.TicksPerMillisecond, time = 0;
            WaveRecording wave = recording = new WaveRecording();
            if (Sink != null)
                Sink.Started(format);
            wave.Play(TimeSpan.FromMilliseconds(AudioCaptureDevice.AudioFrameSize), () =>
            {
                // The frame is sized at two bytes a sample whatever BitsPerSample says, unlike
                // Silverlight, which delivers samples in the desired format.
                byte[] data = new byte[frames * format.Channels * 2];
                if (wave.Read(data) == data.Length && Sink != null)
                    Sink.Samples(time, duration, data);
                time += duration;
            });
        }

        public void Stop()
        {
            WaveRecording wave = recording;
            recording = null;
            if (wave == null)
                return;
            wave.Dispose();
            if (Sink != null)
                Sink.Stopped();
        }
    }
}
