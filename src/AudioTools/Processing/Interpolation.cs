/*
 * Interpolators blend two samples by a fraction from 0 to 1. Resample upsamples by mapping each
 * output index back onto the input and blending the two nearest samples.
 */
namespace audiotools
{
	using System;

	public abstract class InterpolatorBase
	{
		public abstract double Interpolate(double start, double end,
			double position);
	}

	public sealed class LinearInterpolator : InterpolatorBase
	{
		public override double Interpolate(double start, double end,
			double position)
		{
			return (start * (1 - position)) + (end * position);
		}
	}

	public sealed class CubicInterpolator : InterpolatorBase
	{
		public override double Interpolate(double start, double end,
			double position)
		{
			// Smoothstep easing with 3p² − 2p³: p=0.5 still gives the midpoint, but the curve is
			// flat at both ends.
			return start + ((end - start) * position * position
				* (3 - (2 * position)));
		}
	}

	public class Interpolation
	{
		public static double[] Resample<T>(double[] input, int length)
			where T : InterpolatorBase, new()
		{
			if (length < input.Length)
				throw new InvalidOperationException("Can only upsample right now.");
			if (length == input.Length)
				return input;

			T interpolator = Singleton.Instance<T>();
			double[] output = Allocator.CreateBuffer(length);
			int valEnd = input.Length - 1;
			for (int n = 0; n < length; n++)
			{
				// Example: 3 inputs to length 5 gives valEnd 2. For n=1, idx is 0.5, so samples 0
				// and 1 are blended at 0.5. The last n maps exactly to valEnd, so idx1 never
				// passes the input.
				double idx = (double)n * valEnd / (length - 1);

				int idx0 = (int)Math.Floor(idx);
				int idx1 = (int)Math.Ceiling(idx);
				idx = idx - Math.Floor(idx);

				output[n] = interpolator.Interpolate(input[idx0], input[idx1], idx);
			}
			return output;
		}
	}
}
