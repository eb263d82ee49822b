/*
 * Draws one buffer as a white trace on a bitmap cleared to opaque black, giving each column an
 * even share of the samples. For each column it finds the lowest sample, the highest and the one
 * of largest magnitude. The style then picks the white span: plus and minus that peak's size for
 * Tunnel, lowest to highest for Full, and otherwise a segment from the previous column's peak to
 * this one. The style is read from the waverendermode setting, and the two mode methods cycle it
 * and save it back.
 */
namespace audiotools
{
	using System;

	/// <summary>
	/// The wave view: the buffer across the width, 0 on the centre
	/// line and full scale at the edges, in the current style.
	/// </summary>
	public sealed class WaveRenderer : RendererBase
	{
		private const double maxPower = 32768.0;
		private WaveRenderStyle style;

		public void NextRenderMode()
		{
			style = (style == WaveRenderStyle.Full) ? WaveRenderStyle.Line : style + 1;
			Settings.Set("waverendermode", ((int)style).ToString());
		}

		public void PreviousRenderMode()
		{
			style = (style == WaveRenderStyle.Line) ? WaveRenderStyle.Full : style - 1;
			Settings.Set("waverendermode", ((int)style).ToString());
		}

		private int Row(double value)
		{
			// With a height of 480 the centre is 240, so a value of 16384 maps to 240 - 120 = row
			// 120, and -32768 maps to 480, which is clamped to 479.
			int row = (int)((bitmapHeight / 2) - value * (bitmapHeight / 2) / maxPower);
			return Math.Max(0, Math.Min(bitmapHeight - 1, row));
		}

		public override int[] Render(double[] buffer)
		{
			for (int i = 0; i < bitmap.Length; i++)
				bitmap[i] = unchecked((int)0xFF000000);

			double previous = 0;
			for (int x = 0; x < bitmapWidth; x++)
			{
				// The samples that fall in this column.
				int start = x * buffer.Length / bitmapWidth;
				int end = Math.Max(start + 1, (x + 1) * buffer.Length / bitmapWidth);
				double min = buffer[start], max = buffer[start], peak = buffer[start];
				for (int i = start; i < end; i++)
				{
					min = Math.Min(min, buffer[i]);
					max = Math.Max(max, buffer[i]);
					if (Math.Abs(buffer[i]) > Math.Abs(peak))
						peak = buffer[i];
				}

				int top, bottom;
				switch (style)
				{
					case WaveRenderStyle.Tunnel:
						top = Row(Math.Abs(peak)); bottom = Row(-Math.Abs(peak)); break;
					case WaveRenderStyle.Full:
						top = Row(max); bottom = Row(min); break;
					default:
						// A line joining each column's peak to the previous one.
						double from = (x == 0) ? peak : previous;
						top = Row(Math.Max(peak, from));
						bottom = Row(Math.Min(peak, from)); break;
				}
				previous = peak;
				for (int y = top; y <= bottom; y++)
					bitmap[y * bitmapWidth + x] = -1;
			}
			return bitmap;
		}

		public WaveRenderer(int width, int height)
			: base(width, height)
		{
			int mode = Settings.GetInt("waverendermode");
			style = (mode < 0) ? WaveRenderStyle.Line : (WaveRenderStyle)(mode % 3);
		}
	}
}
