// Stand-in for Silverlight's System.Windows.Media.Imaging.WriteableBitmap: a plain array of ARGB pixels.
using System;

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        public int[] Pixels { get; private set; }
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(WriteableBitmap source)
            : this(source.PixelWidth, source.PixelHeight)
        {
            Array.Copy(source.Pixels, Pixels, Pixels.Length);
        }
    }
}
