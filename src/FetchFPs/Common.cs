/*
 * Static helpers shared by the activities: network checks, vibration and sound feedback, toasts
 * and alerts, soft keyboard control, whole-file and asset reading, conversions between finger
 * numbers and labels, and view updates. The file and asset helpers report failure by returning 1
 * and putting a message into the caller's ref string, and return 0 on success, so callers test the
 * return value before using the data. The view setters take an Activity so that, when a view is
 * already attached to a window, the change is routed through RunOnUiThread instead of being
 * applied on the calling thread.
 */
using System;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Graphics;
using Android.Media;
using Android.Text;

using Java.Lang;
using Java.IO;

namespace FetchFPs
{
    class Common
    {
        /// <summary>
        /// Static, so one scanner reference is shared by all code in the process; readers get
        /// whatever was last stored there, or null before anything is.
        /// </summary>
        public static Com.Integratedbiometrics.Ibscanultimate.IBScan m_ibScan;

        /// <summary>
        /// Asks the "connectivity" system service for the active network and returns true only when
        /// one exists and reports connected, so having no network yields false rather than an
        /// exception.
        /// </summary>
        public static bool IsNetworkConnected(Context oContext)
        {
            ConnectivityManager oConnectManager = (ConnectivityManager)oContext.GetSystemService("connectivity");
            NetworkInfo oNetInfo = oConnectManager.ActiveNetworkInfo;

            return (oNetInfo != null && oNetInfo.IsConnected);
        }

        /// <summary>
        /// Checks the Wi-Fi network specifically, whether or not it is the active one; a null
        /// result for a device without Wi-Fi counts as not connected.
        /// </summary>
        public static bool IsWifiConnected(Context oContext)
        {
            ConnectivityManager oConnectManager;
            NetworkInfo oNetInfo;

            oConnectManager = (ConnectivityManager)oContext.GetSystemService("connectivity");
            oNetInfo = oConnectManager.GetNetworkInfo(ConnectivityType.Wifi);

            return (oNetInfo != null && oNetInfo.IsConnected);
        }

        public static void doVibrate(Context oContext, long lMilliseconds)
        {
            // Any failure, such as no vibrator service or a missing permission, is swallowed, so
            // the feedback is best effort and never interrupts the caller.
            try
            {
                Vibrator oVibrator = (Vibrator)oContext.GetSystemService("vibrator");

                oVibrator.Vibrate(lMilliseconds);
            }
            catch (System.Exception)
            {
                
            }            
        }

        public static void doNotificationSound(Context oContext) 
        {
            try
            {
                // Plays the default notification sound once; if no ringtone can be resolved, the
                // resulting exception is caught and nothing is heard.
                var notification = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                var r = RingtoneManager.GetRingtone(oContext, notification);

                r.Play();
            }
            catch (System.Exception)
            {
                
            }

            return;
        }

        public static void doBeepSound(Context oContext)
        {
            try
            {
                // Builds one second of sine tone as 16-bit mono PCM at 8000 samples per second and
                // plays it once.
                int iDurationSecs = 1; // 1 second
                int iSampleRate = 8000; // for 8ks / sec
                int iNumSamples = iDurationSecs * iSampleRate;
                // create an empty array to contain the soundwave
                var samples = new double[iNumSamples];
                int iFrequencyHz = 880; // or any other frequency
                byte[] generatedBytes;

                // create the soundwave and store it in the array
                for (int i = 0; i < iNumSamples; ++i)
                {
                    // The divisor is computed in integers first: 8000 / 880 is 9, so sample i is
                    // sin(2πi/9), each cycle spans 9 samples, and the pitch comes out near 8000 /
                    // 9 ≈ 889 Hz.
                    samples[i] = System.Math.Sin(2 * System.Math.PI * i / (iSampleRate / iFrequencyHz));
                }

                // convert the soundwave to a byte array
                generatedBytes = new byte[2 * iNumSamples];
                int index = 0;

                // Each value in [-1, 1] is scaled to a short and stored low byte first. For
                // example, 0.5 becomes 16383 (0x3FFF), stored as 0xFF and then 0x3F. Masking with
                // 0xff00 before the shift keeps the high byte right for negative samples: -16383
                // gives 0xC0.
                foreach (double dVal in samples)
                {
                    // scale to maximum amplitude, must be a 16 bit signed integer, so use Int16.MaxValue and convert to short.
                    var shortVal = (short)(dVal * Int16.MaxValue);
                    // get low bytes in 16 bit signed integer
                    generatedBytes[index++] = (byte)(shortVal & 0x00ff);
                    // right shift 8 bits, get high bytes in 16 bit signed integer
                    generatedBytes[index++] = (byte)((shortVal & 0xff00) >> 8);
                }

                // Static mode needs the data written before Play, which is why Write comes first.
                var track = new AudioTrack(Stream.Music, iSampleRate, ChannelOut.Mono, Android.Media.Encoding.Pcm16bit, iNumSamples, AudioTrackMode.Static);
                track.Write(generatedBytes, 0, iNumSamples);
                track.Play();
            }
            catch (System.Exception)
            {
            }

            return;
        }

