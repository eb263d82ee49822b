/*
 * Event data carrying one block of captured samples converted to doubles.
 */
using System;

namespace audiotools
{
    public class SamplesReadyEventArgs : EventArgs
    {
        public double[] Buffer;

        public SamplesReadyEventArgs(double[] buffer)
        {
            Buffer = buffer;
        }
    }
}
