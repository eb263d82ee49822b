/*
 * Keeps three 32-entry level histories, SPL in dB and peak and RMS in dBFS, with the newest entry
 * at index 0, together with running maxima, an SPL average and a per-meter compression offset that
 * raises the bottom of the displayed scale. Initialize must run before the meters or Transpose are
 * used, because it allocates the histories and restores the mode and offsets from Settings.
 * SPLMeter and PeakMeter push one value per buffer, Transpose maps a history onto a 0..maxval
 * display range, and SaveScales writes the offsets back into Settings.
 */
using System;
using System.Windows;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System.ComponentModel;

namespace audiotools
{
    public static class MeterCalc {
        /// <summary>
        /// Selects the active meter through modulo 3 and is stored under the key "metermode".
        /// </summary>
        static int meterMode = 0;
        static int maxValue = 0;
        /// <summary>
        /// These return the live arrays, so callers see each later shift; index 0 is the newest
        /// value.
        /// </summary>
        public static double[] Peak { get { return peakValues; } }
        public static double[] RMS { get { return rmsValues; } }
        public static double[] SPL { get { return splValues; } }
        public static double MaxPeak { get { return maxPeak; } }
        public static double MaxRMS { get { return maxRms; } }
        public static double MaxSPL { get { return maxSpl; } }
        public static double AvgSPL { get { return avgSpl; } }
        public static double TransposedAvgSPL { get { return tavgSpl; } }
        public static double CurrentSPL { get { return splValues[0]; } }
        public static double CurrentPeak { get { return peakValues[0]; } }
        public static double CurrentRMS { get { return rmsValues[0]; } }
        /// <summary>
        /// Offsets in dB that raise the bottom of each scale; CompressScale clamps them on every
        /// Transpose and meter update.
        /// </summary>
        static double splComp, peakComp, rmsComp;

        private static double calibration = -80;
        private static double P0 = 0.000002;

        static double[] splValues, peakValues, rmsValues;
        static double maxSpl, maxPeak = -96, maxRms = -96;
        static double avgSpl, tavgSpl;

        static EventHandler splReady;

        /// <summary>
        /// Stores the value unclamped; the next Transpose, SPLMeter or PeakMeter call for that type
        /// clamps it.
        /// </summary>
        public static void SetCompression(MeterType type, double value) {
            switch(type) {
                case MeterType.SPL: splComp = value; break;
                case MeterType.Peak: peakComp = value; break;
                case MeterType.RMS: rmsComp = value; break;
            }
        }

        public static double GetCompression(MeterType type) {
            switch(type) {
                case MeterType.SPL: return splComp;
                case MeterType.Peak: return peakComp;
                case MeterType.RMS: return rmsComp;
            } return 0;
        }

        /// <summary>
        /// Rescales the first 32 entries of input so the scale bottom maps to 0 and its top to
        /// maxval. SPL spans splComp to 120 dB; Peak and RMS span -96 + offset to 0 dBFS. Because
        /// CompressScale runs first, the span is at least 20 dB for SPL and 24 dB for the others,
        /// so the divisor is never zero.
        /// </summary>
        public static double[] Transpose(MeterType type, double[] input, double maxval) {
            double[] R = new double[32];
            double fr_min = 0, fr_max = 0;
            switch(type) {
                case MeterType.SPL: CompressScale(MeterType.SPL, splComp); fr_min = splComp; fr_max = 120; break;
                case MeterType.Peak: CompressScale(MeterType.Peak, peakComp); fr_min = peakComp; fr_max = 96; break;
                case MeterType.RMS: CompressScale(MeterType.RMS, rmsComp); fr_min = rmsComp; fr_max = 96; break;
            }
            if(type == MeterType.SPL) {
                for(int i = 0; i < R.Length; i++) {
                    // Example: splComp 30 and maxval 200 put 75 dB at (45 / 90) * 200 = 100.
                    R[i] = ((input[i] - fr_min) / (fr_max - fr_min)) * maxval;
                }
                tavgSpl = ((avgSpl - fr_min) / (fr_max - fr_min)) * maxval;
            } else {
                for(int i = 0; i < R.Length; i++) {
                    // Example: offset 0 and maxval 200 put -48 dBFS at (48 / 96) * 200 = 100, and
                    // 0 dBFS at 200.
                    R[i] = ((input[i] + fr_max - fr_min) / (fr_max - fr_min)) * maxval;
                }
            }
            return R;
        }