        public static void makeToast(Android.App.Activity oActivity, string _text, ToastLength _duration)
        {
            // Text that is null, empty or only whitespace is dropped silently. Otherwise the toast
            // is posted with RunOnUiThread, so workers may call this, and it uses the application
            // context rather than the activity.
            if (!string.IsNullOrEmpty(_text) && !string.IsNullOrWhiteSpace(_text))
            {
                oActivity.RunOnUiThread(() =>
                {
                    Toast.MakeText(oActivity.ApplicationContext, _text, _duration).Show();
                }); 
            }
        }

        /// <summary>
        /// Shows a cancelable dialog whose single OK button only dismisses it. A positive button
        /// closes an AlertDialog by itself, so the empty handler is enough.
        /// </summary>
        public static void makeAlert(Android.App.Activity a, string title, string msg, params object[] args) 
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(a);

            // msg is a composite format string, so literal braces in it that do not match args
            // make string.Format throw FormatException. This applies even when no args are passed,
            // as with the plain error texts callers hand in.
            builder.SetMessage(string.Format(msg, args));
            builder.SetTitle(title);
            # pragma warning disable
            builder.SetPositiveButton("OK", delegate(object senderAlert, DialogClickEventArgs args0) 
            {
                return;
            });
            builder.SetCancelable(true);
            # pragma warning restore

            AlertDialog dialog = builder.Create();
            dialog.Show();

        }

        // null or empty array if no parms to format, resource passed specifies fmt
        public static void makeAlert(Android.Content.Context a, string title, string msg, params object[] args) 
        {
            // Same dialog for callers holding only a Context. When an Activity is passed, C# picks
            // the more specific Activity overload above.
            AlertDialog.Builder builder = new AlertDialog.Builder(a);

            builder.SetMessage(string.Format(msg, args));
            builder.SetTitle(title);
            # pragma warning disable
            builder.SetPositiveButton("OK", delegate(object senderAlert, DialogClickEventArgs args0) 
            {
                return;
            });
            builder.SetCancelable(true);
            # pragma warning restore

            AlertDialog dialog = builder.Create();
            dialog.Show();
        }

