// Stand-in for Android's Android.OS and Android.Runtime: handlers and messages run through the phone's one main-thread queue.
using System;
using System.Reflection;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public class Message : Java.Lang.Object
    {
        public int What;
        public int Arg1;
        public int Arg2;
        public Java.Lang.Object Obj;
    }

    public class Handler : Java.Lang.Object
    {
        public interface ICallback
        {
            bool HandleMessage(Message msg);
        }

        private ICallback m_oCallback;

        public Handler()
        {
        }

        public Handler(ICallback oCallback)
        {
            m_oCallback = oCallback;
        }

        public Message ObtainMessage(int iWhat)
        {
            return new Message { What = iWhat };
        }

        public Message ObtainMessage(int iWhat, Java.Lang.Object oObj)
        {
            return new Message { What = iWhat, Obj = oObj };
        }

        public Message ObtainMessage(int iWhat, int iArg1, int iArg2)
        {
            return new Message { What = iWhat, Arg1 = iArg1, Arg2 = iArg2 };
        }

        public Message ObtainMessage(int iWhat, int iArg1, int iArg2, Java.Lang.Object oObj)
        {
            return new Message { What = iWhat, Arg1 = iArg1, Arg2 = iArg2, Obj = oObj };
        }

        public bool SendMessage(Message msg)
        {
            return SendMessageDelayed(msg, 0);
        }

        public bool SendMessageDelayed(Message msg, long lDelayMillis)
        {
            return PostDelayed(() => m_oCallback?.HandleMessage(msg), lDelayMillis);
        }

        public bool Post(Action oAction)
        {
            return PostDelayed(oAction, 0);
        }

        /// <summary>
        /// Always returns true. On Android false means the looper is quitting.
        /// </summary>
        public bool PostDelayed(Action oAction, long lDelayMillis)
        {
            Android.App.Phone.Enqueue(this, oAction, lDelayMillis);
            return true;
        }

        /// <summary>
        /// Removes every pending action of this handler, whatever the token. On Android a non-null
        /// token removes only the actions posted with it.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object oToken)
        {
            Android.App.Phone.Dequeue(this);
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long lMilliseconds)
        {
            Android.App.Phone.Say("vibrate: " + lMilliseconds + " ms");
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        private static bool s_bDone;

        // Hands the app's resource ids on to the libraries it uses, once, as Xamarin.Android does
        public static void UpdateIdValues()
        {
            if (s_bDone || Android.App.Phone.App == null)
                return;
            s_bDone = true;
            Android.App.Phone.ResourceClass(null)?.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
    }
}