        public static EventHandler ValueReady {
            get { return splReady; }
            set { splReady = value; }
        }

        /// <summary>
        /// Runs the shared ProperSPLMeter over the buffer with a time of 0.1, caps the result at
        /// 120 dB, pushes it into the history floored at 0, then recomputes the average and
        /// maximum.
        /// </summary>
        internal static void SPLMeter(double[] buffer) {
            double spl = 0;
            CompressScale(MeterType.SPL, splComp);
            ProperSPLMeter meter = ProperSPLMeter.Current;
            meter.Process(buffer, 0.1);
            spl = meter.Value;
            if(spl > 120)
                spl = 120;
            // The overlapping copy shifts every entry one slot toward the end and drops the
            // oldest.
            Array.Copy(splValues, 0, splValues, 1, splValues.Length - 1);
            // A Value of negative infinity, from a silent spectrum, fails the > 0 test and is
            // stored as 0.
            splValues[0] = spl > 0 ? spl : 0;
            int count = splValues.Length;
            double sum = 0;
            for(int i = 0; i < count; i++) {
                sum += splValues[i];
            }
            // The average covers all 32 slots, including the zeros left by Initialize until the
            // history fills.
            avgSpl = sum / count;
            if(spl > maxSpl) {
                maxSpl = spl;
            }
        }
        /// <summary>
        /// With mean set, computes RMS, otherwise the largest absolute sample, then converts to
        /// dBFS against 32768 and records it in the matching history and maximum.
        /// </summary>
        internal static void PeakMeter(double[] buffer, bool mean) {
            double ret = 0;
            double compression = mean ? rmsComp : peakComp;
            CompressScale(mean ? MeterType.RMS : MeterType.Peak, compression);
            for(int i = 0; i < buffer.Length; i++) {
                if(mean) {
                    ret += buffer[i] * buffer[i];
                } else {
                    if(Math.Abs(buffer[i]) > ret)
                        ret = Math.Abs(buffer[i]);
                }
            }
            if(mean)
                ret = Math.Sqrt(ret / buffer.Length);
            // Example: a peak of 16384 gives 20 * log10(0.5), about -6.02. Zero gives -96. An
            // empty buffer also gives -96, since the RMS path yields NaN and NaN fails the > 0
            // test.
            ret = ret > 0 ? 20 * Math.Log10(ret / 32768) : -96;
            if(mean) {
                Array.Copy(rmsValues, 0, rmsValues, 1, rmsValues.Length - 1);
                rmsValues[0] = ret;
                if(ret > maxRms) {
                    maxRms = ret;
                }
            } else {
                Array.Copy(peakValues, 0, peakValues, 1, peakValues.Length - 1);
                peakValues[0] = ret;
                if(ret > maxPeak) {
                    maxPeak = ret;
                }
            }
        }

