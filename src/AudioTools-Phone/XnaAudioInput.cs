/*
 * Captures microphone audio through the XNA Microphone API. The constructor subscribes to the
 * default microphone's BufferReady event, sets a 100 ms buffer and sizes a reusable byte array to
 * match. On each BufferReady the data is read, every 16-bit sample is converted to a double and
 * the sample event is raised. IsRecording reports the microphone's own state, not the base flag.
 */
using Microsoft.Xna.Framework.Audio;
using System;

namespace audiotools
{
    public sealed class XnaAudioInput : AudioInput
    {
        Microphone mike;
        int bufferSize;
        byte[] buf;

        public XnaAudioInput()
        {
            mike = Microphone.Default;
            mike.BufferReady += mike_BufferReady;
            mike.BufferDuration = TimeSpan.FromMilliseconds(100);
            // Converts the 100 ms duration into the byte size of one buffer in the microphone's
            // format.
            bufferSize = mike.GetSampleSizeInBytes(mike.BufferDuration);
            buf = new byte[bufferSize];

            
        }

        public static XnaAudioInput Current
        {
            get { return current.Instance; }
        }

        
        #region AudioInput impl.

        public override void Start()
        {
            if (mike != null) mike.Start();
        }

        public override void Stop()
        {
            if (mike != null) mike.Stop();
        }

        public override bool IsRecording
        {
            get
            {
                return mike.State == MicrophoneState.Started;
            }
        }

        #endregion

        double[] GetSamples()
        {
            int rd = mike.GetData(buf);
            // A read shorter than a full buffer yields null, and mike_BufferReady passes that null
            // on to handlers as it is.
            if (rd != bufferSize) return null;

            short[] results = new short[rd / 2];
            Buffer.BlockCopy(buf, 0, results, 0, rd);

            // Every short is kept here, so rd bytes give rd/2 doubles.
            double[] doubles = Allocator.CreateBuffer(rd / 2);
            for (int i = 0; i < doubles.Length; i++)
            {
                doubles[i] = results[i];
            }
            return doubles;
        }

        void mike_BufferReady(object sender, EventArgs e)
        {
            RaiseSampleEvent(GetSamples());
        }

        static Lazy<XnaAudioInput> current = new Lazy<XnaAudioInput>();
    }
}
