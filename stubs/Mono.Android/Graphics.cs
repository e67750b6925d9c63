// Stand-in for Android's Android.Graphics: bitmaps over SixLabors.ImageSharp, with real PNG.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Android.Graphics
{
    public struct Color
    {
        private int m_iArgb;

        public Color(int iArgb)
        {
            m_iArgb = iArgb;
        }

        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));

        public static explicit operator int(Color oColor)
        {
            return oColor.m_iArgb;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat
        {
            Png
        }

        public enum Config
        {
            Argb8888
        }

        internal Image<Rgba32> m_oImage;

        public int Width => m_oImage.Width;

        public int Height => m_oImage.Height;

        public static Bitmap CreateBitmap(int[] aiColors, int iWidth, int iHeight, Config eConfig)
        {
            Image<Rgba32> oImage = new Image<Rgba32>(iWidth, iHeight);
            for (int y = 0; y < iHeight; y++)
                for (int x = 0; x < iWidth; x++)
                {
                    uint uArgb = (uint)aiColors[y * iWidth + x];
                    oImage[x, y] = new Rgba32((byte)(uArgb >> 16), (byte)(uArgb >> 8), (byte)uArgb, (byte)(uArgb >> 24));
                }
            return new Bitmap { m_oImage = oImage };
        }

        /// <summary>
        /// The filter flag is ignored, and ImageSharp's default resampler scales the image.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap oSource, int iWidth, int iHeight, bool bFilter)
        {
            return new Bitmap { m_oImage = oSource.m_oImage.Clone(o => o.Resize(iWidth, iHeight)) };
        }

        public int GetPixel(int x, int y)
        {
            Rgba32 oPixel = m_oImage[x, y];
            return (oPixel.A << 24) | (oPixel.R << 16) | (oPixel.G << 8) | oPixel.B;
        }

        /// <summary>
        /// Format and quality are ignored; PNG is always written and true returned.
        /// </summary>
        public bool Compress(CompressFormat eFormat, int iQuality, Stream oStream)
        {
            m_oImage.SaveAsPng(oStream);
            return true;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int iOffset, int iLength)
        {
            return new Bitmap { m_oImage = Image.Load<Rgba32>(new ReadOnlySpan<byte>(data, iOffset, iLength)) };
        }
    }
}
