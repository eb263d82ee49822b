using System;

namespace audiotools
{
    public static class Fourier
    {
        /// <summary>
        /// In-place radix-2 FFT of a series whose length is a power of two.
        /// </summary>
        public static void FFT(double[] re, double[] im, FourierDirection direction)
        {
            int n = re.Length;

            // Bit-reversal permutation.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j |= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }

            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -(int)direction * 2.0 * Math.PI / len;
                double wRe = Math.Cos(angle), wIm = Math.Sin(angle);
                for (int i = 0; i < n; i += len)
                {
                    double uRe = 1.0, uIm = 0.0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = i + k, b = i + k + len / 2;
                        double vRe = re[b] * uRe - im[b] * uIm;
                        double vIm = re[b] * uIm + im[b] * uRe;
                        re[b] = re[a] - vRe; im[b] = im[a] - vIm;
                        re[a] += vRe; im[a] += vIm;
                        double t = uRe * wRe - uIm * wIm;
                        uIm = uRe * wIm + uIm * wRe;
                        uRe = t;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the magnitudes |X_k| / L of the first N / 2 bins, L being the
        /// samples' length and N that length made up with zeros to 16384, or to the
        /// next power of two where the samples are longer; bin k lies at k * fs / N,
        /// about 1 Hz apart at 16 kHz, as the callers read them.
        /// </summary>
        /// <param name="samples">The series to transform.</param>
        /// <param name="dc">The DC term, X_0 / L.</param>
        public static double[] ComputeFFTPolarMag(double[] samples, out double dc)
        {
            int n = 16384;
            while (n < samples.Length)
            {
                n <<= 1;
            }

            double[] re = new double[n];
            double[] im = new double[n];
            Array.Copy(samples, re, samples.Length);
            FFT(re, im, FourierDirection.Forward);

            double[] magnitudes = Allocator.CreateBuffer(n / 2);
            for (int k = 0; k < magnitudes.Length; k++)
            {
                magnitudes[k] = Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / samples.Length;
            }
            dc = re[0] / samples.Length;
            return magnitudes;
        }
    }
}
