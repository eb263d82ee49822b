/*
 * Xunit checks of Pipeline. Preprocess turns one input buffer into the working length, Process
 * runs the added signal processors in the order they were added, and each processor is also
 * checked alone. Pipeline(16000, 100) is read here as 16000 Hz and 100 ms, so every preprocessed
 * buffer is expected to hold 1600 samples.
 */
using System;
using Xunit;

namespace audiotools.tests
{
    public class PipelineTests
    {
        [Fact]
        public void BaseRateCopiesTheWorkingLength()
        {
            // At the base rate, 2000 samples are expected to be cut to the first 1600.
            double[] input = Wav.Sine(440, 1000, 2000);
            double[] output = new Pipeline(16000, 100).Preprocess(input, 16000);
            Assert.Equal(1600, output.Length);
            Assert.Equal(input[1599], output[1599]);
        }

        [Fact]
        public void LowerRateIsUpsampledLinearly()
        {
            double[] ramp = new double[800];
            for (int i = 0; i < ramp.Length; i++)
                ramp[i] = i;
            double[] output = new Pipeline(16000, 100).Preprocess(ramp, 8000);
            Assert.Equal(1600, output.Length);
            // The 800 samples are stretched so that both ends line up: output n holds n * 799 /
            // 1599, so output 1599 equals input 799. Every 97th output sample is checked.
            for (int n = 0; n < output.Length; n += 97)
                Assert.Equal(n * 799.0 / 1599.0, output[n], 9);
        }

        [Fact]
        public void WrongInputsAreRefused()
        {
            Pipeline pipeline = new Pipeline(16000, 100);
            // The pipeline refuses a rate above 16000, 700 samples at 8000 Hz where 800 make 100
            // ms, 1599 samples at 16000, and a second MedianFilter unless it is added with false,
            // true.
            Assert.Throws<InvalidOperationException>(() => pipeline.Preprocess(new double[4000], 32000));
            Assert.Throws<InvalidOperationException>(() => pipeline.Preprocess(new double[700], 8000));
            Assert.Throws<InvalidOperationException>(() => pipeline.Preprocess(new double[1599], 16000));
            pipeline.AddSignalProcessor(new MedianFilter());
            Assert.Throws<InvalidOperationException>(() => pipeline.AddSignalProcessor(new MedianFilter()));
            pipeline.AddSignalProcessor(new MedianFilter(), false, true);
        }

        [Fact]
        public void ProcessorsRunInOrder()
        {
            Pipeline pipeline = new Pipeline(16000, 100);
            pipeline.AddSignalProcessor(new Noisegate(64));
            pipeline.AddSignalProcessor(new Normalization());
            double[] buffer = { 10, 100 };
            pipeline.Process(buffer);
            // With the gate first, 10 is under 64 and becomes 0. The expected gain fits a step of
            // 1/16 from 1 toward 32768 / peak: for a peak of 100 that is (327.68 + 15) / 16.
            Assert.Equal(new double[] { 0, 100 * (327.68 + 15) / 16 }, buffer);

            pipeline.ClearSignalProcessors();
            pipeline.AddSignalProcessor(new Normalization());
            pipeline.AddSignalProcessor(new Noisegate(64));
            buffer = new double[] { 10, 100 };
            pipeline.Process(buffer);
            // In the other order, 10 is amplified past 64 first, so the gate keeps it.
            Assert.True(buffer[0] > 64);
        }

        [Fact]
        public void EachProcessorAppliesItsRule()
        {
            Normalization normalization = new Normalization();
            double[] loud = { 16384, -8192 };
            normalization.Process(loud);
            Assert.Equal((2 + 15) / 16.0, normalization.Amplification, 9);
            Assert.Equal(-8192 * normalization.Amplification, loud[1], 9);

            double[] spike = { 1, 9, 2, 3, 3 };
            new MedianFilter().Process(spike);
            Assert.Equal(new double[] { 1, 2, 3, 3, 3 }, spike);

            // The gate clears samples whose size is under 64, positive or negative; 64 itself is
            // kept.
            double[] noisy = { 63, -63, 64, -300 };
            new Noisegate(64).Process(noisy);
            Assert.Equal(new double[] { 0, 0, 64, -300 }, noisy);

            double[] shaped = { 200, 300 };
            new Noiseshaper().Process(shaped);
            Assert.Equal(new double[] { 200, 300 - 72 }, shaped);

            // Samples above 256, here 1000 and 500, are expected to pass both mean filters
            // unchanged.
            double[] mean = { 30, 60, 1000, 90 };
            new Meanfilter(256).Process(mean);
            Assert.Equal(new double[] { 10, (60 + 10) / 3.0, 1000, (90 + 70 / 3.0 + 10) / 3 }, mean);

            double[] aggressive = { 50, 100, 500 };
            new AggressiveMeanfilter(256).Process(aggressive);
            Assert.Equal(new double[] { 10, 22, 500 }, aggressive);
        }
    }
}
