namespace audiotools
{
	using System;

	/// <summary>
	/// A container class for various DSP functions.
	/// </summary>
	public class DSP
	{
		private double[] previousBuffer;

		public DSP()
		{}

		/// <summary>
		/// Returns a buffer twice the length of the passed one, including
		/// the last buffer that was handed to this method.
		/// Used for rendering stretched buffers to the screen.
		/// </summary>
		/// <param name="buffer">Buffer to stretch.</param>
		/// <returns>Twice the length buffer.</returns>
		public double[] StretchBuffer(double[] buffer)
		{
			// On the first call, or when the length changes, the buffer is stored in the second
			// half of a fresh doubled array and the input is returned unchanged.
			if (previousBuffer == null)
			{
				previousBuffer = Allocator.CreateBuffer(buffer.Length * 2);
				Array.Copy(buffer, 0, previousBuffer, buffer.Length, buffer.Length);
				return buffer;
			}
			else if (previousBuffer.Length != (buffer.Length * 2))
			{
				if (previousBuffer != null)
					Allocator.ReclaimBuffer(previousBuffer);
				previousBuffer = Allocator.CreateBuffer(buffer.Length * 2);
				Array.Copy(buffer, 0, previousBuffer, buffer.Length, buffer.Length);
				return buffer;
			}
			else
			{
				// Copy the later half over the beginning.
				Array.Copy(previousBuffer, buffer.Length, previousBuffer, 0, buffer.Length);
				// Copy new buffer into the last half.
				Array.Copy(buffer, 0, previousBuffer, buffer.Length, buffer.Length);
				// The returned array belongs to this instance and is overwritten by the next call.
				// With length 2, calls with [a,b] then [c,d] return [a,b] then [a,b,c,d].
				return previousBuffer;
			}
		}

		/// <summary>
		/// Median filters the buffer in place.
		/// </summary>
		public void Median(double[] buffer)
		{
			double prev, cur, next;
			// A separate output keeps each median computed from original neighbours, not already
			// filtered ones.
			double[] output = new double[buffer.Length];

			// Endpoints keep their values, and arrays shorter than three come back unchanged.
			// Example: [1,9,2] becomes [1,2,2].
			for (int i = buffer.Length - 2; i > 0; i--)
			{
				prev = buffer[i - 1];
				cur = buffer[i];
				next = buffer[i + 1];

				output[i] = (cur < next) ? ((prev < cur) ? cur : (prev < next) ? prev : next) :
					((cur < prev) ? cur : (prev < next) ? next : prev);
			}
			if (buffer.Length > 0)
			{
				output[0] = buffer[0];
				output[buffer.Length - 1] = buffer[buffer.Length - 1];
			}
			Array.Copy(output, buffer, buffer.Length);
		}

		public void Median(int[] buffer)
		{
			int prev, cur, next;
			int[] output = new int[buffer.Length];

			for (int i = buffer.Length - 2; i > 0; i--)
			{
				prev = buffer[i - 1];
				cur = buffer[i];
				next = buffer[i + 1];

				output[i] = (cur < next) ? ((prev < cur) ? cur : (prev < next) ? prev : next) :
					((cur < prev) ? cur : (prev < next) ? next : prev);
			}
			if (buffer.Length > 0)
			{
				output[0] = buffer[0];
				output[buffer.Length - 1] = buffer[buffer.Length - 1];
			}
			Array.Copy(output, buffer, buffer.Length);
		}

		public void Smooth(int[] buffer)
		{
			int[] output = new int[buffer.Length];

			// Requires at least one element. Each value is weighted 2:1 against its original
			// predecessor with truncating division, e.g. previous 3 and current 6 give 5.
			output[0] = buffer[0];				
			for (int i = 1; i < buffer.Length; i++)
				output[i] = (buffer[i - 1] + buffer[i] * 2) / 3;
			
			Array.Copy(output, buffer, buffer.Length);
		}
	}
}