        public static void showKeyboard(Android.App.Activity oActivity, View view)
        {
            InputMethodManager oInputMethodManager;

            // Focus is requested first so the input method targets this view before the keyboard
            // is forced on and toggled.
            view.RequestFocus();

            oInputMethodManager = oActivity.GetSystemService(Context.InputMethodService) as InputMethodManager;

            oInputMethodManager.ShowSoftInput(view, Android.Views.InputMethods.ShowFlags.Forced);
            oInputMethodManager.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);

        }

        public static void hideKeyboard(Android.App.Activity oActivity, View view)
        {
            InputMethodManager oInputMethodManager;
            
            oInputMethodManager = oActivity.GetSystemService(Context.InputMethodService) as InputMethodManager;

            // The view's window token tells the input method which window's keyboard to hide.
            oInputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
            
        }

        /// <summary>
        /// Writes the whole array, creating or truncating the file. Returns 0 on success, or 1 with
        /// sError set to a message prefixed with the method name.
        /// </summary>
        public static int writeFile(string fileName, byte[] data, ref string sError)
        {
            try
            {
                FileOutputStream oOutputStream = new FileOutputStream(fileName);

                oOutputStream.Write(data);
                oOutputStream.Close();
                oOutputStream.Dispose();
            }
            catch (System.Exception ex)
            {
                sError = "Error (writeFile): " + ex.Message;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Reads a whole file into a new array sized from the file length, with the same 0/1 return
        /// and sError convention as writeFile.
        /// </summary>
        public static int readFile(string sFileName, ref byte[] data, ref string sError)
        {
            try
            {
                int iLength;

                File oFile = new File(sFileName);
                RandomAccessFile oRandomAccessFile = new RandomAccessFile(oFile, "r");
                try
                {
                    // Java gives the length as a long. Casting 2^31 to int yields a negative
                    // number that no longer equals the long, so files of 2 GB or more are rejected
                    // instead of a wrong-sized array being allocated.
                    long longlength = oRandomAccessFile.Length();
                    iLength = (int)longlength;
                    if (iLength != longlength)
                        throw new IOException("File size >= 2 GB");
                    // data is replaced before the read, so if ReadFully fails, the caller's
                    // reference already points at this new, partly filled array even though 1 is
                    // returned.
                    data = new byte[iLength];

                    oRandomAccessFile.ReadFully(data);
                }
                finally
                {
                    // Closing in finally releases the handle whether the size check, the
                    // allocation or the read fails.
                    oRandomAccessFile.Close();
                }

                oFile.Dispose();
                oFile = null;
            }
            catch (System.Exception ex)
            {
                sError = "Error (readFile): " + ex.Message;
                return 1;
            }

            return 0;
        }

        public static int readAsset(Android.App.Activity oActivity, string sAssetName, ref byte[] data, ref string sError)
        {
            try
            {
                // Copies the asset in chunks of up to 0x4000 (16384) bytes into a memory stream
                // until Read returns 0. For example, a 40000-byte asset may arrive as 16384, 16384
                // and 7232 bytes.
                var buffer = new byte[0x4000];
                var received = 0;

                using (var stream = oActivity.Assets.Open(sAssetName))
                using (var memory = new System.IO.MemoryStream())
                {
                    while ((received = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memory.Write(buffer, 0, received);
                    }

                    // data is only assigned once the whole asset is read, so on failure the
                    // caller's array is left untouched.
                    data = memory.ToArray();
                }
            }
            catch (System.Exception ex)
            {
                sError = "Error (readAsset): " + ex.Message;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Numbers 1 to 5 are the right thumb through little finger, 6 to 10 the left, and 11 and
        /// 14 the two slaps. Any other value, including 12 and 13, yields "Unknown".
        /// </summary>
        public static string getFingerLabel(int iFinger)
        {
            string sFinger = "Unknown";

            switch (iFinger) 
            {
                case 1:
                    sFinger = "Right Thumb";
                    break;
                case 2:
                    sFinger = "Right Index";
                    break;
                case 3:
                    sFinger = "Right Middle";
                    break;
                case 4:
                    sFinger = "Right Ring";
                    break;
                case 5:
                    sFinger = "Right Little";
                    break;
                case 6:
                    sFinger = "Left Thumb";
                    break;
                case 7:
                    sFinger = "Left Index";
                    break;
                case 8:
                    sFinger = "Left Middle";
                    break;
                case 9:
                    sFinger = "Left Ring";
                    break;
                case 10:
                    sFinger = "Left Little";
                    break;
                case 11:
                    sFinger = "Left Slap";
                    break;
                case 14:
                    sFinger = "Right Slap";
                    break;
            }

            return sFinger;
        }

        /// <summary>
        /// Uses the same numbering as getFingerLabel but returns two-letter codes; for example, 7
        /// gives "LI", and unmapped numbers give "XX". MainActivity builds its allowed-finger list
        /// and upload names from these codes.
        /// </summary>
        public static string getFingerLabelTwoCharacter(int iFinger)
        {
            string sFinger = "XX";

            switch (iFinger)
            {
                case 1:
                    sFinger = "RT";
                    break;
                case 2:
                    sFinger = "RI";
                    break;
                case 3:
                    sFinger = "RM";
                    break;
                case 4:
                    sFinger = "RR";
                    break;
                case 5:
                    sFinger = "RL";
                    break;
                case 6:
                    sFinger = "LT";
                    break;
                case 7:
                    sFinger = "LI";
                    break;
                case 8:
                    sFinger = "LM";
                    break;
                case 9:
                    sFinger = "LR";
                    break;
                case 10:
                    sFinger = "LL";
                    break;
                case 11:
                    sFinger = "LS";
                    break;
                case 14:
                    sFinger = "RS";
                    break;
            }

            return sFinger;
        }

        /// <summary>
        /// Inverse of getFingerLabelTwoCharacter: "LI" gives 7, which maps back to "LI". Matching
        /// is exact and case-sensitive, so "li", "XX" or null all give 0, a number no code comes
        /// from.
        /// </summary>
        public static int getFingerNumberByLabelTwoCharacter(string sFinger)
        {
            int iFinger = 0;

            switch (sFinger)
            {
                case "RT":
                    iFinger = 1;
                    break;
                case "RI":
                    iFinger = 2;
                    break;
                case "RM":
                    iFinger = 3;
                    break;
                case "RR":
                    iFinger = 4;
                    break;
                case "RL":
                    iFinger = 5;
                    break;
                case "LT":
                    iFinger = 6;
                    break;
                case "LI":
                    iFinger = 7;
                    break;
                case "LM":
                    iFinger = 8;
                    break;
                case "LR":
                    iFinger = 9;
                    break;
                case "LL":
                    iFinger = 10;
                    break;
                case "LS":
                    iFinger = 11;
                    break;
                case "RS":
                    iFinger = 14;
                    break;
            }

            return iFinger;
        }

        /// <summary>
        /// Inverse of getFingerLabel with the same exact, case-sensitive matching; "Unknown" and
        /// any other text return 0.
        /// </summary>
        public static int getFingerNumberByLabel(string sFinger)
        {
            int iFinger = 0;

            switch (sFinger)
            {
                case "Right Thumb":
                    iFinger = 1;
                    break;
                case "Right Index":
                    iFinger = 2;
                    break;
                case "Right Middle":
                    iFinger = 3;
                    break;
                case "Right Ring":
                    iFinger = 4;
                    break;
                case "Right Little":
                    iFinger = 5;
                    break;
                case "Left Thumb":
                    iFinger = 6;
                    break;
                case "Left Index":
                    iFinger = 7;
                    break;
                case "Left Middle":
                    iFinger = 8;
                    break;
                case "Left Ring":
                    iFinger = 9;
                    break;
                case "Left Little":
                    iFinger = 10;
                    break;
                case "Left Slap":
                    iFinger = 11;
                    break;
                case "Right Slap":
                    iFinger = 14;
                    break;
            }

            return iFinger;
        }

        /// <summary>
        /// An id that is not in the activity's content gives null, which the View overload then
        /// ignores.
        /// </summary>
        public static void setText(Android.App.Activity oActivity, int iId, string sText)
        {
            View v;

            v = oActivity.FindViewById(iId);
            setText(oActivity, v, sText);
        }

        // Handle text, text view, edit text, text switcher and button
        public static void setText(Android.App.Activity oActivity, View v, string sText)
        {
            // A null view, for example from an id missing from the layout, is a no-op.
            if (v == null)
                return;

            // A view with no Handler is not attached to a window, so it is changed directly on the
            // calling thread. An attached view is changed through RunOnUiThread instead.
            if (v.Handler == null)
            {
                // Types are compared exactly with GetType rather than with is. Subclasses such as
                // CheckBox (a Button) or AutoCompleteTextView (an EditText) therefore fall through
                // every branch, and their text stays unchanged.
                if (v.GetType() == typeof(TextView))
                {
                    ((TextView)v).SetText(sText, TextView.BufferType.Normal);
                    return;
                }

                if (v.GetType() == typeof(EditText))
                {
                    ((EditText)v).SetText(sText, TextView.BufferType.Normal);
                    return;
                }

                if (v.GetType() == typeof(TextSwitcher))
                {
                    ((TextSwitcher)v).SetText(sText);
                    return;
                }

                if (v.GetType() == typeof(Button))
                {
                    ((Button)v).SetText(sText, TextView.BufferType.Normal);
                    return;
                }
            }
            else
            {
                if (v.GetType() == typeof(TextView))
                {
                    // The lambda captures v and sText. It runs at once if the caller is already on
                    // the UI thread, and is otherwise queued there after this method returns.
                    oActivity.RunOnUiThread(() =>
                    {
                        ((TextView)v).SetText(sText, TextView.BufferType.Normal);
                    });

                    return;
                }

                if (v.GetType() == typeof(EditText))
                {
                    oActivity.RunOnUiThread(() =>
                    {
                        ((EditText)v).SetText(sText, TextView.BufferType.Normal);
                    });

                    return;
                }

                if (v.GetType() == typeof(TextSwitcher))
                {
                    oActivity.RunOnUiThread(() =>
                    {
                        ((TextSwitcher)v).SetText(sText);
                    });

                    return;
                }

                if (v.GetType() == typeof(Button))
                {
                    oActivity.RunOnUiThread(() =>
                    {
                        ((Button)v).SetText(sText, TextView.BufferType.Normal);
                    });

                    return;
                }
            }
        }

        // Handle text, text view, edit text, text switcher and button
        public static void setEnabled(Android.App.Activity oActivity, View v, bool bEnabled)
        {
            if (v == null)
                return;

            // Follows the same attached-or-not rule as setText. Enabled is defined on View itself,
            // so any view type works here.
            if (v.Handler == null)
            {
                v.Enabled = bEnabled; 
            }
            else
            {
                oActivity.RunOnUiThread(() =>
                {
                    v.Enabled = bEnabled; 
                });
            }
        }

        public static void setEnabled(Android.App.Activity oActivity, int iId, bool bEnabled)
        {
            View v;

            // Resolves the id and defers to the View overload, so a missing id is ignored.
            v = oActivity.FindViewById(iId);
            setEnabled(oActivity, v, bEnabled);
        }

        public static void setVisible(Android.App.Activity oActivity, View v, bool bVisible)
        {
            if (v == null)
                return;

            if (v.Handler == null)
            {
                // Hiding uses Gone rather than Invisible, so the view also gives up its layout
                // space.
                v.Visibility = bVisible ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                oActivity.RunOnUiThread(() =>
                {
                    v.Visibility = bVisible ? ViewStates.Visible : ViewStates.Gone;
                });
            }
        }

        public static void setVisible(Android.App.Activity oActivity, int iId, bool bVisible)
        {
            View v;

            v = oActivity.FindViewById(iId);
            setVisible(oActivity, v, bVisible);
        }

        // Handle progress bars
        public static void setProgress(Android.App.Activity oActivity, View v, int iProgress)
        {
            if (v == null)
                return;

            // The view must be a ProgressBar. Any other type throws InvalidCastException, here on
            // the calling thread or later on the UI thread in the posted branch.
            if (v.Handler == null)
            {
                ((ProgressBar)v).Progress = iProgress;
                return;
            }
            else
            {
                oActivity.RunOnUiThread(() =>
                {
                    ((ProgressBar)v).Progress = iProgress;
                });

                return;
            }
        }

        // Handle progress bars
        public static void setProgress(Android.App.Activity oActivity, int iId, int iProgress)
        {
            View v;
            v = oActivity.FindViewById(iId);
            setProgress(oActivity, v, iProgress);
        }

        // Handle image view specificically
        public static void setBitmap(Android.App.Activity oActivity, ImageView iv, Bitmap oBitmap)
        {
            if (iv == null)
                return;

            // A null bitmap clears the image.
            if (iv.Handler == null)
            {
                iv.SetImageBitmap(oBitmap);
                return;
            }
            else
            {
                oActivity.RunOnUiThread(() =>
                {
                    iv.SetImageBitmap(oBitmap);
                });

                return;
            }
        }

        public static void setBitmap(Android.App.Activity oActivity, int iId, Bitmap oBitmap)
        {
            ImageView iv;

            // The cast makes an id of another view type throw here, while an id that is not found
            // casts to null and is ignored.
            iv = (ImageView)oActivity.FindViewById(iId);
            setBitmap(oActivity, iv, oBitmap);
        }

    }
}
