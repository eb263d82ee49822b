/*
 * Xunit checks of the level meters, their saved scales and the settings store, all reached through
 * static classes. SPL sets the weighting filter and calibration, then runs one buffer through
 * MeterCalcEvaluator, so each call overwrites the shared current readings. The tone sits 12 dB
 * below 32768, which fixes the expected peak and RMS.
 */
using System;
using Xunit;

namespace audiotools.tests
{
    public class MeterTests
    {
        static double SPL(WeightingFilter filter, double calibration, double[] buffer)
        {
            ProperSPLMeter.Current.Filter = filter;
            ProperSPLMeter.Current.Calibration = calibration;
            new MeterCalcEvaluator().Evaluate(buffer);
            return MeterCalc.CurrentSPL;
        }

        [Fact]
        public void MetersMeasureAKnownSignal()
        {
            MeterCalc.Initialize(480);
            MeterCalc.ResetMax(MeterType.SPL);
            // 32768 * 10^(-12/20) ≈ 8231 gives a -12 dBFS peak; a sine's RMS is 3.01 dB lower,
            // which is -15 to one decimal.
            double amplitude = 32768 * Math.Pow(10, -12 / 20.0);
            double[] tone = Wav.Sine(1000, amplitude, 1600);
            double none = SPL(WeightingFilter.None, 0, tone);
            Assert.InRange(none, 91, 95);
            Assert.Equal(-12, MeterCalc.CurrentPeak, 2);
            Assert.Equal(-15, MeterCalc.CurrentRMS, 1);
            Assert.Equal(none, MeterCalc.MaxSPL);
            // At 1 kHz A weighting is close to 0 dB, and a calibration is expected to shift the
            // reading by exactly its own number of dB.
            Assert.InRange(SPL(WeightingFilter.A, 0, tone), none - 1, none + 1);
            Assert.Equal(none - 10, SPL(WeightingFilter.None, -10, tone), 9);

            double[] low = Wav.Sine(100, amplitude, 1600);
            // At 100 Hz the standard weightings are about -19.1 dB for A and -0.3 dB for C, hence
            // the two ranges below.
            double lowNone = SPL(WeightingFilter.None, 0, low);
            double c = SPL(WeightingFilter.C, 0, low);
            // Choosing C is expected to save the weighting setting as "2".
            Assert.Equal("2", Settings.Get("weighting"));
            double a = SPL(WeightingFilter.A, 0, low);
            Assert.InRange(a, lowNone - 19.3, lowNone - 18.9);
            Assert.InRange(c, lowNone - 0.5, lowNone - 0.2);
            // MeterCalc.SPL is expected to keep the latest A reading at index 0 and the latest C
            // reading at index 1.
            Assert.Equal(a, MeterCalc.SPL[0]);
            Assert.Equal(c, MeterCalc.SPL[1]);

            // Readings are expected to floor at 0 SPL and -96 dB, and to cap at 120 SPL for a tone
            // eight times past full scale.
            Assert.Equal(0, SPL(WeightingFilter.None, -200, tone));
            Assert.Equal(0, SPL(WeightingFilter.None, 0, new double[1600]));
            Assert.Equal(-96, MeterCalc.CurrentPeak);
            Assert.Equal(-96, MeterCalc.CurrentRMS);
            Assert.Equal(120, SPL(WeightingFilter.None, 30, Wav.Sine(440, 32767 * 8, 1600)));
        }

        [Fact]
        public void MeterModesCycleAndAreSaved()
        {
            // The meter modes are expected to be SPL 0, Peak 1 and RMS 2, wrapping in both
            // directions and saving each change.
            Settings.Set("metermode", "2");
            MeterCalc.Initialize(480);
            Assert.Equal(MeterType.RMS, MeterCalc.GetMeterMode());
            MeterCalc.NextMeterMode();
            Assert.Equal(MeterType.SPL, MeterCalc.GetMeterMode());
            Assert.Equal("0", Settings.Get("metermode"));
            MeterCalc.PreviousMeterMode();
            Assert.Equal(MeterType.RMS, MeterCalc.GetMeterMode());
            MeterCalc.PreviousMeterMode();
            Assert.Equal(MeterType.Peak, MeterCalc.GetMeterMode());
            Assert.Equal("1", Settings.Get("metermode"));
        }

        [Fact]
        public void ScalesAreBoundedLabelledAndSaved()
        {
            // Compression is expected to be clamped: SPL to at most 100, Peak to at least 0, and
            // RMS to at most 72.
            MeterCalc.CompressScale(MeterType.SPL, 150);
            MeterCalc.CompressScale(MeterType.Peak, -5);
            MeterCalc.CompressScale(MeterType.RMS, 80);
            Assert.Equal(100, MeterCalc.GetCompression(MeterType.SPL));
            Assert.Equal(0, MeterCalc.GetCompression(MeterType.Peak));
            Assert.Equal(72, MeterCalc.GetCompression(MeterType.RMS));

            MeterCalc.CompressScale(MeterType.SPL, 30);
            MeterCalc.CompressScale(MeterType.Peak, 12);
            Assert.Equal("30 dB", MeterCalc.GetLabels(MeterType.SPL, MeterLabels.Bottom));
            // The expected labels put a dBFS meter's bottom at -96 + compression (12 gives -84, 72
            // gives -24) and the SPL bottom at the compression itself.
            Assert.Equal("-84 dB", MeterCalc.GetLabels(MeterType.Peak, MeterLabels.Bottom));
            Assert.Equal("0 dB", MeterCalc.GetLabels(MeterType.RMS, MeterLabels.Top));
            Assert.Equal("RMS - dBFS", MeterCalc.GetLabels(MeterType.RMS, MeterLabels.Description));
            Assert.Equal(-24, MeterCalc.GetDBs(MeterType.RMS, MeterLabels.Bottom));

            // Only saved scales survive Initialize, so SPL returns to the saved 30 rather than the
            // later 0.
            MeterCalc.SaveScales();
            MeterCalc.CompressScale(MeterType.SPL, 0);
            MeterCalc.Initialize(480);
            Assert.Equal(30, MeterCalc.GetCompression(MeterType.SPL));
            Assert.Equal(72, MeterCalc.GetCompression(MeterType.RMS));
        }

        [Fact]
        public void SettingsWriteThenRead()
        {
            Settings.Set("normalization", true);
            Settings.Set("splcalibration", "-7");
            Settings.Write();
            Settings.Set("normalization", false);
            Settings.Set("splcalibration", "3");
            Settings.Read();
            Assert.True(Settings.GetBool("normalization"));
            Assert.Equal(-7, Settings.GetInt("splcalibration"));
            // A missing key is expected to read as an empty string and as 0.
            Assert.Equal(string.Empty, Settings.Get("no such key"));
            Assert.Equal(0, Settings.GetInt("no such key"));
        }
    }
}
