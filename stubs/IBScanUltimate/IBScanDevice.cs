// Stand-in for the IBScanUltimate SDK's device (Com.Integratedbiometrics.Ibscanultimate.IBScanDevice): the simulated
// scanner's open device. While a capture is active it sends a preview of its platen about twice a second; a finger
// placed ends the capture with the print as the result. Calls on a closed or unplugged device throw IBScanException.
using System;
using System.Linq;
using Android.Graphics;
using Android.OS;

namespace Com.Integratedbiometrics.Ibscanultimate
{
    public interface IBScanDeviceListener
    {
        void DeviceCommunicationBroken(IBScanDevice device);

        void DeviceImagePreviewAvailable(IBScanDevice device, IBScanDevice.ImageData image);

        void DeviceImageResultAvailable(IBScanDevice device, IBScanDevice.ImageData image, IBScanDevice.ImageType imageType, IBScanDevice.ImageData[] splitImageArray);

        void DeviceImageResultExtendedAvailable(IBScanDevice device, IBScanException imageStatus, IBScanDevice.ImageData image, IBScanDevice.ImageType imageType, int detectedFingerCount, IBScanDevice.ImageData[] segmentImageArray, IBScanDevice.SegmentPosition[] segmentPositionArray);
    }

    public class IBScanDevice : Java.Lang.Object
    {
        private const int PREVIEW_MILLIS = 500;
        private static readonly ImageData s_oBlankPlaten = new ImageData(Enumerable.Repeat((byte)255, 400 * 500).ToArray(), 400, 500);

        private readonly Handler m_oHandler = new Handler();
        private IBScanDeviceListener m_oListener;
        private ImageType m_oCaptureType;
        private bool m_bOpen = true;

        public class ImageType : Java.Lang.Object
        {
            public static readonly ImageType FlatSingleFinger = new ImageType();
            public static readonly ImageType FlatTwoFingers = new ImageType();
            public static readonly ImageType RollSingleFinger = new ImageType();
        }

        public class ImageFormat : Java.Lang.Object
        {
            public static readonly ImageFormat Gray = new ImageFormat();
        }

        public class ImageResolution : Java.Lang.Object
        {
            public static readonly ImageResolution Resolution500 = new ImageResolution();
        }

        public class PropertyId : Java.Lang.Object
        {
            public static readonly PropertyId EnablePowerSaveMode = new PropertyId();
        }

        public class FingerCountState : Java.Lang.Object
        {
        }

        public class FingerQualityState : Java.Lang.Object
        {
        }

        public class PlatenState : Java.Lang.Object
        {
        }

        public class SegmentPosition : Java.Lang.Object
        {
        }

        public class RollingData : Java.Lang.Object
        {
            public int RollingState { get; }

            public int RollingLineX { get; }
        }

        // Grey pixels, 8 bits each, row by row
        public class ImageData : Java.Lang.Object
        {
            internal ImageData(byte[] buffer, int iWidth, int iHeight)
            {
                Buffer = buffer;
                Width = iWidth;
                Height = iHeight;
            }

            public byte[] Buffer { get; }

            public int Width { get; }

            public int Height { get; }

            public Bitmap ToBitmap()
            {
                return Bitmap.CreateBitmap(Buffer.Select(b => unchecked((int)0xFF000000) | (b << 16) | (b << 8) | b).ToArray(), Width, Height, Bitmap.Config.Argb8888);
            }

            public Bitmap ToBitmapScaled(int iWidth, int iHeight)
            {
                return Bitmap.CreateScaledBitmap(ToBitmap(), iWidth, iHeight, true);
            }

            // The simulated scanner does no rolled captures, so it draws no rolling line
            public Bitmap ToBitmapScaled(int iWidth, int iHeight, int iRollingState, int iRollingLineX)
            {
                return ToBitmapScaled(iWidth, iHeight);
            }

            internal ImageData Columns(int iFrom, int iTo)
            {
                byte[] buffer = new byte[(iTo - iFrom) * Height];
                for (int y = 0; y < Height; y++)
                    Array.Copy(Buffer, y * Width + iFrom, buffer, y * (iTo - iFrom), iTo - iFrom);
                return new ImageData(buffer, iTo - iFrom, Height);
            }
        }

        public bool IsCaptureActive
        {
            get
            {
                CheckOpen();
                return m_oCaptureType != null;
            }
        }

        /// <summary>
        /// Always throws once the device is open, because the simulated scanner has no rolled
        /// capture to report. The real SDK gives the rolling state during a rolled capture.
        /// </summary>
        public RollingData RollingInfo
        {
            get
            {
                CheckOpen();
                throw new IBScanException("No rolled capture");
            }
        }

        public void SetScanDeviceListener(IBScanDeviceListener oListener)
        {
            m_oListener = oListener;
        }

        /// <summary>
        /// Ignores the property and the value and only checks that the device is open. The real SDK
        /// applies the setting to the scanner.
        /// </summary>
        public void SetProperty(PropertyId oPropertyId, string sValue)
        {
            CheckOpen();
        }

        /// <summary>
        /// Resolution and capture options are ignored; the stub records only the image type.
        /// </summary>
        public void BeginCaptureImage(ImageType oImageType, ImageResolution oResolution, int iCaptureOptions)
        {
            CheckOpen();
            if (m_oCaptureType != null)
                throw new IBScanException("Capture already active");
            m_oCaptureType = oImageType;
            m_oHandler.PostDelayed(Preview, PREVIEW_MILLIS);
        }

        public void CancelCaptureImage()
        {
            CheckOpen();
            EndCapture();
        }

        public void Close()
        {
            CheckOpen();
            Drop();
        }

        internal void Drop()
        {
            EndCapture();
            m_bOpen = false;
        }

        internal void Break()
        {
            if (!m_bOpen)
                return;
            Drop();
            m_oHandler.Post(() => m_oListener?.DeviceCommunicationBroken(this));
        }

        internal void Place(ImageData oPrint)
        {
            m_oHandler.Post(() =>
            {
                ImageType oImageType = m_oCaptureType;
                if (oImageType == null)
                    return;
                m_oListener?.DeviceImagePreviewAvailable(this, oPrint);
                EndCapture();
                ImageData[] aoSegments = oImageType == ImageType.FlatTwoFingers
                    ? new[] { oPrint.Columns(0, oPrint.Width / 2), oPrint.Columns(oPrint.Width / 2, oPrint.Width) }
                    : new[] { oPrint };
                m_oListener?.DeviceImageResultAvailable(this, oPrint, oImageType, aoSegments);
                m_oListener?.DeviceImageResultExtendedAvailable(this, null, oPrint, oImageType, aoSegments.Length, aoSegments, new SegmentPosition[0]);
            });
        }

        private void Preview()
        {
            if (m_oCaptureType == null)
                return;
            m_oHandler.PostDelayed(Preview, PREVIEW_MILLIS);
            m_oListener?.DeviceImagePreviewAvailable(this, s_oBlankPlaten);
        }

        private void EndCapture()
        {
            m_oCaptureType = null;
            m_oHandler.RemoveCallbacksAndMessages(null);
        }

        private void CheckOpen()
        {
            if (!m_bOpen)
                throw new IBScanException("Device closed or unplugged");
        }
    }
}
