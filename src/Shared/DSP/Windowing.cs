/*
 * Keeps a list of seven window shapes, each a delegate that builds a weight array for a given
 * length, and a selected index that is saved to and restored from Settings under "windowfunction".
 * Initialize must run first, since every other member reads the list. ApplyFunction multiplies a
 * sample buffer in place by cached weights, which are rebuilt only when the selected shape or the
 * buffer length changes. NextFunction, PreviousFunction and CycleFunctions move and save the
 * index, while GetFunctionName and FunctionGraph report the current shape as text or as a small
 * plotted bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace audiotools
{
    /// <summary>
    /// Class that provides a number of windowing functions to overcome the FFT's stationary signal limitations.
    /// Based on the cool overview on Wikipedia: http://en.wikipedia.org/wiki/Window_function
    /// </summary>
    public static class Windowing
    {
        /// <summary>
        /// Every reader takes this modulo the list count, so CycleFunctions can let it grow past
        /// the end without any lookup going out of range.
        /// </summary>
        private static int currentFunction = 0;
        /// <summary>
        /// Pairs a display name with the delegate that produces its weights.
        /// </summary>
        internal struct FunctionDefinition
        {
            public string name;
            public WindowingFunction function;

            public FunctionDefinition(string name, WindowingFunction function)
            {
                this.name = name;
                this.function = function;
            }
        }
        /// <summary>
        /// Each shape's position here is the number stored in Settings, so reordering the list
        /// changes what saved settings select.
        /// </summary>
        private static List<FunctionDefinition> functions;

        /// <summary>
        /// Every weight is 1, which leaves the samples unchanged.
        /// </summary>
        static double[] Rectangular(int length)
        {
            double[] factors = new double[length];

            for (int i = 0; i < factors.Length; i++)
            {
                factors[i] = 1.0;
            }

            return factors;
        }

        /// <summary>
        /// Rises linearly from 0 at both ends to 1 in the middle: a length of 5 gives 0, 0.5, 1,
        /// 0.5, 0.
        /// </summary>
        static double[] Triangular(int length)
        {
            double len = length;
            double[] factors = new double[length];

            for (int i = 0; i < length; i++)
            {
                factors[i] = (2.0 / (len - 1)) * ((len - 1.0) / 2.0 - Math.Abs(i - (len - 1.0) / 2.0));
            }

            return factors;
        }

        /// <summary>
        /// Raised cosine from 0 at the ends to 1 in the middle: a length of 5 gives 0, 0.5, 1, 0.5,
        /// 0.
        /// </summary>
        static double[] Hann(int length)
        {
            double len = length;
            double[] factors = new double[length];

            for (int i = 0; i < length; i++)
            {
                factors[i] = 0.5 * (1.0 - Math.Cos(Math.PI * 2 * i / (len - 1.0)));
            }

            return factors;
        }

        /// <summary>
        /// Same cosine shape as Hann, but the ends stay at 0.54 − 0.46 = 0.08 instead of 0, and the
        /// centre still reaches 1.
        /// </summary>
        static double[] Hamming(int length)
        {
            double len = length;
            double[] factors = new double[length];

            for (int i = 0; i < length; i++)
            {
                factors[i] = 0.54 - 0.46 * Math.Cos(Math.PI * 2 * i / (len - 1.0));
            }

            return factors;
        }

        static double Sinc(double x)
        {
            return Math.Sin(x * Math.PI) / (x * Math.PI);
        }

        /// <summary>
        /// Maps i onto x from −1 to +1 before taking the sinc, so the end weights are sin(±π)/(±π),
        /// which is effectively 0.
        /// </summary>
        static double[] Lanczos(int length)
        {
            double len = length;
            double[] factors = new double[length];

            for (int i = 0; i < length; i++)
            {
                factors[i] = Sinc(((2.0 * i) / (len - 1.0)) - 1.0);
            }

            return factors;
        }

        /// <summary>
        /// A factor of 0.5 sets the spread to a quarter of (length − 1), so both end samples lie
        /// two spreads out and get exp(−2) ≈ 0.135.
        /// </summary>
        static double[] Gaussian(int length)
        {
            double len = length;
            double[] factors = new double[length];
            double factor = 0.5;

            for (int i = 0; i < length; i++)
            {
                factors[i] = Math.Pow(Math.E, -0.5 * Math.Pow(((i - (len - 1.0) / 2.0) / (factor * (len - 1.0) / 2.0)), 2.0));
            }

            return factors;
        }

        /// <summary>
        /// The ends get 0.62 − 0.48·0.5 − 0.38·1 = 0 and the centre gets 0.62 − 0 + 0.38 = 1.
        /// </summary>
        static double[] BartlettHann(int length)
        {
            double len = length;
            double[] factors = new double[length];
            double a0 = 0.62;
            double a1 = 0.48;
            double a2 = 0.38;

            for (int i = 0; i < length; i++)
            {
                factors[i] = a0 - a1 * Math.Abs(i / (len - 1.0) - 0.5) -
                    a2 * Math.Cos(Math.PI * 2 * i / (len - 1.0));
            }

            return factors;
        }

        /// <summary>
        /// Holds the delegate and weights built last, so GenerateFactors can check whether they
        /// still match.
        /// </summary>
        private static WindowingFunction windowingFunction = null;
        private static double[] scaleFactors = null;
        /// <summary>
        /// Reuses the cached weights when the same shape and length are asked for again, so
        /// repeated calls with equal-sized buffers cost no new allocation.
        /// </summary>
        private static void GenerateFactors(int length)
        {
            WindowingFunction function = functions[currentFunction % functions.Count].function;

            if (windowingFunction != function || scaleFactors == null || scaleFactors.Length != length)
            {
                windowingFunction = function;
                scaleFactors = function(length);
            }
        }

        public static void ApplyFunction(double[] samples)
        {
            GenerateFactors(samples.Length);

            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] *= scaleFactors[i];
            }
        }

        /// <summary>
        /// A weight of 1 maps to the top row and 0 maps to row 62; each point is drawn in two
        /// stacked rows, reaching the last row, 63.
        /// </summary>
        public static WriteableBitmap FunctionGraph(int color)
        {
            WindowingFunction function = functions[currentFunction % functions.Count].function;
            WriteableBitmap bmp = new WriteableBitmap(128, 64);

            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight - 2;
            double[] func = function(width);

            for (int i = 0; i < width; i++)
            {
                // Pixels is a flat row-major array, so the index is row × width + column.
                int j = i + (int)((height - func[i] * height)) * width;
                bmp.Pixels[j] = color;
                bmp.Pixels[j + width] = color;
            }

            return bmp;
        }

        /// <summary>
        /// Unlike NextFunction, this leaves the field unwrapped and reduces only the saved value
        /// modulo the count.
        /// </summary>
        public static void CycleFunctions()
        {
            currentFunction += 1;
            Settings.Set("windowfunction", (currentFunction % functions.Count).ToString());
        }
        public static void NextFunction()
        {
            currentFunction += 1;
            if (currentFunction >= functions.Count)
            {
                currentFunction = 0;
            }
            Settings.Set("windowfunction", (currentFunction % functions.Count).ToString());
        }

        public static void PreviousFunction()
        {
            currentFunction -= 1;
            if (currentFunction < 0)
            {
                currentFunction = functions.Count - 1;
            }
            Settings.Set("windowfunction", (currentFunction % functions.Count).ToString());
        }

        public static string GetFunctionName()
        {
            return functions[currentFunction % functions.Count].name + " window";
        }

        /// <summary>
        /// A negative saved value falls back to the first shape, and a larger one wraps; for
        /// example, 9 with seven shapes selects index 2, Hann.
        /// </summary>
        public static void Initialize()
        {
            functions = new List<FunctionDefinition>();

            functions.Add(new FunctionDefinition("Rectangular", new WindowingFunction(Rectangular)));
            functions.Add(new FunctionDefinition("Triangular", new WindowingFunction(Triangular)));
            functions.Add(new FunctionDefinition("Hann", new WindowingFunction(Hann)));
            functions.Add(new FunctionDefinition("Hamming", new WindowingFunction(Hamming)));
            functions.Add(new FunctionDefinition("Lanczos", new WindowingFunction(Lanczos)));
            functions.Add(new FunctionDefinition("Gaussian", new WindowingFunction(Gaussian)));
            functions.Add(new FunctionDefinition("Bartlett-Hann", new WindowingFunction(BartlettHann)));

            currentFunction = Settings.GetInt("windowfunction");
            if (currentFunction < 0)
            {
                currentFunction = 0;
            }
            else
            {
                currentFunction = currentFunction % functions.Count;
            }
        }
    }
}
