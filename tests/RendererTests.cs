/*
 * Tests check what the spectrum, analyser and waveform renderers draw, and that a tone fed through
 * the processor is recognised. The constructor resets shared static tables and settings before
 * every test. Two helpers read the lowest byte of pixels in a row-major bitmap and find the row
 * with the largest sum of those bytes. One test runs the processor on a WAV file made by Wav.Tone
 * and waits for its callbacks; the others call Render directly. Settings is shared static state,
 * so a wave mode saved by one renderer is what the next one starts in.
 */
using System;
using System.Linq;
using Xunit;

namespace audiotools.tests
{
    public class RendererTests
    {
        /// <summary>
        /// All zeros; rendering it pushes an earlier tone out of the drawn columns.
        /// </summary>
        static readonly double[] silence = new double[1600];

        public RendererTests()
        {
            // xUnit builds a new instance for each test, so this setup runs before every Fact; the
            // window setting is written before Windowing.Initialize runs.
            LookupTables.Initialize();
            FFT.Initialize(4);
            Settings.Set("windowfunction", "0");
            Windowing.Initialize();
        }

        /// <summary>
        /// Pixels are stored row by row, so with width 3 the pixel at row 47, column 1 is index
        /// 142; only the lowest 8 bits are compared.
        /// </summary>
        static int Pixel(int[] bitmap, int width, int row, int column)
        {
            return bitmap[row * width + column] & 0xFF;
        }

        /// <summary>
        /// Row count is the array length divided by width; if rows tie, IndexOf returns the lowest
        /// one.
        /// </summary>
        static int BrightestRow(int[] bitmap, int width)
        {
            int[] rows = Enumerable.Range(0, bitmap.Length / width)
                .Select(r => Enumerable.Range(0, width).Sum(x => Pixel(bitmap, width, r, x))).ToArray();
            return Array.IndexOf(rows, rows.Max());
        }

        [Fact]
        public void ToneThroughProcessorGivesItsNoteAndRow()
        {
            // Writes one second of 440 Hz at the default 16000 Hz and points AUDIOTOOLS_MICROPHONE
            // at that file before the processor starts.
            Wav.Tone(440, 16384, 1);
            Processor.Initialize(null, new Pipeline(16000, 100));
            // Written by the callbacks; picture ends up holding the latest bitmap delivered.
            int[] picture = null;
            int notes = 0;
            RenderingJob fft = new RenderingJob(new FFTRenderer(360, 512, 512), (s, e) => picture = e.Bitmap);
            fft.Visible = true;
            Processor.AddRenderingJob(fft);
            EvaluationJob note = new EvaluationJob(new NoteDetectionEvaluator(), (s, e) => notes++);
            note.Unprocessed = true;
            note.Visible = true;
            Processor.AddEvaluationJob(note);

            Processor.Start();
            // WaitFor stops after 10 seconds, so a stalled pipeline fails the assertions below
            // instead of hanging.
            Wav.WaitFor(() => notes >= 3 && picture != null);
            Processor.Stop();

            Assert.Equal(0, FFT.note);
            Assert.Equal(4, FFT.oct);
            Assert.InRange(FFT.fund, 430, 450);
            Assert.InRange(BrightestRow(picture, 360), 482, 484);
            // Every pixel's top byte must be 0xFF, so the whole image is opaque.
            Assert.All(picture, p => Assert.Equal(0xFF, (p >> 24) & 0xFF));
        }

