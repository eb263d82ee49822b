/*
 * Xunit checks that feed small known inputs to the spectrum and signal helpers and compare the
 * results with values that can be worked out by hand. The FFT tests rely on the spacing k * fs /
 * N, which at fs 16000 and N 16384 puts 1000 Hz at bin 1024. FFT, Windowing and Settings hold
 * state between calls, so the tests that use them set that state first.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using Xunit;

namespace audiotools.tests
{
    public class DspTests
    {
        static int Loudest(double[] spectrum)
        {
            return Array.IndexOf(spectrum, spectrum.Max());
        }

        [Fact]
        public void FFTPeaksAtTheTonesBin()
        {
            // At most 16384 samples give N = 16384 and so 8192 bins; 0.25 is half of the tone's
            // 16384 / 32768 = 0.5 of full scale.
            double[] spectrum = FFT.GetFFT(Wav.Sine(1000, 16384, 1600));
            Assert.Equal(8192, spectrum.Length);
            Assert.Equal(1024, Loudest(spectrum));
            Assert.Equal(0.25, spectrum[1024], 2);
            // 20000 samples raise N to 32768, so the tone moves to bin 2048 while its level stays
            // the same.
            double[] longer = FFT.GetFFT(Wav.Sine(1000, 16384, 20000));
            Assert.Equal(16384, longer.Length);
            Assert.Equal(2048, Loudest(longer));
            Assert.Equal(0.25, longer[2048], 2);
        }

        [Fact]
        public void SmoothedFFTMixesInTheHistory()
        {
            FFT.Initialize(4);
            double[] tone = FFT.GetSmoothedFFT(Wav.Sine(1000, 16384, 1600));
            Assert.Equal(FFT.GetFFT(Wav.Sine(1000, 16384, 1600)), tone);
            double[] after = FFT.GetSmoothedFFT(new double[1600]);
            // The expected value uses 0.333 as a float rather than a double so that it matches to
            // nine places; after silence only the history is left, weighted factor / (1 + factor).
            double factor = 0.333f;
            Assert.Equal(tone[1024] * factor / (1 + factor), after[1024], 9);
        }

        [Fact]
        public void FourierToNoteFindsTheFundamental()
        {
            foreach (int octave in new[] { 2, 3, 4 })
            {
                // 110, 220 and 440 Hz are octaves of one note, index 0; the fundamental may read
                // up to 1 Hz low or 2 Hz high.
                double frequency = 440 / Math.Pow(2, 4 - octave);
                FFT.FourierToNote(FFT.GetFFT(Wav.Sine(frequency, 16384, 1600)));
                Assert.Equal(0, FFT.note);
                Assert.Equal(octave, FFT.oct);
                Assert.InRange(FFT.fund, frequency - 1, frequency + 2);
            }
        }

        [Fact]
        public void WindowFunctionsCycleAndAreSaved()
        {
            // Index 6 is expected to be the last window: NextFunction wraps to 0 and saves it, and
            // PreviousFunction wraps back to 6.
            Settings.Set("windowfunction", "6");
            Windowing.Initialize();
            Assert.Equal("Bartlett-Hann window", Windowing.GetFunctionName());
            Windowing.NextFunction();
            Assert.Equal("Rectangular window", Windowing.GetFunctionName());
            Assert.Equal("0", Settings.Get("windowfunction"));
            Windowing.PreviousFunction();
            Assert.Equal("6", Settings.Get("windowfunction"));
            Settings.Set("windowfunction", "2");
            Windowing.Initialize();
            Assert.Equal("Hann window", Windowing.GetFunctionName());

            // A Hann window over five points is 0.5 * (1 - cos(2 * pi * n / 4)), which gives 0,
            // 0.5, 1, 0.5, 0.
            double[] ones = { 1, 1, 1, 1, 1 };
            Windowing.ApplyFunction(ones);
            Assert.Equal(new double[] { 0, 0.5, 1, 0.5, 0 }, ones.Select(v => Math.Round(v, 9)));

            WriteableBitmap graph = Windowing.FunctionGraph(-1);
            Assert.Equal(-1, graph.Pixels[62 * 128]);
            Assert.Equal(-1, graph.Pixels[63 * 128]);
            Assert.Equal(-1, graph.Pixels[64]);
            Assert.Equal(256, graph.Pixels.Count(p => p == -1));
        }

        [Fact]
        public void DSPStretchesMediansAndSmooths()
        {
            DSP dsp = new DSP();
            double[] first = { 1, 2 };
            Assert.Same(first, dsp.StretchBuffer(first));
            Assert.Equal(new double[] { 1, 2, 3, 4 }, dsp.StretchBuffer(new double[] { 3, 4 }));
            Assert.Equal(new double[] { 3, 4, 5, 6 }, dsp.StretchBuffer(new double[] { 5, 6 }));
            Assert.Equal(new double[] { 7, 8, 9 }, dsp.StretchBuffer(new double[] { 7, 8, 9 }));

            // These are three-point medians of the unchanged values, with the ends kept: median(5,
            // 1, 9) = 5 and median(1, 9, 2) = 2.
            double[] spike = { 5, 1, 9, 2, 2 };
            dsp.Median(spike);
            Assert.Equal(new double[] { 5, 5, 2, 2, 2 }, spike);
            int[] bars = { 3, 9, 1, 4 };
            dsp.Median(bars);
            Assert.Equal(new[] { 3, 3, 4, 4 }, bars);
            // Smooth takes integer three-point means and keeps the ends: (3 + 4 + 4) / 3 truncates
            // to 3.
            dsp.Smooth(bars);
            Assert.Equal(new[] { 3, 3, 3, 4 }, bars);
        }

        [Fact]
        public void InterpolatorsBlendTheEnds()
        {
            Assert.Equal(2.5, new LinearInterpolator().Interpolate(0, 10, 0.25));
            // The cubic result fits smoothstep 3t^2 - 2t^3, which is 0.15625 at t = 0.25; times 10
            // that gives 1.5625.
            Assert.Equal(1.5625, new CubicInterpolator().Interpolate(0, 10, 0.25));
            Assert.Equal(5, new CubicInterpolator().Interpolate(0, 10, 0.5));
            Assert.Same(Singleton.Instance<CubicInterpolator>(), Singleton.Instance<CubicInterpolator>());
        }

        [Fact]
        public void GraphicsEffectsChangeEveryPixel()
        {
            WriteableBitmap bmp = new WriteableBitmap(2, 1);
            bmp.Pixels[0] = unchecked((int)0xFF806040);
            bmp.Pixels[1] = unchecked((int)0xFF102030);
            // Fade(bmp, 2) halves every byte, alpha included; Fade(bmp, 3, 4) then scales each
            // byte by 3/4 and truncates, so 127 becomes 95 = 0x5F.
            GraphicsEffects.Fade(bmp, 2);
            Assert.Equal(0x7F403020, bmp.Pixels[0]);
            GraphicsEffects.Fade(bmp, 3, 4);
            Assert.Equal(0x5F302418, bmp.Pixels[0]);
            // Fade2 subtracts 0x20 from each byte and stops at 0, so 0x24 becomes 0x04 and 0x18
            // becomes 0.
            GraphicsEffects.Fade2(bmp, 0x20);
            Assert.Equal(0x3F100400, bmp.Pixels[0]);
            Assert.Equal(0x3F000000, bmp.Pixels[1]);
            bmp.Pixels[0] = 0x00906030;
            GraphicsEffects.Desaturate(bmp, 100);
            Assert.Equal(0x00606060, bmp.Pixels[0]);
            bmp.Pixels[0] = 0x00000000;
            bmp.Pixels[1] = 0x00F0F0F0;
            // Each pixel is expected to be averaged with its left neighbour, (0 + 0xF0) / 2 =
            // 0x78, while the first pixel stays as it is.
            GraphicsEffects.BlurX(bmp, 1);
            Assert.Equal(0x00000000, bmp.Pixels[0]);
            Assert.Equal(0x00787878, bmp.Pixels[1]);
        }
    }
}