        /// <summary>
        /// The Top and Bottom labels carry the same numbers that GetDBs returns; any unmatched
        /// combination gives an empty string.
        /// </summary>
        public static string GetLabels(MeterType type, MeterLabels label) {
            switch(label) {
                case MeterLabels.Top:
                    switch(type) {
                        case MeterType.SPL: return "120 dB";
                        case MeterType.Peak:
                        case MeterType.RMS: return "0 dB";
                    }
                    break;
                case MeterLabels.Bottom:
                    switch(type) {
                        case MeterType.SPL: return string.Format("{0} dB", splComp);
                        case MeterType.Peak: return string.Format("{0} dB", -96 + peakComp);
                        case MeterType.RMS: return string.Format("{0} dB", -96 + rmsComp);
                    }
                    break;
                case MeterLabels.Description:
                    switch(type) {
                        case MeterType.SPL: return "SPL - dB(A,C,Z)";
                        case MeterType.Peak: return "Peak - dBFS";
                        case MeterType.RMS: return "RMS - dBFS";
                    }
                    break;
            }
            return string.Empty;
        }
        public static double GetDBs(MeterType type, MeterLabels label) {
            switch(label) {
                case MeterLabels.Top:
                    switch(type) {
                        case MeterType.SPL: return 120;
                        case MeterType.Peak:
                        case MeterType.RMS: return 0;
                    }
                    break;
                case MeterLabels.Bottom:
                    switch(type) {
                        case MeterType.SPL: return splComp;
                        case MeterType.Peak: return -96 + peakComp;
                        case MeterType.RMS: return -96 + rmsComp;
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Increments without wrapping, so the stored value can exceed 2; GetMeterMode still maps
        /// it through modulo 3.
        /// </summary>
        public static void CycleMeterMode() {
            meterMode++;
            Settings.Set("metermode", meterMode.ToString());
        }
        /// <summary>
        /// Wraps within 0 to 2; a value left above 2 by CycleMeterMode resets to 0.
        /// </summary>
        public static void NextMeterMode() {
            meterMode++;
            if(meterMode > 2) meterMode = 0;
            Settings.Set("metermode", meterMode.ToString());
        }
        public static void PreviousMeterMode() {
            meterMode--;
            if(meterMode < 0) meterMode = 2;
            Settings.Set("metermode", meterMode.ToString());
        }
        public static MeterType GetMeterMode() {
            switch(meterMode % 3) {
                case 0: return MeterType.SPL;
                case 1: return MeterType.Peak;
                case 2: return MeterType.RMS;
            }
            return MeterType.SPL;
        }
        /// <summary>
        /// Restores each maximum to its starting floor: 0 dB for SPL and -96 dBFS for Peak and RMS.
        /// </summary>
        public static void ResetMax(MeterType type) {
            switch(type) {
                case MeterType.SPL:
                    maxSpl = 0;
                    break;
                case MeterType.Peak:
                    maxPeak = -96;
                    break;
                case MeterType.RMS:
                    maxRms = -96;
                    break;
            }
        }

        /// <summary>
        /// Clamps the offset into [0, lim], where lim is 100 for SPL and 72 for Peak and RMS: 110
        /// for SPL becomes 100 and -5 becomes 0.
        /// </summary>
        public static void CompressScale(MeterType type, double db) {
            double lim = 96, t;
            switch(type) {
                case MeterType.SPL: lim = 100; break;
                case MeterType.Peak: lim = 72; break;
                case MeterType.RMS: lim = 72; break;
            }
            t = db < lim ? (db < 0 ? 0 : db) : lim;
            switch(type) {
                case MeterType.SPL: splComp = t; break;
                case MeterType.Peak: peakComp = t; break;
                case MeterType.RMS: rmsComp = t; break;
            }
        }

        /// <summary>
        /// Only updates the in-memory settings; App calls this just before Settings.Write on
        /// deactivation and closing.
        /// </summary>
        public static void SaveScales() {
            Settings.Set("splcomp", splComp.ToString());
            Settings.Set("peakcomp", peakComp.ToString());
            Settings.Set("rmscomp", rmsComp.ToString());
        }

        /// <summary>
        /// Missing keys read as 0 through GetInt, and an offset saved with a fractional part fails
        /// int parsing and also reads as 0. A negative mode becomes 0 and larger ones are reduced
        /// modulo 3. The Peak and RMS histories start at -96, the same floor PeakMeter uses for
        /// silence.
        /// </summary>
        public static void Initialize(int maxval) {
            meterMode = Settings.GetInt("metermode");
            if(meterMode < 0)
                meterMode = 0;
            else {
                meterMode %= 3;
            }
            splComp = Settings.GetInt("splcomp");
            peakComp = Settings.GetInt("peakcomp");
            rmsComp = Settings.GetInt("rmscomp");
            splValues = new double[32];
            peakValues = new double[32];
            rmsValues = new double[32];
            for(int i = 0; i < 32; i++) {
                splValues[i] = 0;
                peakValues[i] = rmsValues[i] = -96;
            }
            maxValue = maxval;
        }

        internal static double pspl = 0;
    }
}
