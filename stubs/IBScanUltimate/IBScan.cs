// Stand-in for the Integrated Biometrics IBScanUltimate SDK binding (Com.Integratedbiometrics.Ibscanultimate):
// a simulated USB scanner. One scanner is plugged in unless the phone unplugged it; every listener
// call goes through the phone's main-thread queue. PlaceFinger, Unplug and Plug are the phone's hands.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Com.Integratedbiometrics.Ibscanultimate
{
    public class IBScanException : Java.Lang.Exception
    {
        public IBScanException(string sMessage) : base(sMessage)
        {
        }
    }

    public interface IBScanListener
    {
        void ScanDeviceAttached(int deviceId);

        void ScanDeviceDetached(int deviceId);

        void ScanDeviceCountChanged(int deviceCount);

        void ScanDeviceOpenComplete(int deviceIndex, IBScanDevice device, IBScanException exception);
    }

    public class IBScan : Java.Lang.Object
    {
        private const int USB_VENDOR_ID = 0x113F;
        private const int USB_DEVICE_ID = 1001;
        private const string USB_DEVICE_NAME = "/dev/bus/usb/001/001";

        private static readonly UsbDevice s_oUsbDevice = new UsbDevice(USB_DEVICE_ID, USB_VENDOR_ID, USB_DEVICE_NAME);
        private static readonly IBScan s_oInstance = new IBScan();
        private static readonly Handler s_oHandler = new Handler();
        private static IBScanDevice s_oOpenDevice;
        private IBScanListener m_oListener;

        static IBScan()
        {
            UsbManager.s_oDevices[USB_DEVICE_NAME] = s_oUsbDevice;
        }

        public class DeviceDesc : Java.Lang.Object
        {
            public string ProductName => "Simulated IB scanner";

            public string SerialNumber => "SIM0001";
        }

        public static IBScan GetInstance(Context oContext)
        {
            return s_oInstance;
        }

        public static bool IsScanDevice(UsbDevice oDevice)
        {
            return oDevice.VendorId == USB_VENDOR_ID;
        }

        public int DeviceCount => IsPlugged ? 1 : 0;

        private static bool IsPlugged => UsbManager.s_oDevices.ContainsKey(USB_DEVICE_NAME);

        public void SetScanListener(IBScanListener oListener)
        {
            m_oListener = oListener;
        }

        /// <summary>
        /// Always true in this stub. On Android a USB device can be used only after the user grants
        /// permission, which the real SDK checks.
        /// </summary>
        public bool HasPermission(int iDeviceIndex)
        {
            return true;
        }

        /// <summary>
        /// Does nothing here, where permission never needs asking. On Android this asks the user
        /// for access to the USB device.
        /// </summary>
        public void RequestPermission(int iDeviceIndex)
        {
        }

        public DeviceDesc GetDeviceDescription(int iDeviceIndex)
        {
            if (iDeviceIndex < 0 || iDeviceIndex >= DeviceCount)
                throw new IBScanException("No scanner at index " + iDeviceIndex);
            return new DeviceDesc();
        }

        public void OpenDeviceAsync(int iDeviceIndex)
        {
            s_oHandler.Post(() =>
            {
                if (iDeviceIndex < 0 || iDeviceIndex >= DeviceCount)
                {
                    m_oListener?.ScanDeviceOpenComplete(iDeviceIndex, null, new IBScanException("No scanner at index " + iDeviceIndex));
                    return;
                }
                s_oOpenDevice?.Drop();
                s_oOpenDevice = new IBScanDevice();
                m_oListener?.ScanDeviceOpenComplete(iDeviceIndex, s_oOpenDevice, null);
            });
        }

        // The phone places a finger whose print is the image in sFile (PNG, PGM or BMP), made 8-bit grey
        public static void PlaceFinger(string sFile)
        {
            using (Image<L8> oImage = Image.Load<L8>(sFile))
            {
                byte[] buffer = new byte[oImage.Width * oImage.Height];
                oImage.CopyPixelDataTo(buffer);
                s_oOpenDevice?.Place(new IBScanDevice.ImageData(buffer, oImage.Width, oImage.Height));
            }
        }

        public static void Unplug()
        {
            if (!UsbManager.s_oDevices.Remove(USB_DEVICE_NAME))
                return;
            s_oOpenDevice?.Break();
            s_oOpenDevice = null;
            s_oHandler.Post(() =>
            {
                s_oInstance.m_oListener?.ScanDeviceDetached(USB_DEVICE_ID);
                s_oInstance.m_oListener?.ScanDeviceCountChanged(0);
            });
        }

        public static void Plug()
        {
            if (IsPlugged)
                return;
            UsbManager.s_oDevices[USB_DEVICE_NAME] = s_oUsbDevice;
            s_oHandler.Post(() =>
            {
                s_oInstance.m_oListener?.ScanDeviceAttached(USB_DEVICE_ID);
                s_oInstance.m_oListener?.ScanDeviceCountChanged(1);
            });
        }
    }
}
