/*
 * Holds two ordered lists of signal processors and brings every input buffer to one working
 * length. Preprocess must come first: it returns a new buffer (resampled or truncated), reclaims
 * the input and runs the pre-processors on the new buffer. Process then runs the main processors
 * on that buffer in place. Example: Pipeline(16000, 100) gives a workingLength of 1600.
 */
namespace audiotools
{
	using System;
	using System.Collections.Generic;

	public class Pipeline
	{
		private const double maxPower = 32768.0;
		private int baseFrequency;
		private int bufferLength;
		private int workingLength;
		private double[] resampledBuffer;

		public int Frequency { get { return baseFrequency; } }
		
		// The signal processors. The order matters.
		List<SignalProcessorBase> presps;
		List<SignalProcessorBase> sps;

		public IEnumerable<SignalProcessorBase> SignalProcessors
		{
			get
			{
				foreach (SignalProcessorBase spb in presps)
					yield return spb;
				foreach (SignalProcessorBase spb in sps)
					yield return spb;
			}
		}

		private double[] ResampleIfNecessary(double[] input, int freq)
		{
			// Do we need to upsample? Do we have to downsample? If so, we can't.
			double[] output = null;
			if (freq < baseFrequency)
			{
				// Example: with base 16000 and buflen 100, an input at 8000 must be exactly 800
				// samples long and is then upsampled to 1600.
				int inputLen = (bufferLength * freq) / 1000;
				if (input.Length != inputLen)
					throw new InvalidOperationException("Input buffer length not as expected.");

				output = Interpolation.Resample<LinearInterpolator>(input, workingLength);
			}
			else if (freq > baseFrequency)
			{
				throw new InvalidOperationException("Can't downsample.");
			}
			else
			{
				// At the base frequency the input may be longer than needed; only its first
				// workingLength samples are copied.
				if (input.Length < workingLength)
					throw new InvalidOperationException("Buffer size not as expected.");
				output = Allocator.CreateBuffer(workingLength);
				System.Array.Copy(input, output, workingLength);
			}
			return output;
		}

		public void AddSignalProcessor(SignalProcessorBase sp,
			bool preproc = false, bool duplicates = false)
		{
			// Unless duplicates is true, a processor is refused if one of exactly the same runtime
			// type is already in the chosen list.
			List<SignalProcessorBase> list = (preproc) ? presps : sps;
			if (!duplicates)
				foreach (SignalProcessorBase item in list)
					if (item.GetType() == sp.GetType())
						throw new InvalidOperationException("Trying to add a duplicate of a signal processor.");
			list.Add(sp);
		}

		public void ClearSignalProcessors(bool preproc = false)
		{
			if (preproc)
				presps.Clear();
			else
				sps.Clear();
		}

		public double[] Preprocess(double[] input, int freq)
		{
			// The field keeps the most recent preprocessed buffer, and that same buffer is
			// returned to the caller.
			resampledBuffer = ResampleIfNecessary(input, freq);
			Allocator.ReclaimBuffer(input);
			foreach (SignalProcessorBase sp in presps)
				sp.Process(resampledBuffer);
			return resampledBuffer;
		}

		public void Process(double[] input)
		{
			foreach (SignalProcessorBase sp in sps)
				sp.Process(input);
		}

		public Pipeline(int freq, int buflen)
		{
			baseFrequency = freq;
			bufferLength = buflen;
			workingLength = (buflen * freq) / 1000;
			sps = new List<SignalProcessorBase>();
			presps = new List<SignalProcessorBase>();
		}
	}
}
