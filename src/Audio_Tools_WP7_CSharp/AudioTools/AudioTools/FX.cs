/*
 * Holds in-place transforms of two kinds: processors that rewrite a buffer of double samples (a
 * gate, a remainder-feedback shaper and two recursive averagers), and bitmap effects that unpack
 * each 32-bit pixel into alpha, red, green and blue bytes, change them and pack them back into the
 * same slot. The sample processors derive from SignalProcessorBase. Three of them keep history in
 * fields between Process calls, so one instance carries its state from the end of one buffer into
 * the start of the next. Allocator hands out sample buffers for the metering code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace audiotools{
	public abstract class Noisefilter {
		public abstract void Filter(double[] f);
	}
    public abstract class SignalProcessorBase {
        public abstract void Process(double[] buffer);
    }
    public sealed class Noisegate : SignalProcessorBase {
        private double cutoff = 64;

        public Noisegate(double cutoff) {
            this.cutoff = cutoff;
        }

        /// <summary>
        /// Zeroes each sample strictly inside the open range (-cutoff, cutoff) and leaves the rest
        /// as they are; with cutoff 64, a sample of 63.9 becomes 0 while -64 stays -64.
        /// </summary>
        public override void Process(double[] f) {
            for(int i = 0, n = f.Length; i < n; i++) {
                if(f[i] < cutoff && f[i] > -cutoff) {
                    f[i] = 0;
                }
            }
        }
    }
    public sealed class Noiseshaper : SignalProcessorBase {
        private const double cutoff = 128;
        private double prev = 0;

        public Noiseshaper() { }

        /// <summary>
        /// Each sample has the previous sample's remainder modulo 128 subtracted from it, and Floor
        /// keeps that remainder in [0, 128) for negative samples as well. Example: 300 / 128 =
        /// 2.34375, so its remainder is 0.34375 * 128 = 44, and a following 100 becomes 56; -10
        /// leaves 118. The subtraction must come before prev is overwritten, and prev survives
        /// between calls, so a buffer's first sample uses the last remainder of the previous
        /// buffer.
        /// </summary>
        public override void Process(double[] f) {
            for(int i = 0, n = f.Length; i < n; i++) {
                double mod_f = f[i] / cutoff;
                mod_f = (mod_f - Math.Floor(mod_f)) * cutoff;
                f[i] -= prev;
                prev = mod_f;
            }
        }
    }
    public sealed class Meanfilter : SignalProcessorBase {
        private double prev = 0, pprev = 0;
        private double cutoff = 256;

        public Meanfilter(double cutoff) {
            this.cutoff = cutoff;
        }

        /// <summary>
        /// Samples inside (-cutoff, cutoff) become the mean of themselves and the two previous
        /// outputs of this branch, so the averaging is recursive: smoothed values, not raw input,
        /// feed the history. Samples at or beyond the cutoff pass through unchanged and leave the
        /// history alone. Example from a zero history: 30 becomes 10, then a second 30 becomes (30
        /// + 10 + 0) / 3, about 13.33.
        /// </summary>
        public override void Process(double[] f) {
            for(int i = 0, n = f.Length; i < n; i++) {
                if(f[i] < cutoff && f[i] > -cutoff) {
                    f[i] = (f[i] + prev + pprev) / 3;
                    pprev = prev;
                    prev = f[i];
                }
            }
        }
    }
    public sealed class AggressiveMeanfilter : SignalProcessorBase {
        private double prev = 0, pprev = 0, ppprev = 0, pppprev = 0;
        private double cutoff = 256;

        public AggressiveMeanfilter(double cutoff) {
            this.cutoff = cutoff;
        }

        /// <summary>
        /// Same rule as Meanfilter with four earlier outputs and a divisor of 5; from a zero
        /// history, an input of 50 becomes 10. The history shifts oldest first so no value is
        /// overwritten before it moves.
        /// </summary>
        public override void Process(double[] f) {
            for(int i = 0, n = f.Length; i < n; i++) {
                if(f[i] < cutoff && f[i] > -cutoff) {
                    f[i] = (f[i] + prev + pprev + ppprev + pppprev) / 5;
                    pppprev = ppprev;
                    ppprev = pprev;
                    pprev = prev;
                    prev = f[i];
                }
            }
        }
    }
    public class Allocator {
        private static List<double[]> buffers = new List<double[]>();
        private static List<double[]> inflight = new List<double[]>();
        private static object allocatorLock = new object();

        /// <summary>
        /// Returns a new zero-filled array of the requested length on every call; a negative length
        /// makes the array creation throw.
        /// </summary>
        public static double[] CreateBuffer(int length) {
            return new double[length];
        }
        public static void ReclaimBuffer(double[] buf) {
        }
    }
	public static class GraphicsEffects {
        /// <summary>
        /// Integer-divides every channel, alpha included, by divisor: 0xFF804020 with divisor 2
        /// becomes 0x7F402010. A divisor of 0 throws DivideByZeroException.
        /// </summary>
        public static void Fade(WriteableBitmap bmp, int divisor) {
            for(int i = 0; i < bmp.Pixels.Length; i++) {
                int p = bmp.Pixels[i];
                // Going through uint makes the shift logical, so alpha comes out as 0 to 255
                // rather than a negative number.
                byte a = (byte)((uint)(p & unchecked((int)0xFF000000)) >> 24);
                byte r = (byte)((p & 0xFF0000) >> 16);
                byte g = (byte)((p & 0xFF00) >> 8);
                byte b = (byte)(p & 0xFF);
                a = (byte)(a / divisor);
                r = (byte)(r / divisor);
                g = (byte)(g / divisor);
                b = (byte)(b / divisor);
                // Alpha values of 128 and above land in the sign bit, which is how the packed int
                // stores them.
                p = (a << 24) + (r << 16) + (g << 8) + b;
                bmp.Pixels[i] = p;
            }
        }
        /// <summary>
        /// Scales each channel by mul/div, multiplying first so integer division loses less: a
        /// channel of 200 with mul 3 and div 4 gives 150. The byte cast keeps only the low 8 bits,
        /// so results stay within 0 to 255 only while mul does not exceed div.
        /// </summary>
        public static void Fade(WriteableBitmap bmp, int mul, int div) {
            for(int i = 0; i < bmp.Pixels.Length; i++) {
                int p = bmp.Pixels[i];
                byte a = (byte)((((uint)(p & unchecked((int)0xFF000000))) >> 24) * mul / div);
                byte r = (byte)((((p & 0xFF0000) >> 16)) * mul / div);
                byte g = (byte)((((p & 0xFF00) >> 8)) * mul / div);
                byte b = (byte)(((p & 0xFF)) * mul / div);
                p = (a << 24) + (r << 16) + (g << 8) + b;
                bmp.Pixels[i] = p;
            }
        }
        /// <summary>
        /// Subtracts sub from every channel, alpha included, and floors at 0: with sub 16, a
        /// channel of 200 becomes 184 and one of 10 becomes 0.
        /// </summary>
        public static void Fade2(WriteableBitmap bmp, int sub) {
            for(int i = 0; i < bmp.Pixels.Length; i++) {
                int p = bmp.Pixels[i];
                int a_t = (int)(((uint)(p & unchecked((int)0xFF000000))) >> 24) - sub;
                int r_t = (((p & 0xFF0000) >> 16)) - sub;
                int g_t = (((p & 0xFF00) >> 8)) - sub;
                int b_t = (((p & 0xFF))) - sub;
                byte a = a_t < 0 ? (byte)0 : (byte)a_t;
                byte r = r_t < 0 ? (byte)0 : (byte)r_t;
                byte g = g_t < 0 ? (byte)0 : (byte)g_t;
                byte b = b_t < 0 ? (byte)0 : (byte)b_t;
                p = (a << 24) + (r << 16) + (g << 8) + b;
                bmp.Pixels[i] = p;
            }
        }
        /// <summary>
        /// Moves each pixel's red, green and blue toward their integer average by pc percent and
        /// keeps alpha. pc 0 returns at once and pc 100 writes the average exactly. Otherwise each
        /// term is divided separately: r 200, g 100, b 0 (average 100) at pc 50 give 150, 100, 50.
        /// The clamp keeps values of pc outside 0 to 100 from wrapping.
        /// </summary>
        public static void Desaturate(WriteableBitmap bmp, int pc) {
            if(pc == 0) {
                return;
            }
            int counter = bmp.Pixels.Length;
            for(int i = 0; i < counter; i++) {
                int p = bmp.Pixels[i];
                byte a = (byte)((uint)(p & unchecked((int)0xFF000000)) >> 24);
                int r = (p & 0xFF0000) >> 16;
                int g = (p & 0xFF00) >> 8;
                int b = (p & 0xFF);
                int avg = (r + g + b) / 3;
                byte r_t, g_t, b_t;
                if(pc == 100) {
                    r_t = g_t = b_t = (byte)avg;
                } else {
                    r = (r * (100 - pc) / 100) + (avg * pc / 100);
                    g = (g * (100 - pc) / 100) + (avg * pc / 100);
                    b = (b * (100 - pc) / 100) + (avg * pc / 100);
                    r_t = (byte)(r < 0 ? 0 : r > 0xFF ? 0xFF : r);
                    g_t = (byte)(g < 0 ? 0 : g > 0xFF ? 0xFF : g);
                    b_t = (byte)(b < 0 ? 0 : b > 0xFF ? 0xFF : b);
                }
                p = (a << 24) + (r_t << 16) + (g_t << 8) + b_t;
                bmp.Pixels[i] = p;
            }
        }
        /// <summary>
        /// Each pixel becomes the average of 2*rx samples along the flat pixel index (offsets -rx
        /// to rx-1) plus 2*ry samples at whole-row steps, so offset 0 counts the pixel once in each
        /// loop. Indices are clamped to the ends of the pixel array, so horizontal neighbours past
        /// a row edge come from the adjacent row. With rx and ry both 0, cc stays 0 and the
        /// division throws.
        /// </summary>
        public static void Blur2D(WriteableBitmap bmp, int rx, int ry) {
            // Neighbours are read from bmp2, a bitmap constructed from bmp before the loop, while
            // results are written into bmp, so averages are taken from pixels that have not yet
            // been blurred.
            WriteableBitmap bmp2 = new WriteableBitmap(bmp);
            int counter = bmp.Pixels.Length;
            for(int i = 0; i < counter; i++) {
                int p = bmp.Pixels[i];
                int cc = 0, pw = bmp.Pixels.Length, pwi = bmp.PixelWidth;
                int rt = 0, gt = 0, bt = 0, at = 0;
                int[] pixels_copy = bmp2.Pixels;
                for(int f = -rx; f < rx; f++) {
                    int pp = i + f;
                    pp = pp < 0 ? 0 : pp >= pw ? pw - 1 : pp;
                    int ppp = pixels_copy[pp];
                    at += (int)(((uint)(ppp & unchecked((int)0xFF000000))) >> 24);
                    rt += (ppp & 0xFF0000) >> 16;
                    gt += (ppp & 0xFF00) >> 8;
                    bt += ppp & 0xFF;
                    cc++;
                }
                for(int f = -ry; f < ry; f++) {
                    int pp = i + f * pwi;
                    pp = pp < 0 ? 0 : pp >= pw ? pw - 1 : pp;
                    int ppp = pixels_copy[pp];
                    at += (int)(((uint)(ppp & unchecked((int)0xFF000000))) >> 24);
                    rt += (ppp & 0xFF0000) >> 16;
                    gt += (ppp & 0xFF00) >> 8;
                    bt += ppp & 0xFF;
                    cc++;
                }
                at /= cc; rt /= cc; gt /= cc; bt /= cc;
                byte at_t = (byte)at, rt_t = (byte)rt, gt_t = (byte)gt, bt_t = (byte)bt;
                p = (at_t << 24) + (rt_t << 16) + (gt_t << 8) + bt_t;
                bmp.Pixels[i] = p;
            }
        }
        /// <summary>
        /// Horizontal-only version of Blur2D over 2*radius samples. At i = 0 with radius 2, the
        /// offsets -2, -1, 0 and 1 clamp to indices 0, 0, 0 and 1, so pixel 0 is weighted three
        /// times and pixel 1 once, with cc = 4. A radius of 0 leaves cc at 0 and the division
        /// throws.
        /// </summary>
        public static void BlurX(WriteableBitmap bmp, int radius) {
            WriteableBitmap bmp2 = new WriteableBitmap(bmp);
            int counter = bmp.Pixels.Length;
            for(int i = 0; i < counter; i++) {
                int p = bmp.Pixels[i];
                int cc = 0, pw = bmp.Pixels.Length, pwi = bmp.PixelWidth;
                int rt = 0, gt = 0, bt = 0, at = 0;
                int[] pixels_copy = bmp2.Pixels;
                for(int f = -radius; f < radius; f++) {
                    int pp = i + f;
                    pp = pp < 0 ? 0 : pp >= pw ? pw - 1 : pp;
                    int ppp = pixels_copy[pp];
                    at += (int)(((uint)(ppp & unchecked((int)0xFF000000))) >> 24);
                    rt += (ppp & 0xFF0000) >> 16;
                    gt += (ppp & 0xFF00) >> 8;
                    bt += ppp & 0xFF;
                    cc++;
                }
                at /= cc; rt /= cc; gt /= cc; bt /= cc;
                byte at_t = (byte)at, rt_t = (byte)rt, gt_t = (byte)gt, bt_t = (byte)bt;
                p = (at_t << 24) + (rt_t << 16) + (gt_t << 8) + bt_t;
                bmp.Pixels[i] = p;
            }
        }
        /// <summary>
        /// Vertical-only version that steps by PixelWidth. Rows past the top or bottom clamp to the
        /// first or last pixel of the array, not to the same column: with width 100, i = 5 and
        /// radius 1, offset -1 gives index -95, which clamps to 0, so the result averages pixels 0
        /// and 5.
        /// </summary>
        public static void BlurY(WriteableBitmap bmp, int radius) {
            WriteableBitmap bmp2 = new WriteableBitmap(bmp);
            int counter = bmp.Pixels.Length;
            for(int i = 0; i < counter; i++) {
                int p = bmp.Pixels[i];
                int cc = 0, pw = bmp.Pixels.Length, pwi = bmp.PixelWidth;
                int rt = 0, gt = 0, bt = 0, at = 0;
                int[] pixels_copy = bmp2.Pixels;
                for(int f = -radius; f < radius; f++) {
                    int pp = i + f * pwi;
                    pp = pp < 0 ? 0 : pp >= pw ? pw - 1 : pp;
                    int ppp = pixels_copy[pp];
                    at += (int)(((uint)(ppp & unchecked((int)0xFF000000))) >> 24);
                    rt += (ppp & 0xFF0000) >> 16;
                    gt += (ppp & 0xFF00) >> 8;
                    bt += ppp & 0xFF;
                    cc++;
                }
                at /= cc; rt /= cc; gt /= cc; bt /= cc;
                byte at_t = (byte)at, rt_t = (byte)rt, gt_t = (byte)gt, bt_t = (byte)bt;
                p = (at_t << 24) + (rt_t << 16) + (gt_t << 8) + bt_t;
                bmp.Pixels[i] = p;
            }
        }
    }
}
