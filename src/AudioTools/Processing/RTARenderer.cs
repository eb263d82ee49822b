namespace audiotools
{
	using System;

	/// <summary>
	/// The rta view: the current spectrum as bars from the left edge,
	/// one a row, their length from the band's level.
	/// </summary>
	public sealed class RTARenderer : RendererBase
	{
		private Spectrum spectrum;

		public bool Logarithmic;
		public bool MedianSmoothing;
		public bool FFTSmoothing;

		public override int[] Render(double[] buffer)
		{
			double[] levels = spectrum.Levels(buffer, StretchingMode.Mirror, FFTSmoothing, MedianSmoothing);

			for (int row = 0; row < bitmapHeight; row++)
			{
				double level = spectrum.Level(levels, row, bitmapHeight, Logarithmic);
				int length = (int)Math.Min(bitmapWidth, bitmapWidth * level / Spectrum.FullScale);
				for (int x = 0; x < bitmapWidth; x++)
					bitmap[row * bitmapWidth + x] = (x < length) ? -1 : unchecked((int)0xFF000000);
			}
			Allocator.ReclaimBuffer(levels);
			return bitmap;
		}

		public RTARenderer(int width, int height, int bins)
			: base(width, height)
		{
			spectrum = new Spectrum(bins);
		}
	}
}
