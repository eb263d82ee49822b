namespace audiotools
{
	using System;

	/// <summary>
	/// The spectrum that the fft and rta views draw: one display level
	/// per band, the bands spanning 0 Hz to the Nyquist frequency.
	/// </summary>
	internal sealed class Spectrum
	{
		/// <summary>
		/// The display level at which a band is drawn at full.
		/// </summary>
		internal const double FullScale = 15 * 256;

		private DSP dsp = new DSP();
		private int bins;

		/// <summary>
		/// Makes the buffer up to a power of two by the stretching mode,
		/// windows a copy of it, transforms it and reduces it to the bands.
		/// </summary>
		internal double[] Levels(double[] buffer, StretchingMode mode,
			bool fftSmoothing, bool medianSmoothing)
		{
			int size = 1;
			while (size < buffer.Length)
				size <<= 1;

			// Mirror continues the series mirrored; the sliding window takes
			// the newest samples of this buffer after the previous one.
			double[] source = (mode == StretchingMode.SlidingWindow) ? dsp.StretchBuffer(buffer) : buffer;
			int offset = source.Length - size;
			double[] series = Allocator.CreateBuffer(size);
			for (int i = 0; i < size; i++)
				series[i] = (offset >= 0) ? source[offset + i] :
					(i < source.Length) ? source[i] : source[2 * source.Length - 1 - i];

			Windowing.ApplyFunction(series);
			double[] fft = fftSmoothing ? FFT.GetSmoothedFFT(series) : FFT.GetFFT(series);
			Allocator.ReclaimBuffer(series);

			double[] levels = Allocator.CreateBuffer(bins);
			for (int b = 0; b < bins; b++)
			{
				int lo = b * fft.Length / bins;
				int hi = Math.Max(lo + 1, (b + 1) * fft.Length / bins);
				for (int k = lo; k < hi; k++)
					if (fft[k] > levels[b])
						levels[b] = fft[k];
			}
			Allocator.ReclaimBuffer(fft);

			if (medianSmoothing)
				dsp.Median(levels);
			EnergyScaler.Scale(levels);
			return levels;
		}

		/// <summary>
		/// The first band shown on a row (row 0 at the top, the Nyquist frequency),
		/// linear or through the logarithmic table that labels the axis.
		/// </summary>
		private int Band(int row, int height, bool logarithmic)
		{
			double position = (double)(height - 1 - row) / height;
			if (logarithmic)
				position = LookupTables.FrequencyLog8KHz[(int)(8000 * position)] / 8000;
			return Math.Min(bins - 1, (int)(position * bins));
		}

		/// <summary>
		/// The loudest of the bands shown on a row.
		/// </summary>
		internal double Level(double[] levels, int row, int height, bool logarithmic)
		{
			int first = Band(row, height, logarithmic);
			int last = (row == 0) ? bins : Math.Max(first + 1, Band(row - 1, height, logarithmic));
			double level = 0;
			for (int b = first; b < last; b++)
				level = Math.Max(level, levels[b]);
			return level;
		}

		internal Spectrum(int bins)
		{
			this.bins = bins;
		}
	}
}
