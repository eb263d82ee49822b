/*
 * Receives raw capture bytes from the Silverlight pipeline and reinterprets them as 16-bit
 * samples. It keeps every second sample and raises the result on the owning AudioInput. The start,
 * stop and format-change callbacks are empty.
 */
using System;
using System.Windows.Media;


namespace audiotools
{
    public class SilverlightAudioSink : AudioSink
    {
        AudioInput refinput;

        #region audio sink impl.
        protected override void OnCaptureStarted()
        {

        }

        protected override void OnCaptureStopped()
        {

        }

        protected override void OnFormatChange(AudioFormat audioFormat)
        {

        }

        protected override void OnSamples(long sampleTime, long sampleDuration, byte[] sampleData)
        {
            int rd = sampleData.Length;

            short[] results = new short[rd / 2];
            Buffer.BlockCopy(sampleData, 0, results, 0, rd);

            // Takes shorts 0, 2, 4 and so on, giving rd/4 values. For example, 400 bytes become
            // 200 shorts and then 100 doubles.
            double[] doubles = Allocator.CreateBuffer(rd / 4);
            for (int i = 0; i < doubles.Length; i++)
            {
                doubles[i] = results[i * 2];
            }

            //
            // wywołaj zdarzenie
            //
            if (refinput != null)
            {
                refinput.RaiseSampleEvent(doubles);
            }
        }
        #endregion

        public SilverlightAudioSink(AudioInput refin)
        {
            refinput = refin;
        }


    }
}
