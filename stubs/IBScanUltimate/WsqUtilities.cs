// Plain stand-in for Com.Integratedbiometrics.NbisUtilities.WsqUtilities: no served package encodes WSQ, and a
// WSQ codec would outgrow its callers. Compress does not compress: it writes the WSQ start marker FF A0, the width
// and height (two bytes each, high byte first), the grey pixels row by row and the end marker FF A1.
using System.IO;
using Android.Graphics;

namespace Com.Integratedbiometrics.NbisUtilities
{
    public static class WsqUtilities
    {
        /// <summary>
        /// fBitRate is ignored here, unlike the real encoder.
        /// </summary>
        public static byte[] Compress(Bitmap oBitmap, float fBitRate)
        {
            MemoryStream oStream = new MemoryStream();
            oStream.Write(new byte[] { 0xFF, 0xA0, (byte)(oBitmap.Width >> 8), (byte)oBitmap.Width, (byte)(oBitmap.Height >> 8), (byte)oBitmap.Height });
            for (int y = 0; y < oBitmap.Height; y++)
                for (int x = 0; x < oBitmap.Width; x++)
                    oStream.WriteByte((byte)oBitmap.GetPixel(x, y));
            oStream.Write(new byte[] { 0xFF, 0xA1 });
            return oStream.ToArray();
        }
    }
}
