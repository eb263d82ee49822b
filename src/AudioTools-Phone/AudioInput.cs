/*
 * Abstract base for microphone capture sources. Subclasses implement Start and Stop, and they hand
 * each converted block of samples to RaiseSampleEvent, which passes it to the handler assigned
 * through SamplesReady.
 */
namespace audiotools
{
    /// <summary>
    /// Wrapper dla Silverlighta i XNA
    /// </summary>
    public abstract class AudioInput
    {
        protected SamplesReadyEventHandler sampleEvent;
        protected bool isrecording;
        
        public abstract void Start();
        public abstract void Stop();

        public SamplesReadyEventHandler SamplesReady
        {
            get { return sampleEvent; }
            set { sampleEvent = value; }
        }

        public virtual bool IsRecording
        {
            get
            {
              return isrecording; 
            }
            protected set
            {
                isrecording = value;
            }
        }

        /// <summary>
        /// Does nothing when no handler is assigned, so any block captured before SamplesReady is
        /// set is dropped.
        /// </summary>
        internal void RaiseSampleEvent(double[] buffer)
        {
            if (sampleEvent != null)
                sampleEvent(this, new SamplesReadyEventArgs(buffer));
        }

        
    }
}
