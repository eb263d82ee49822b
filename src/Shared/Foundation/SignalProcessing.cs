/*
 * EnergyScaler multiplies a buffer in place by a position-based curve. It keeps that curve in one
 * Allocator buffer and regenerates it whenever the buffer length changes. LookupTables fills two
 * clamped 8000-entry tables that map indices between linear and logarithmic spacing, and its
 * Initialize must run before either table is read.
 */
using System;

namespace audiotools
{
    public class EnergyScaler
    {
        /// <summary>
        /// Shared by all calls; returned to Allocator before it is replaced with a buffer of a new
        /// length.
        /// </summary>
        static double[] scalefactors = null;

        /// <summary>
        /// Each weight depends only on the position i / length, so index 0 always gets about 4619
        /// whatever the length.
        /// </summary>
        private static void GenerateFactors(double[] buffer)
        {
            double normalized;

            for (int i = 0; i < buffer.Length; i++)
            {
                normalized = (double)i / buffer.Length;

                buffer[i] = (1.5 + 1.9 * Math.Sin(1.766647376 * Math.Pow(normalized * normalized, 0.25) - 0.1570796327)) * 15 * 256;
            }
        }

        /// <summary>
        /// The buffer length decides the curve, so alternating between lengths regenerates it on
        /// every call.
        /// </summary>
        public static void Scale(double[] buffer)
        {
            if (scalefactors == null)
            {
                scalefactors = Allocator.CreateBuffer(buffer.Length);
                GenerateFactors(scalefactors);
            }
            else if (scalefactors.Length != buffer.Length)
            {
                Allocator.ReclaimBuffer(scalefactors);
                scalefactors = Allocator.CreateBuffer(buffer.Length);
                GenerateFactors(scalefactors);
            }

            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] *= scalefactors[i];
            }
        }
    }

    /// <summary>
    /// Converts frequencies into multiple different logarithmic domains
    /// </summary>
    public class LookupTables
    {
        public static double[] FrequencyLog8KHz;
        public static double[] InvFrequencyLog8KHz;

        public static void Initialize()
        {
            FrequencyLog8KHz = new double[8000];
            InvFrequencyLog8KHz = new double[8000];

            double normalize = Math.Log10(8000);
            for (int i = 0; i < 8000; i++)
            {
                // Grows slowly at first and steeply near the top: i = 0 gives 0, i = 7200 gives
                // (3.903 − 2.903) / 3.903 × 16000 ≈ 4099, and the 7999 clamp takes over from about
                // i = 7911.
                FrequencyLog8KHz[i] = (normalize - Math.Log10(8000 - i)) / normalize * 8000 * 2;
                if (FrequencyLog8KHz[i] < 0)
                {
                    FrequencyLog8KHz[i] = 0;
                }
                if (FrequencyLog8KHz[i] > 7999)
                {
                    FrequencyLog8KHz[i] = 7999;
                }
                
                // This computes 8000·(1 − 20^(−0.0001875·i)): i = 0 gives 0 and i = 7999 gives
                // about 7911.
                double logBase = -0.0001875 * Math.Log(20) * i;
                InvFrequencyLog8KHz[i] = -8000.0 * Math.Pow(Math.E, logBase) + 8000.0;
                if (InvFrequencyLog8KHz[i] < 0)
                {
                    InvFrequencyLog8KHz[i] = 0;
                }
                if (InvFrequencyLog8KHz[i] > 7999)
                {
                    InvFrequencyLog8KHz[i] = 7999;
                }
            }
        }
    }
}
