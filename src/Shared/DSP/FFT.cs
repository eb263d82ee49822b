using System;
using System.Linq;

namespace audiotools
{
    public static class FFT
    {
        /// <summary>
        /// Past spectra, oldest in slot 0 and newest in the last slot. The array owns these buffers
        /// and hands each one back to Allocator when it drops off the front.
        /// </summary>
        static private double[][] historyFFT;

        static internal int oct;
        static internal int note;
        static internal double fund;

        /// <summary>
        /// Must run before any smoothing call. history must be at least 1, because slot 0 is always
        /// read.
        /// </summary>
        public static void Initialize(int history)
        {
            historyFFT = new double[history][];
        }

        private static void PushToHistory(double[] fft)
        {
            if (historyFFT[0] != null)
            {
                Allocator.ReclaimBuffer(historyFFT[0]);
            }

            for (int i = 0; i < historyFFT.Length - 1; i++)
            {
                historyFFT[i] = historyFFT[i + 1];
            }
            historyFFT[historyFFT.Length - 1] = fft;
        }

        public static double[] GetFFT(double[] samples)
        {
            // Grab a polar representation of the fourier output
            double[] scaled = Allocator.CreateBuffer(samples.Length);

            for (int i = 0; i < samples.Length; i++)
            {
                // Maps the 16-bit sample range onto about -1..1, so -32768 becomes -1.0.
                scaled[i] = samples[i] / 32768.0;
            }

            double dc;
            double[] fourier = Fourier.ComputeFFTPolarMag(scaled, out dc);

            Allocator.ReclaimBuffer(scaled);
            scaled = null;

            return fourier;
        }

        public static double[] GetSmoothedFFT(double[] samples)
        {
            double[] fft = GetFFT(samples);
            double[] copy = Allocator.CreateBuffer(fft.Length);

            // Don't touch fft from here, wrong data ends up in history due to memory handling happening elsewhere!
            Array.Copy(fft, copy, fft.Length);

            // Determine how much previous data is available
            int availableHistory = 0;
            
            // Counts unbroken matching frames back from the newest and stops at the first gap.
            // Slot 0 is never counted, so at most history - 1 frames feed the average.
            for (int i = historyFFT.Length - 1; i > 0; i--)
            {
                // HistoryFFT may be much larger than our current buffer
                if (historyFFT[i] == null || historyFFT[i].Length != fft.Length)
                {
                    break;
                }
                availableHistory++;
            }

            // Add the history to our investigation
            if (availableHistory == 0)
            {
                // History always receives the unsmoothed copy, while fft itself goes back to the
                // caller.
                PushToHistory(copy);
                return fft;
            }
            // The current frame weighs 1 and older frames weigh about 0.333, 0.1665, 0.08325 and
            // so on. With two history frames, divisions ends near 1.4995, which makes the result a
            // weighted mean.
            double factor = 0.333f;
            double divisions = 1.0;

            int index = historyFFT.Length - 1;
            for (int i = 0; i < availableHistory; i++)
            {
                for (int j = 0; j < fft.Length; j++)
                {
                    fft[j] = fft[j] + historyFFT[index - i][j] * factor;
                }
                divisions += factor;
                factor /= 2;
            }

            for (int j = 0; j < fft.Length; j++)
            {
                fft[j] /= divisions;
            }

            // Shove the result into history, freeing the first element in history again
            PushToHistory(copy);

            return fft;
        }

        public static void FourierToNote(double[] freq)
        {
            // Find the fundamental frequency by iterating over the output
            double max = 0;
            double index = 0;
            double lambda = (16000.0 / freq.Length);

            for (int i = 0; i < freq.Length; i++)
            {
                // The strict comparison keeps the first peak on ties. An all-zero spectrum leaves
                // bin 0, which gives lambda / 2 Hz.
                if (freq[i] > max)
                {
                    max = freq[i];
                    index = i;
                }
            }

            // Bin k maps to (k + 1) * lambda / 2 Hz. With 512 bins lambda is 31.25, so bin 10
            // gives 171.875 Hz.
            index = index * lambda / 2.0 + lambda / 2.0;
            FFT.fund = index;
            // This is the MIDI number, where 69 is 440 Hz. 171.875 Hz rounds to 53.
            double note = (int)Math.Round(69.0 + 12.0 * Math.Log(index / 440.0, 2.0));

            // Constrain to notes between A0 and C8
            if (note < 21)                                              // A0
            {
                note = 21;
            }
            else if (note > 108)                                        // C8
            {
                note = 108;
            }

            note -= 21;                                                 // Start at A
            // After subtracting 21, note 53 becomes 32, and 32 % 12 = 8 picks F.
            FFT.note = (int)Math.Floor(note) % 12;                      // A, A#, B, C, C#, D, D#, E, F, F#, G, G# 
            // The +9 makes octaves turn over at C instead of A, so (32 + 9) / 12 gives octave 3.
            FFT.oct = (int)Math.Floor((note + 9.0) / 12.0);
        }
    }
}
