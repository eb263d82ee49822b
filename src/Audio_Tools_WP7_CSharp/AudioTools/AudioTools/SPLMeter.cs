/*
 * Turns a sample buffer into a sound level in dB. ProperSPLMeter gets magnitudes from
 * Fourier.ComputeFFTPolarMag, passes them through the shared Weighting instance, sums the weighted
 * power and converts it to decibels with a stored calibration. Weighting caches one gain per bin
 * and rebuilds the table only when the requested filter changes. Both classes are lazily created
 * singletons, and the meter reads its filter and calibration from Settings when it is constructed.
 */
using System;

namespace audiotools {
    public class Weighting {
        private static Weighting current;
        public static Weighting Current {
            get {
                if (current == null) {
                    current = new Weighting();
                }
                return current;
            }
        }
        private WeightingFilter filter;
        private double[] factors;

        /// <summary>
        /// Bin n is taken to lie at n * 8000 / samples Hz, so with 256 bins, bin 32 is 1000 Hz. Bin
        /// 0 is 0 Hz and gets gain 0 under A and C. Filter values not listed leave the new
        /// zero-filled buffer, which mutes every bin.
        /// </summary>
        private void GenerateFactors(WeightingFilter f, int samples) {
            if (factors != null) {
                Allocator.ReclaimBuffer(factors);
            }
            factors = Allocator.CreateBuffer(samples);
            int n, i;
            switch (f) {
                case WeightingFilter.None:
                    for (i = 0; i < samples; i++)
                        factors[i] = 1;
                    return;
                case WeightingFilter.A:
                    for (n = 0; n < samples; n++) {
                        double hz = n * 8000.0 / samples, nn = hz * hz, nnnn = nn * nn;
                        double rd = (1.87374676e+08 * nnnn) / ((nn + 424.36) * Math.Sqrt((nn + 11599.29) * (nn + 544496.411)) * (nn + 1.48840000e+08));
                        factors[n] = rd;
                    }
                    return;
                case WeightingFilter.C:
                    for (n = 0; n < samples; n++) {
                        double hz = n * 8000.0 / samples, nn = hz * hz;
                        double low = nn + 424.36, high = nn + 1.48840000e+08;
                        double rd = 2.247127098e+16 * nn * nn / (low * low * high * high);
                        factors[n] = Math.Sqrt(rd);
                    }
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The factor table is sized to input.Length when it is built after a filter change, and it
        /// is reused unchanged while the filter stays the same. Each call returns a new buffer of
        /// input times factor, bin by bin.
        /// </summary>
        public double[] GetWeighted(WeightingFilter f, double[] input) {
            if (filter != f) {
                filter = f;
                if (factors != null)
                    Allocator.ReclaimBuffer(factors);
                factors = null;
            }
            if (factors == null) {
                GenerateFactors(filter, input.Length);
            }
            int in_size = input.Length;
            double[] filtered = Allocator.CreateBuffer(in_size);
            for (int i = 0; i < in_size; i++) {
                filtered[i] = input[i] * factors[i];
            }
            return filtered;
        }

        private Weighting() {
            filter = WeightingFilter.A;
        }
    }
    public class ProperSPLMeter {
        private static ProperSPLMeter current;
        public static ProperSPLMeter Current {
            get {
                if (current == null)
                    current = new ProperSPLMeter();
                return current;
            }
        }

        private double calibration;
        public double Calibration {
            get {
                return calibration;
            }
            set {
                calibration = value;
            }
        }
        private WeightingFilter filter;
        public WeightingFilter Filter {
            get {
                return filter;
            }
            set {
                filter = value;
                // Writes the choice into the in-memory settings store, which reaches the file at
                // the next Settings.Write.
                Settings.Set("weighting", ((int)filter).ToString());
            }
        }
        private double _Value;
        public double Value {
            get {
                return _Value;
            }
        }

        /// <summary>
        /// Sums the squared weighted magnitudes, scales the sum by 1/32768² and by 2/(length *
        /// time), and stores 10 * log10 of the result, offset by fixed constants and by
        /// calibration.
        /// </summary>
        public void Process(double[] samples, double time) {
            double sum = 0;
            double dc;
            double[] spectrum = Fourier.ComputeFFTPolarMag(samples, out dc);
            double[] weighted = Weighting.Current.GetWeighted(this.filter, spectrum);
            Allocator.ReclaimBuffer(spectrum);
            int length = weighted.Length;
            for (int i = 0; i < length; i++) {
            	double v = Math.Abs(weighted[i]);
            	sum += v * v;
            }
            sum = sum / (32768.0 * 32768.0);
            sum *= 2.0 / (length * time);

            // An all-zero spectrum makes sum 0, so Value becomes negative infinity; SPLMeter
            // stores that as 0.
            this._Value = 10.0 * Math.Log10(sum / 0.000204) + 90.30899871 + calibration;
            Allocator.ReclaimBuffer(weighted);
        }

        /// <summary>
        /// Missing settings read as 0 for both the filter and the calibration.
        /// </summary>
        private ProperSPLMeter() {
            filter = (WeightingFilter)Settings.GetInt("weighting");
            calibration = Settings.GetInt("splcalibration");
        }
    }
}
