// Stand-in for Android: the phone that runs the app. It keeps the activity stack, runs the one
// main-thread queue by the real clock, inflates the app's own layout files and reads its strings,
// and takes the controls that stubs/Phone and the tests share. What the phone shows or does
// besides its screen (toasts, alerts, vibration, sounds, results) goes to Lines and to Echo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Phone
    {
        private class Work
        {
            public long Due;
            public long Seq;
            public object Owner;
            public Action Action;
        }

        private class MenuItem : IMenuItem
        {
            public int ItemId { get; set; }
        }

        private const int SCREEN_WIDTH = 1280;
        private const int SCREEN_HEIGHT = 800;
        private static readonly XNamespace ANDROID = "http://schemas.android.com/apk/res/android";

        private static readonly List<Work> s_oQueue = new List<Work>();
        private static readonly List<Activity> s_oStack = new List<Activity>();
        private static long s_lSeq;
        private static Thread s_oMainThread;
        private static string s_sTempFilesDir;

        public static Assembly App { get; private set; }

        public static List<string> Lines { get; } = new List<string>();

        public static Action<string> Echo;

        public static Activity Top => s_oStack.LastOrDefault();

        // A phone anew, with the app's launcher activity started
        public static void Launch(Assembly oApp)
        {
            lock (s_oQueue)
                s_oQueue.Clear();
            s_oStack.Clear();
            Lines.Clear();
            App = oApp;
            Android.Runtime.ResourceIdManager.UpdateIdValues();
            s_oMainThread = Thread.CurrentThread;
            System.Type oLauncher = oApp.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Start(new Intent(null, oLauncher), null, -1);
            RunQueue();
        }

        // As another app would: the result is said when it comes back
        public static void StartForResult(string sActivity, IDictionary<string, object> oExtras)
        {
            Intent oIntent = new Intent(null, App.GetTypes().First(t => t.Name == sActivity && typeof(Activity).IsAssignableFrom(t)));
            foreach (KeyValuePair<string, object> oExtra in oExtras)
                oIntent.m_oExtras[oExtra.Key] = oExtra.Value;
            Start(oIntent, null, 0);
            RunQueue();
        }

        public static void Tap(string sView)
        {
            View oView = Find(sView);
            if (oView.Enabled)
                oView.Tap();
            RunQueue();
        }

        public static void Select(string sView, int iPosition)
        {
            ((Spinner)Find(sView)).SetSelection(iPosition);
            RunQueue();
        }

        public static void Type(string sView, string sText)
        {
            ((EditText)Find(sView)).Text = sText;
            RunQueue();
        }

        public static void Up()
        {
            Top.OnOptionsItemSelected(new MenuItem { ItemId = Android.Resource.Id.Home });
            RunQueue();
        }

        public static void Back()
        {
            Top.Finish();
            RunQueue();
        }

        public static void Wait(double dSeconds)
        {
            long lEnd = Environment.TickCount64 + (long)(dSeconds * 1000);
            while (Environment.TickCount64 < lEnd)
            {
                RunQueue();
                Thread.Sleep(10);
            }
            RunQueue();
        }

        // Runs the main thread's work that is due
        public static void RunQueue()
        {
            s_oMainThread = Thread.CurrentThread;
            while (true)
            {
                Work oWork;
                lock (s_oQueue)
                {
                    long lNow = Environment.TickCount64;
                    oWork = s_oQueue.Where(w => w.Due <= lNow).OrderBy(w => w.Due).ThenBy(w => w.Seq).FirstOrDefault();
                    if (oWork == null)
                        return;
                    s_oQueue.Remove(oWork);
                }
                oWork.Action();
            }
        }

        public static View Find(string sView)
        {
            return Top?.m_aoViews.FirstOrDefault(v => v.m_sName == sView) ?? throw new ArgumentException("No view " + sView + " on the screen");
        }

        public static string Screen()
        {
            Activity oActivity = Top;
            if (oActivity == null)
                return "(home screen)";
            StringBuilder oScreen = new StringBuilder("== " + oActivity.ActionBar.Title);
            if (!string.IsNullOrEmpty(oActivity.ActionBar.Subtitle))
                oScreen.Append(" - " + oActivity.ActionBar.Subtitle);
            oScreen.AppendLine(" ==");
            foreach (View oView in oActivity.m_aoViews.Where(v => v.m_sName != null))
                oScreen.AppendLine(oView.m_sName + " " + oView.GetType().Name + " " + oView.Show() + (oView.Enabled ? "" : " (disabled)"));
            return oScreen.ToString();
        }

        public static void Say(string sLine)
        {
            Lines.Add(sLine);
            Echo?.Invoke(sLine);
        }

        internal static string FilesDir()
        {
            string sDir = Environment.GetEnvironmentVariable("PHONE_FILES");
            if (string.IsNullOrEmpty(sDir))
                sDir = s_sTempFilesDir ??= Directory.CreateTempSubdirectory("phone").FullName;
            return sDir;
        }

        internal static void Enqueue(object oOwner, Action oAction, long lDelayMillis)
        {
            lock (s_oQueue)
                s_oQueue.Add(new Work { Due = Environment.TickCount64 + lDelayMillis, Seq = s_lSeq++, Owner = oOwner, Action = oAction });
        }

        internal static void Dequeue(object oOwner)
        {
            lock (s_oQueue)
                s_oQueue.RemoveAll(w => w.Owner == oOwner);
        }

        internal static void RunOnUiThread(Action oAction)
        {
            if (Thread.CurrentThread == s_oMainThread)
                oAction();
            else
                Enqueue(null, oAction, 0);
        }

        internal static void Start(Intent oIntent, Activity oCaller, int iRequestCode)
        {
            Activity oActivity = (Activity)Activator.CreateInstance(oIntent.m_oType, true);
            oActivity.Intent = oIntent;
            oActivity.m_oCaller = oCaller;
            oActivity.m_iRequestCode = iRequestCode;
            oActivity.IsTaskRoot = s_oStack.Count == 0;
            // Only OnPause reaches the activity being covered. Android would also stop it with
            // onStop once the new one shows, and that never happens here.
            if (Top != null)
                Pause(Top);
            s_oStack.Add(oActivity);
            // The new activity goes from OnCreate straight to OnResume below with no OnStart,
            // unlike Android, which calls onStart between the two.
            oActivity.OnCreate(null);
            if (oActivity.m_bFinishing)
                return;
            foreach (View oView in oActivity.m_aoViews)
            {
                // Each view gets the full 1280 width and an even share of the 800 height, so four
                // views get 200 each, instead of the sizes an Android measure pass would give.
                oView.MeasuredWidth = SCREEN_WIDTH;
                oView.MeasuredHeight = SCREEN_HEIGHT / oActivity.m_aoViews.Count;
            }
            foreach (Spinner oSpinner in oActivity.m_aoViews.OfType<Spinner>())
                oSpinner.RaiseItemSelected();
            oActivity.m_bResumed = true;
            oActivity.OnResume();
        }

        internal static void Destroy(Activity oActivity, Result eResult, Intent oData)
        {
            bool bTop = Top == oActivity;
            Pause(oActivity);
            // OnDestroy follows OnPause with no OnStop between them, unlike Android's lifecycle.
            oActivity.OnDestroy();
            s_oStack.Remove(oActivity);
            if (oActivity.m_oCaller != null && oActivity.m_iRequestCode >= 0)
                oActivity.m_oCaller.OnActivityResult(oActivity.m_iRequestCode, eResult, oData);
            else if (oActivity.m_iRequestCode >= 0)
                Say("result: " + eResult + string.Concat((oData?.m_oExtras ?? new Dictionary<string, object>()).Select(e => " " + e.Key + "=" + e.Value)));
            if (bTop && Top != null && !Top.m_bResumed)
            {
                Top.m_bResumed = true;
                Top.OnResume();
            }
        }

        private static void Pause(Activity oActivity)
        {
            if (!oActivity.m_bResumed)
                return;
            oActivity.m_bResumed = false;
            oActivity.OnPause();
        }

        // Makes exactly the views that the layout names, with ids, texts and onClick from the app's own resources
        internal static List<View> Inflate(Activity oActivity, int iLayout)
        {
            List<View> aoViews = new List<View>();
            XDocument oLayout = XDocument.Load(App.GetManifestResourceStream("layout/" + ResourceName("Layout", iLayout) + ".axml"));
            // Nesting is lost here: every element, the root included, becomes one entry in a flat
            // list in document order, where Android builds a view tree. Attributes other than id,
            // text, enabled and onClick are ignored.
            foreach (XElement oElement in oLayout.Root.DescendantsAndSelf())
            {
                System.Type oType = typeof(View).Assembly.GetType("Android.Widget." + oElement.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + oElement.Name.LocalName);
                View oView = (View)Activator.CreateInstance(oType);
                string sId = (string)oElement.Attribute(ANDROID + "id");
                if (sId != null)
                {
                    oView.m_sName = sId.Substring(sId.IndexOf('/') + 1);
                    oView.Id = (int)ResourceClass("Id").GetField(oView.m_sName).GetValue(null);
                }
                string sText = (string)oElement.Attribute(ANDROID + "text");
                if (sText != null)
                    ((TextView)oView).Text = sText.StartsWith("@string/") ? String(sText.Substring(8)) : sText;
                oView.Enabled = (string)oElement.Attribute(ANDROID + "enabled") != "false";
                string sOnClick = (string)oElement.Attribute(ANDROID + "onClick");
                if (sOnClick != null)
                {
                    oView.m_sName ??= sOnClick;
                    MethodInfo oMethod = oActivity.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .First(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == sOnClick);
                    oView.Click += (oSender, oArgs) => oMethod.Invoke(oActivity, BindingFlags.DoNotWrapExceptions, null, new object[] { oSender }, null);
                }
                aoViews.Add(oView);
            }
            return aoViews;
        }

        internal static System.Type ResourceClass(string sKind)
        {
            System.Type oResource = App.GetTypes().First(t => t.Name == "Resource" && !t.IsNested);
            return sKind == null ? oResource : oResource.GetNestedType(sKind);
        }

        internal static string ResourceName(string sKind, int iValue)
        {
            return ResourceClass(sKind).GetFields().First(f => f.IsLiteral && (int)f.GetValue(null) == iValue).Name;
        }

        internal static string String(string sName)
        {
            XDocument oStrings = XDocument.Load(App.GetManifestResourceStream("values/Strings.xml"));
            return oStrings.Root.Elements("string").First(e => (string)e.Attribute("name") == sName).Value;
        }
    }
}