        [Fact]
        public void SpectrogramSlidesOrWraps()
        {
            double[] tone = Wav.Sine(2060, 16384, 1600);
            FFTRenderer renderer = new FFTRenderer(3, 64, 64);
            // The assertions keep reading this first array after later Render calls, so they
            // depend on Render reusing one buffer.
            int[] bitmap = renderer.Render(tone);
            Assert.True(Pixel(bitmap, 3, 47, 0) > 100);
            Assert.Equal(0, Pixel(bitmap, 3, 47, 1));
            Assert.Equal(47, BrightestRow(bitmap, 3));

            // With width 3, the tone went to column 0 and these three calls fill columns 1, 2 and
            // then column 0 again, which clears it.
            renderer.Render(silence);
            renderer.Render(silence);
            renderer.Render(silence);
            Assert.Equal(0, Pixel(bitmap, 3, 47, 0));

            // In sliding mode a new column enters at the right edge, column 2, and moves one
            // column left on each later render.
            renderer.Sliding = true;
            renderer.Render(tone);
            Assert.True(Pixel(bitmap, 3, 47, 2) > 100);
            renderer.Render(silence);
            Assert.True(Pixel(bitmap, 3, 47, 1) > 100);
            Assert.Equal(0, Pixel(bitmap, 3, 47, 2));

            FFTRenderer logarithmic = new FFTRenderer(1, 512, 512);
            logarithmic.Logarithmic = true;
            // Expected row counted from the bottom: 511 minus the table value for 440 scaled from
            // 8000 to 512 rows, give or take 4.
            double position = LookupTables.InvFrequencyLog8KHz[440] / 8000 * 512;
            Assert.InRange(BrightestRow(logarithmic.Render(Wav.Sine(440, 16384, 1600)), 1), 511 - position - 4, 511 - position + 4);
        }

        [Fact]
        public void AnalyserDrawsTheTonesBar()
        {
            RTARenderer renderer = new RTARenderer(100, 440, 512);
            int[] bitmap = renderer.Render(Wav.Sine(440, 8000, 1600));
            // Counts the non-zero pixels in each of the 440 rows; the longest row is the tone's
            // bar.
            int[] lengths = Enumerable.Range(0, 440).Select(r => Enumerable.Range(0, 100).Count(x => Pixel(bitmap, 100, r, x) != 0)).ToArray();
            Assert.InRange(Array.IndexOf(lengths, lengths.Max()), 414, 416);
            Assert.InRange(lengths.Max(), 5, 99);
            // The bar's length must equal its unbroken run from column 0, so it is drawn from the
            // left with no gaps.
            Assert.Equal(lengths.Max(), Enumerable.Range(0, 100).TakeWhile(x => Pixel(bitmap, 100, Array.IndexOf(lengths, lengths.Max()), x) != 0).Count());

            renderer.Render(silence);
            // After silence every pixel is opaque black.
            Assert.All(bitmap, p => Assert.Equal(unchecked((int)0xFF000000), p));
        }

        /// <summary>
        /// Renders four samples into a bitmap 2 wide and 100 high, then for each column checks that
        /// the pixels equal to -1 are contiguous. Returns first and last lit row per column: {
        /// first0, last0, first1, last1 }.
        /// </summary>
        static int[] Spans(WaveRenderer renderer)
        {
            int[] bitmap = renderer.Render(new double[] { 16384, 0, 0, -8192 });
            int[] spans = new int[4];
            for (int x = 0; x < 2; x++)
            {
                int[] lit = Enumerable.Range(0, 100).Where(y => bitmap[y * 2 + x] == -1).ToArray();
                Assert.Equal(lit.Last() - lit.First() + 1, lit.Length);
                spans[2 * x] = lit.First();
                spans[2 * x + 1] = lit.Last();
            }
            return spans;
        }

        [Fact]
        public void WaveStylesCycleAndAreSaved()
        {
            // Set before construction so the renderer starts in mode 1; the modes then go 1, 2, 0,
            // and back from 0 to 2.
            Settings.Set("waverendermode", "1");
            WaveRenderer renderer = new WaveRenderer(2, 100);
            Assert.Equal(new[] { 25, 75, 37, 62 }, Spans(renderer));
            renderer.NextRenderMode();
            Assert.Equal(new[] { 25, 50, 50, 62 }, Spans(renderer));
            Assert.Equal("2", Settings.Get("waverendermode"));
            renderer.NextRenderMode();
            Assert.Equal(new[] { 25, 25, 25, 62 }, Spans(renderer));
            Assert.Equal("0", Settings.Get("waverendermode"));
            renderer.PreviousRenderMode();
            Assert.Equal("2", Settings.Get("waverendermode"));
            // A new renderer picks up the saved mode "2" and draws the same spans as mode 2 above.
            Assert.Equal(new[] { 25, 50, 50, 62 }, Spans(new WaveRenderer(2, 100)));
        }
    }
}
