/*
 * Makes test audio. Tone writes a mono or multi-channel 16-bit PCM WAV file to the temp folder and
 * sets AUDIOTOOLS_MICROPHONE to its path. Sine returns raw samples at a fixed 16000 Hz. WaitFor
 * polls a condition with a time limit.
 */
using System;
using System.IO;
using System.Threading;

namespace audiotools.tests
{
    /// <summary>
    /// Writes 16-bit PCM WAV files for the microphone stand-ins to record from.
    /// </summary>
    static class Wav
    {
        public static string Tone(double frequency, double amplitude, double seconds, int rate = 16000, int channels = 1)
        {
            // Duration is not part of the name, so calls that differ only in seconds write to the
            // same file.
            string path = Path.Combine(Path.GetTempPath(), string.Format("audiotools-{0}-{1}-{2}-{3}.wav", frequency, amplitude, rate, channels));
            int frames = (int)(seconds * rate);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is 36 plus the data bytes; one mono second at 16000 Hz gives 32000
                // data bytes and a size of 32036.
                w.Write("RIFF".ToCharArray()); w.Write(36 + frames * channels * 2); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)channels); w.Write(rate);
                w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(frames * channels * 2);
                for (int i = 0; i < frames; i++)
                    for (int c = 0; c < channels; c++)
                        w.Write((short)(c == 0 ? amplitude * Math.Sin(2 * Math.PI * frequency * i / rate) : -1000));
            }
            Environment.SetEnvironmentVariable("AUDIOTOOLS_MICROPHONE", path);
            return path;
        }

        /// <summary>
        /// Always samples at 16000 Hz, so 440 Hz repeats about every 36.4 samples.
        /// </summary>
        public static double[] Sine(double frequency, double amplitude, int length)
        {
            double[] buffer = new double[length];
            for (int i = 0; i < length; i++)
                buffer[i] = amplitude * Math.Sin(2 * Math.PI * frequency * i / 16000);
            return buffer;
        }

        /// <summary>
        /// Checks every 20 ms for up to 10 seconds and returns quietly on timeout; callers must
        /// assert the result themselves.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(20);
        }
    }
}
