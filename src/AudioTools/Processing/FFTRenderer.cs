namespace audiotools
{
	using System;

	/// <summary>
	/// The fft view: a spectrogram that draws one column a buffer,
	/// its brightness from the band's level.
	/// </summary>
	public sealed class FFTRenderer : RendererBase
	{
		private Spectrum spectrum;
		private int cursor;

		public bool Logarithmic;
		public bool MedianSmoothing;
		public bool FFTSmoothing;
		public bool Sliding;
		public StretchingMode StretchingMode;

		public override int[] Render(double[] buffer)
		{
			double[] levels = spectrum.Levels(buffer, StretchingMode, FFTSmoothing, MedianSmoothing);

			int column = cursor;
			if (Sliding)
			{
				// Move the picture one column left; the new one goes at the right edge.
				Array.Copy(bitmap, 1, bitmap, 0, bitmap.Length - 1);
				column = bitmapWidth - 1;
			}
			else
				cursor = (cursor + 1) % bitmapWidth;

			for (int row = 0; row < bitmapHeight; row++)
			{
				double level = spectrum.Level(levels, row, bitmapHeight, Logarithmic);
				int brightness = (int)Math.Min(255, 255 * level / Spectrum.FullScale);
				bitmap[row * bitmapWidth + column] = unchecked((int)0xFF000000) | (brightness << 16) | (brightness << 8) | brightness;
			}
			Allocator.ReclaimBuffer(levels);
			return bitmap;
		}

		public FFTRenderer(int width, int height, int bins)
			: base(width, height)
		{
			spectrum = new Spectrum(bins);
			for (int i = 0; i < bitmap.Length; i++)
				bitmap[i] = unchecked((int)0xFF000000);
		}
	}
}
