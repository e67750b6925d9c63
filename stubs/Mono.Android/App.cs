// Stand-in for Android's Android.App: activities and their lifecycle as the phone (Phone.cs) drives them, the action bar and alert dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        internal Activity m_oCaller;
        internal int m_iRequestCode = -1;
        internal bool m_bFinishing;
        internal bool m_bResumed;
        internal List<View> m_aoViews = new List<View>();
        private Result m_eResult = Result.Canceled;
        private Intent m_oResultData;
        private ActionBar m_oActionBar;

        public Intent Intent { get; set; }

        public bool IsTaskRoot { get; internal set; }

        public ActionBar ActionBar => m_oActionBar ??= new ActionBar(this);

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual Java.Lang.Object OnRetainNonConfigurationInstance()
        {
            return null;
        }

        public void SetContentView(int iLayoutResID)
        {
            m_aoViews = Phone.Inflate(this, iLayoutResID);
        }

        public View FindViewById(int iId)
        {
            return m_aoViews.FirstOrDefault(v => v.Id == iId);
        }

        public void SetResult(Result eResult, Intent oData)
        {
            m_eResult = eResult;
            m_oResultData = oData;
        }

        // As on Android the activity goes later, with the result set until now
        public void Finish()
        {
            if (m_bFinishing)
                return;
            m_bFinishing = true;
            Result eResult = m_eResult;
            Intent oData = m_oResultData;
            Phone.Enqueue(null, () => Phone.Destroy(this, eResult, oData), 0);
        }

        public void StartActivity(Intent oIntent)
        {
            Phone.Enqueue(null, () => Phone.Start(oIntent, this, -1), 0);
        }

        public void StartActivityForResult(Intent oIntent, int iRequestCode)
        {
            Phone.Enqueue(null, () => Phone.Start(oIntent, this, iRequestCode), 0);
        }

        public void RunOnUiThread(Action oAction)
        {
            Phone.RunOnUiThread(oAction);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        private Activity m_oActivity;

        internal ActionBar(Activity oActivity)
        {
            m_oActivity = oActivity;
            Title = oActivity.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
        }

        internal string Title { get; private set; }

        public string Subtitle { get; set; }

        public void SetTitle(int iResId)
        {
            Title = m_oActivity.Resources.GetString(iResId);
        }

        /// <summary>
        /// Does nothing in this stub. On Android it shows the up arrow in the action bar.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool bShowHomeAsUp)
        {
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        private string m_sTitle;
        private string m_sMessage;

        /// <summary>
        /// Only logs the title and message through Phone.Say. No dialog appears, and nothing waits
        /// for it.
        /// </summary>
        public void Show()
        {
            Phone.Say("alert: " + m_sTitle + ": " + m_sMessage);
        }

        public class Builder : Java.Lang.Object
        {
            private AlertDialog m_oDialog = new AlertDialog();

            public Builder(Context oContext)
            {
            }

            public Builder SetMessage(string sMessage)
            {
                m_oDialog.m_sMessage = sMessage;
                return this;
            }

            public Builder SetTitle(string sTitle)
            {
                m_oDialog.m_sTitle = sTitle;
                return this;
            }

            /// <summary>
            /// The text and click handler are dropped, so no button is shown and the handler is
            /// never called.
            /// </summary>
            public Builder SetPositiveButton(string sText, EventHandler<DialogClickEventArgs> oHandler)
            {
                return this;
            }

            /// <summary>
            /// Ignored in this stub. On Android it decides whether back or a touch outside
            /// dismisses the dialog.
            /// </summary>
            public Builder SetCancelable(bool bCancelable)
            {
                return this;
            }

            public AlertDialog Create()
            {
                return m_oDialog;
            }
        }
    }
}
