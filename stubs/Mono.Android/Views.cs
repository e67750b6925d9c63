// Stand-in for Android's Android.Views and Android.Widget: the views that the app's layouts name, as the phone shows and taps them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public class View : Java.Lang.Object
    {
        internal string m_sName;

        public int Id { get; set; }

        /// <summary>
        /// Always null here, whereas Android gives a view's handler once the view is attached to a
        /// window.
        /// </summary>
        public Handler Handler => null;

        public bool Enabled { get; set; } = true;

        public ViewStates Visibility { get; set; }

        public bool LongClickable { get; set; }

        public int MeasuredWidth { get; internal set; }

        public int MeasuredHeight { get; internal set; }

        /// <summary>
        /// Always null here, while Android gives null only for a view that is not attached.
        /// </summary>
        public Java.Lang.Object WindowToken => null;

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// Takes no focus and always reports success, where Android returns whether focus moved.
        /// </summary>
        public bool RequestFocus()
        {
            return true;
        }

        public void SetBackgroundColor(Color oColor)
        {
        }

        internal void Tap()
        {
            if (Touch != null)
                Touch(this, new TouchEventArgs());
            else
                Click?.Invoke(this, EventArgs.Empty);
        }

        internal virtual string Show()
        {
            return "";
        }

        public class TouchEventArgs : EventArgs
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Forced = 2
    }

    public enum HideSoftInputFlags
    {
        ImplicitOnly = 1
    }

    // The phone has no soft keyboard: the edit fields take the phone's typed text
    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(Android.Views.View oView, ShowFlags eFlags)
        {
            return true;
        }

        public void ToggleSoftInput(ShowFlags eShowFlags, HideSoftInputFlags eHideFlags)
        {
        }

        public bool HideSoftInputFromWindow(Java.Lang.Object oWindowToken, HideSoftInputFlags eFlags)
        {
            return true;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        private string m_sText;

        public static Toast MakeText(Context oContext, string sText, ToastLength eDuration)
        {
            // Context and duration are ignored, and Show below writes the text to the phone's
            // lines instead of displaying it.
            return new Toast { m_sText = sText };
        }

        public void Show()
        {
            Android.App.Phone.Say("toast: " + m_sText);
        }
    }

    public class LinearLayout : View
    {
    }

    public class TextView : View
    {
        public enum BufferType
        {
            Normal
        }

        public string Text { get; set; } = "";

        public void SetText(string sText, BufferType eType)
        {
            Text = sText;
        }

        internal override string Show()
        {
            return "\"" + Text + "\"";
        }
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }

    public class TextSwitcher : View
    {
        private string m_sText = "";

        public void SetText(string sText)
        {
            m_sText = sText;
        }

        internal override string Show()
        {
            return "\"" + m_sText + "\"";
        }
    }

    public class ProgressBar : View
    {
        public int Progress { get; set; }
    }

    public class ImageView : View
    {
        public enum ScaleType
        {
            FitCenter
        }

        private Bitmap m_oBitmap;

        public void SetImageBitmap(Bitmap oBitmap)
        {
            m_oBitmap = oBitmap;
        }

        public void SetScaleType(ScaleType eScaleType)
        {
        }

        internal override string Show()
        {
            return m_oBitmap == null ? "no image" : m_oBitmap.Width + "x" + m_oBitmap.Height;
        }
    }

    public class ArrayAdapter : Java.Lang.Object
    {
        internal List<string> m_asItems = new List<string>();

        public int Count => m_asItems.Count;

        public int GetPosition(Java.Lang.Object oItem)
        {
            return m_asItems.IndexOf(oItem?.ToString());
        }

        public void SetDropDownViewResource(int iResource)
        {
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        /// <summary>
        /// Context and resource id are ignored, and only each item's ToString is kept, so
        /// GetPosition above matches by text rather than by object equality.
        /// </summary>
        public ArrayAdapter(Context oContext, int iTextViewResourceId, IList<T> oObjects)
        {
            foreach (T oItem in oObjects)
                m_asItems.Add(oItem.ToString());
        }
    }

    public class AdapterView : View
    {
        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int iPosition)
            {
                Position = iPosition;
            }

            public int Position { get; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
        }
    }

    public class Spinner : AdapterView
    {
        private int m_iSelected;
        internal bool m_bLaidOut;

        public ArrayAdapter Adapter { get; set; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        // Raises ItemSelected once laid out, and then on each change, as Android does
        public void SetSelection(int iPosition)
        {
            bool bChanged = iPosition != m_iSelected;
            m_iSelected = iPosition;
            if (m_bLaidOut && bChanged)
                RaiseItemSelected();
        }

        internal void RaiseItemSelected()
        {
            m_bLaidOut = true;
            if (Adapter != null && m_iSelected >= 0 && m_iSelected < Adapter.Count)
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(m_iSelected));
        }

        internal override string Show()
        {
            if (Adapter == null || m_iSelected < 0 || m_iSelected >= Adapter.Count)
                return "\"\"";
            return "\"" + Adapter.m_asItems[m_iSelected] + "\" of [" + string.Join(", ", Adapter.m_asItems) + "]";
        }
    }
}
