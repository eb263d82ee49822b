/*
 * Signal processors that change a buffer in place. Normalization scales toward a ±32768 peak using
 * a gain averaged over recent buffers; MedianFilter takes a three-point median.
 * SignalProcessorOptions is a list of int pairs whose two-argument Add allows
 * collection-initializer syntax.
 */
namespace audiotools
{
	using System;

	public sealed class SignalProcessorOptions
		: System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, int>>
	{
		public void Add(int k, int v)
		{
			base.Add(new System.Collections.Generic.KeyValuePair<int, int>(k, v));
		}
	}

	public class Normalization : SignalProcessorBase
	{
		private const double maxPower = 32768.0;

		private int historyLen;
		private double[] history;
		private double current;

		public double Amplification { get { return current; } }

		/// <summary>
		/// The scale brings the largest absolute sample to 32768. A peak of 16384 gives 2; a silent
		/// buffer gives 32768, since max becomes 1.
		/// </summary>
		private double ComputeScale(double[] buffer)
		{
			int bufferlen = buffer.Length;
			double min = 0, max = 0;
			for (int i = 0; i < bufferlen; i++)
				if (buffer[i] < min)
					min = buffer[i];
				else if (buffer[i] > max)
					max = buffer[i];

			max = Math.Abs(max);
			min = Math.Abs(min);
			if (min > max)
				max = min;
			if (max == 0)
				max = 1.0;

			return maxPower / max;
		}

		private double Normalize(double scale)
		{
			// Shifts the history one slot right, puts the newest scale at index 0 and averages all
			// 16 entries.
			Array.Copy(history, 0, history, 1, historyLen - 1);
			history[0] = scale;
			double avg = 0.0;
			for (int i = 0; i < historyLen; i++)
				avg += history[i];
			avg = avg / historyLen;
			return avg;
		}

		public sealed override void Process(double[] buffer)
		{
			double scale = ComputeScale(buffer);
			double amp = Normalize(scale);
			// Using the smaller of the averaged and instant scale keeps the scaled peak at or
			// below 32768.
			if (scale < amp)
				amp = scale;

			int workbuflen = buffer.Length;
			for (int i = 0; i < workbuflen; i++)
				buffer[i] *= amp;

			current = amp;
		}

		public Normalization()
		{
			// History starts at 1.0, so the gain builds up over 16 buffers. If the first buffer's
			// scale is 2, the average is (15 + 2) / 16 = 1.0625.
			historyLen = 16;
			history = new double[historyLen];
			for (int i = 0; i < historyLen; i++)
				history[i] = 1.0;
		}
	}

	public class MedianFilter : SignalProcessorBase
	{
		public sealed override void Process(double[] buffer)
		{
			double[] output = Allocator.CreateBuffer(buffer.Length);
			double prev, cur, next;
			
			// Each inner sample becomes the median of itself and its two neighbours; the two end
			// samples are copied unchanged below.
			for (int i = buffer.Length - 2; i > 0; i--)
			{
				prev = buffer[i - 1];
				cur = buffer[i];
				next = buffer[i + 1];

				output[i] = (cur < next) ? ((prev < cur) ? cur :
					(prev < next) ? prev : next) :
					((cur < prev) ? cur : (prev < next) ?
					next : prev);
			}

			output[0] = buffer[0];
			output[buffer.Length - 1] = buffer[buffer.Length - 1];
			System.Array.Copy(output, buffer, output.Length);
			Allocator.ReclaimBuffer(output);
		}
	}
}
