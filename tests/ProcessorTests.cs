/*
 * Xunit checks of Processor and the two audio inputs, run on recordings that Wav.Tone prepares.
 * Processor, MeterCalc and the inputs' Current instances are shared, so each test starts from
 * Initialize or Start and ends with Stop. The assembly attribute below runs the tests one after
 * another for the same reason. Callbacks are counted with Interlocked and awaited with
 * Wav.WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace audiotools.tests
{
    public class ProcessorTests
    {
        [Fact]
        public void MicrophoneThroughProcessorDrivesTheMeters()
        {
            Wav.Tone(440, 16384, 3);
            Processor.Initialize(null, new Pipeline(16000, 100));
            MeterCalc.Initialize(480);
            int calls = 0;
            EvaluationJob job = new EvaluationJob(new MeterCalcEvaluator(), (s, e) => Interlocked.Increment(ref calls));
            job.Unprocessed = true;
            job.Visible = true;
            Processor.AddEvaluationJob(job);

            Processor.Start();
            Wav.WaitFor(() => calls >= 3);
            Assert.True(XnaAudioInput.Current.IsRecording);
            // 16384 is half of 32768, so the peak is 20 * log10(0.5) ≈ -6.02 dB and the RMS is
            // 3.01 dB lower.
            Assert.InRange(MeterCalc.CurrentPeak, 20 * Math.Log10(0.5) - 0.1, 20 * Math.Log10(0.5) + 0.02);
            Assert.InRange(MeterCalc.CurrentRMS, 20 * Math.Log10(0.5 / Math.Sqrt(2)) - 0.1, 20 * Math.Log10(0.5 / Math.Sqrt(2)) + 0.1);

            // The 150 ms wait lets calls already under way finish; after that the count must not
            // move during 400 ms while rendering is frozen.
            Processor.FreezeRendering();
            Thread.Sleep(150);
            int frozen = calls;
            Thread.Sleep(400);
            Assert.Equal(frozen, calls);
            Processor.UnfreezeRendering();
            Wav.WaitFor(() => calls > frozen);
            Assert.True(calls > frozen);

            Processor.Stop();
            Assert.False(XnaAudioInput.Current.IsRecording);
            // Once stopped, Processor is expected to refuse new jobs.
            Assert.Throws<InvalidOperationException>(() => Processor.AddEvaluationJob(job));
        }

        [Fact]
        public void JobsAddedWhileTheJobsRunTakeTheNextBuffers()
        {
            Wav.Tone(440, 16384, 2);
            Processor.Initialize(null, new Pipeline(16000, 100));
            int rendered = 0, evaluated = 0;
            RenderingJob wave = new RenderingJob(new WaveRenderer(456, 480), (s, e) => Interlocked.Increment(ref rendered));
            EvaluationJob note = new EvaluationJob(new NoteDetectionEvaluator(), (s, e) => Interlocked.Increment(ref evaluated));
            wave.Visible = note.Visible = true;
            // Each adder adds its job from inside a callback, so the job lists change while jobs
            // run, and the new job must still get the next buffers; an EvaluationJob may have a
            // null evaluator.
            RenderingJob renderAdder = new RenderingJob(new WaveRenderer(456, 480), (s, e) =>
            {
                if (!Processor.RenderingJobs.Contains(wave)) Processor.AddRenderingJob(wave);
            });
            EvaluationJob evalAdder = new EvaluationJob(null, (s, e) =>
            {
                if (!Processor.EvaluationJobs.Contains(note)) Processor.AddEvaluationJob(note);
            });
            renderAdder.Visible = evalAdder.Visible = true;
            Processor.AddRenderingJob(renderAdder);
            Processor.AddEvaluationJob(evalAdder);

            Processor.Start();
            Wav.WaitFor(() => rendered >= 2 && evaluated >= 2);
            Processor.Stop();
            Assert.True(rendered >= 2 && evaluated >= 2);
        }

        [Fact]
        public void SwitchPipelineKeepsRecordingThroughTheNewOne()
        {
            Wav.Tone(440, 16384, 2);
            Processor.Initialize(null, new Pipeline(16000, 100));
            Processor.Start();
            Pipeline next = new Pipeline(16000, 100);
            Normalization normalizer = new Normalization();
            next.AddSignalProcessor(normalizer);

            Processor.SwitchPipeline(next);
            // A gain above 1 shows that buffers already pass through the new pipeline while
            // recording goes on without a restart.
            Wav.WaitFor(() => normalizer.Amplification > 1);

            Assert.Same(next, Processor.AudioPipeline);
            Assert.True(XnaAudioInput.Current.IsRecording);
            Assert.True(normalizer.Amplification > 1);
            Processor.Stop();
        }

        [Fact]
        public void MicrophoneNeedsItsWav()
        {
            // A missing file and an 8000 Hz recording are each expected to make Start throw and to
            // leave recording off.
            Environment.SetEnvironmentVariable("AUDIOTOOLS_MICROPHONE", "/nonexistent.wav");
            Assert.Throws<InvalidOperationException>(() => XnaAudioInput.Current.Start());
            Wav.Tone(440, 16384, 1, 8000);
            Assert.Throws<InvalidOperationException>(() => XnaAudioInput.Current.Start());
            Assert.False(XnaAudioInput.Current.IsRecording);
        }

        [Fact]
        public void SilverlightInputHandsOnTheLeftChannel()
        {
            Wav.Tone(1000, 8000, 1, 16000, 2);
            List<double[]> buffers = new List<double[]>();
            SilverlightAudioInput input = SilverlightAudioInput.Current;
            input.SamplesReady += (s, e) => { lock (buffers) buffers.Add(e.Buffer); };

            input.Start();
            Wav.WaitFor(() => buffers.Count >= 2);
            input.Stop();

            Assert.False(input.IsRecording);
            Assert.Equal(1600, buffers[1].Length);
            // With two channels, the second buffer is expected to hold samples 1600 to 3199 of the
            // left channel, truncated to short.
            double[] left = Wav.Sine(1000, 8000, 3200);
            for (int i = 0; i < 1600; i++)
                Assert.Equal((short)left[1600 + i], buffers[1][i]);
        }
    }
}
