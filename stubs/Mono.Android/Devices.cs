// Stand-in for Android's services on the phone: USB (the scanner stand-in plugs its device in here), network, sound.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Hardware.Usb
{
    public class UsbDevice : Java.Lang.Object
    {
        internal UsbDevice(int iDeviceId, int iVendorId, string sDeviceName)
        {
            DeviceId = iDeviceId;
            VendorId = iVendorId;
            DeviceName = sDeviceName;
        }

        public int DeviceId { get; }

        public int VendorId { get; }

        public string DeviceName { get; }
    }

    public class UsbManager : Java.Lang.Object
    {
        internal static readonly Dictionary<string, UsbDevice> s_oDevices = new Dictionary<string, UsbDevice>();

        public IDictionary<string, UsbDevice> DeviceList => new Dictionary<string, UsbDevice>(s_oDevices);

        /// <summary>
        /// Always true here. On Android this is true only once the user has allowed the app to use
        /// the device.
        /// </summary>
        public bool HasPermission(UsbDevice oDevice)
        {
            return true;
        }
    }
}

namespace Android.Net
{
    public enum ConnectivityType
    {
        Wifi = 1
    }

    public class Uri : Java.Lang.Object
    {
    }

    // The phone is on Wi-Fi
    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();

        public NetworkInfo GetNetworkInfo(ConnectivityType eType)
        {
            return new NetworkInfo();
        }
    }
}

namespace Android.Media
{
    public enum Stream
    {
        Music = 3
    }

    public enum ChannelOut
    {
        Mono = 4
    }

    public enum Encoding
    {
        Pcm16bit = 2
    }

    public enum AudioTrackMode
    {
        Static = 0
    }

    public enum RingtoneType
    {
        Notification = 2
    }

    public class AudioTrack : Java.Lang.Object
    {
        private int m_iSampleRate;
        private int m_iBytes;

        public AudioTrack(Stream eStream, int iSampleRate, ChannelOut eChannel, Encoding eEncoding, int iBufferSize, AudioTrackMode eMode)
        {
            m_iSampleRate = iSampleRate;
        }

        /// <summary>
        /// Keeps only the byte count for Play's log line; the samples are neither kept nor played.
        /// </summary>
        public int Write(byte[] data, int iOffset, int iSize)
        {
            m_iBytes = iSize;
            return iSize;
        }

        public void Play()
        {
            Phone.Say("sound: " + m_iBytes + " bytes of PCM at " + m_iSampleRate + " Hz");
        }
    }

    public class Ringtone : Java.Lang.Object
    {
        public void Play()
        {
            Phone.Say("sound: notification");
        }
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType eType)
        {
            return new Android.Net.Uri();
        }

        public static Ringtone GetRingtone(Context oContext, Android.Net.Uri oUri)
        {
            return new Ringtone();
        }
    }
}
