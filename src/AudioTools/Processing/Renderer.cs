/*
 * Renderers draw a buffer into a width×height int array. The base allocates one, and
 * OverrideBuffer puts a caller's array in its place.
 */
namespace audiotools
{
	public abstract class RendererBase
	{
		internal int bitmapWidth;
		internal int bitmapHeight;
		internal int[] bitmap;

		public abstract int[] Render(double[] buffer);

		public void OverrideBuffer(int[] newbuf)
		{
			bitmap = newbuf;
		}

		public RendererBase(int width, int height)
		{
			// Construct placeholder.
			bitmapWidth = width;
			bitmapHeight = height;
			bitmap = new int[bitmapWidth * bitmapHeight];
		}
	}
}
