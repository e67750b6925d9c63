// Stand-in for Android's Android.Content: contexts, intents with their extras, resources read from the app's own files.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Hardware.Usb;
using Android.Net;
using Android.OS;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string UsbService = "usb";

        public Java.IO.File FilesDir => new Java.IO.File(Phone.FilesDir());

        public Resources Resources => new Resources();

        /// <summary>
        /// Returns the context itself. On Android this is the single application context, not the
        /// activity.
        /// </summary>
        public Context ApplicationContext => this;

        public AssetManager Assets => new AssetManager();

        public Java.Lang.Object GetSystemService(string sName)
        {
            switch (sName)
            {
                case "vibrator":
                    return new Vibrator();
                case "connectivity":
                    return new ConnectivityManager();
                case InputMethodService:
                    return new InputMethodManager();
                case UsbService:
                    return new UsbManager();
            }
            return null;
        }
    }

    public class Intent : Java.Lang.Object
    {
        internal Type m_oType;
        internal Dictionary<string, object> m_oExtras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context oContext, Type oType)
        {
            m_oType = oType;
        }

        public Intent PutExtra(string sName, string sValue)
        {
            m_oExtras[sName] = sValue;
            return this;
        }

        public Intent PutExtra(string sName, bool bValue)
        {
            m_oExtras[sName] = bValue;
            return this;
        }

        public Intent PutExtra(string sName, byte[] value)
        {
            m_oExtras[sName] = value;
            return this;
        }

        public string GetStringExtra(string sName)
        {
            return m_oExtras.GetValueOrDefault(sName) as string;
        }

        public bool GetBooleanExtra(string sName, bool bDefaultValue)
        {
            return m_oExtras.GetValueOrDefault(sName) is bool bValue ? bValue : bDefaultValue;
        }

        public byte[] GetByteArrayExtra(string sName)
        {
            return m_oExtras.GetValueOrDefault(sName) as byte[];
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Landscape,
        FullUser
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int iId)
        {
            return Phone.String(Phone.ResourceName("String", iId));
        }
    }

    public class Configuration : Java.Lang.Object
    {
    }

    public class AssetManager : Java.Lang.Object
    {
        public global::System.IO.Stream Open(string sFileName)
        {
            return Phone.App.GetManifestResourceStream("Assets/" + sFileName) ?? throw new Java.IO.IOException("No asset " + sFileName);
        }
    }
}
