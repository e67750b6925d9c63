/*
 * Runs a fingerprint capture screen for an IBScan USB reader. It opens the first attached scanner,
 * shows live preview frames and takes one flat single- or two-finger image. On OK it writes each
 * finger as a PNG and a WSQ file to paths given in the starting Intent, then returns the finger
 * number and device serial as the result. Scanner work runs through a state machine: transitionTo*
 * methods post a Message coded with an AppState, ScanHandlerCallback dispatches it to the matching
 * handleTransitionTo* method, and each handler acts only from the states it accepts. Exit is
 * deferred: doFinish closes the device through that machine, which calls doFinish again once it is
 * closed.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Util;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.Hardware.Usb;
using Android.Content.Res;
using Android.Content.PM;
using Android.Media;
using Com.Integratedbiometrics.Ibscanultimate;
using Com.Integratedbiometrics.NbisUtilities;
using System;
using System.Collections.Generic;
using Java.IO;
using Java.Lang;
using Java.Interop;
using File = System.IO.File;
using MemoryStream = System.IO.MemoryStream;
using System.Linq;

namespace FetchFPs
{
    /// <summary>
    /// ConfigurationChanges lists Orientation and ScreenSize, so a rotation calls
    /// OnConfigurationChanged instead of recreating the activity. The open scanner, the state
    /// machine and the captured images therefore survive rotation.
    /// </summary>
    [Activity(Label = "ScannerCaptureIBActivity", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.FullUser, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class ScannerCaptureIBActivity : Activity, IBScanListener, IBScanDeviceListener
    {
        #region Fields
        private TextView m_txtInstructions;
        private Spinner m_spinFinger;
        private ImageView m_imgPreview;
        /// <summary>
        /// Guard so the preview Click handler is attached only once.
        /// </summary>
        private bool m_bPreviewImageClickHandlerDone;
        /// <summary>
        /// Scratch bitmap and WSQ bytes that doFinish uses while encoding one finger at a time.
        /// Both are released and cleared after each finger is written.
        /// </summary>
        private Bitmap m_oBMP;
        private byte[] m_oWSQ;
        /// <summary>
        /// Finger number chosen in the spinner, converted from its label through Common. A value of
        /// 0 means no finger is selected, and OK then fails with a message if an image was
        /// captured.
        /// </summary>
        private int m_iFinger;
        /// <summary>
        /// Display labels shown in the spinner, in the order of the allowed-finger codes. Spinner
        /// positions index into this list.
        /// </summary>
        private List<string> m_sFingers;
        /// <summary>
        /// m_bLive is set once a capture is requested and cleared when it ends or is cancelled.
        /// m_bLivePaused records that OnPause stopped a live capture. m_bCaptured marks that an
        /// image is waiting to be accepted. m_bExiting makes the state handlers call doFinish
        /// instead of restarting. m_bOK decides whether doFinish writes files. m_bTwoFinger selects
        /// the two-finger image type and the second file pair.
        /// </summary>
        private bool m_bScannerInited, m_bLive, m_bLivePaused, m_bCaptured, m_bExiting, m_bOK, m_bTwoFinger;
        /// <summary>
        /// Feedback options fixed in OnCreate: vibrate on capture, no beep, and no automatic OK
        /// after an image.
        /// </summary>
        private bool m_bFPCaptureVibrate, m_bFPCaptureBeep, m_bFPCaptureAutoNext;
        /// <summary>
        /// Handler bound to the thread that runs OnCreate. Every transition message is processed
        /// there, one at a time, whatever thread posts it, so state handlers never run at the same
        /// time.
        /// </summary>
        private Handler m_scanHandler;
        /// <summary>
        /// Start time for the preview auto-stop check, set at the end of OnCreate.
        /// </summary>
        private DateTime m_dStartedActivity;

        /// <summary>
        /// Device opened by the SDK. It is set only in handleTransitionToInitialized with a
        /// non-null device, and cleared on closing or release.
        /// </summary>
        private IBScanDevice m_ibScanDevice;
        /// <summary>
        /// Full image from the last result. It feeds the preview popup and, in single-finger mode,
        /// the saved files.
        /// </summary>
        private IBScanDevice.ImageData m_lastImage;
        /// <summary>
        /// First and second segment images from a two-finger result. They are saved to the primary
        /// file names and to the "2" file names respectively.
        /// </summary>
        private IBScanDevice.ImageData m_lastImageSplit1;
        private IBScanDevice.ImageData m_lastImageSplit2;
        #endregion Fields

        #region Constructors
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.ActionBar.SetTitle(Resource.String.mTitleActionBarFPCapture);
            this.ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.activity_scanner_capture_ibscan);

            // The handler must exist before anything can post a transition; AcquireScanner
            // registers listeners whose callbacks post through it.
            m_scanHandler = new Handler(new ScanHandlerCallback(this));

            // AllowedFingers is a comma-separated list of two-letter finger codes. The four
            // file-name extras are the output paths, and TwoFinger picks the mode.
            m_sAllowedFingers = this.Intent.GetStringExtra("AllowedFingers");
            m_sFPFileNameBMP = this.Intent.GetStringExtra("FPFileNameBMP");
            m_sFPFileNameWSQ = this.Intent.GetStringExtra("FPFileNameWSQ");
            m_sFPFileNameBMP2 = this.Intent.GetStringExtra("FPFileNameBMP2");
            m_sFPFileNameWSQ2 = this.Intent.GetStringExtra("FPFileNameWSQ2");
            m_bTwoFinger = this.Intent.GetBooleanExtra("TwoFinger", false);
            // Finger must be an integer string; int.Parse throws on a missing or non-numeric
            // extra, and OnCreate does not catch that.
            m_iFinger = int.Parse(this.Intent.GetStringExtra("Finger"));

            m_txtInstructions = (TextView)this.FindViewById(Resource.Id.txtInstructionsFPCapture);
            m_imgPreview = (ImageView)this.FindViewById(Resource.Id.imgPreviewFPCapture);
            m_imgPreview.SetBackgroundColor(PREVIEW_IMAGE_BACKGROUND);
            m_spinFinger = (Spinner)this.FindViewById(Resource.Id.spinFingerFPCapture);

            m_bFPCaptureBeep = false;
            m_bFPCaptureVibrate = true;
            m_bFPCaptureAutoNext = false;

            m_sFingers = new List<string>();

            string[] sAllowedFingers;

            // Two-finger mode always captures FlatTwoFingers and offers only the codes "LS" and
            // "RS", ignoring AllowedFingers. Single-finger mode uses the passed list.
            if (m_bTwoFinger)
            {
                m_imageType = IBScanDevice.ImageType.FlatTwoFingers;
                sAllowedFingers = "LS,RS".Split(',');
            }
            else
            {
                m_imageType = IBScanDevice.ImageType.FlatSingleFinger;
                sAllowedFingers = m_sAllowedFingers.Split(',');
            }

            // Each two-letter code is turned into a finger number and then into its display label,
            // so m_sFingers holds labels in the order the codes were given.
            for (int i = 0; i < sAllowedFingers.Length; i++)
            {
                m_sFingers.Add(Common.getFingerLabel(Common.getFingerNumberByLabelTwoCharacter(sAllowedFingers[i])));
            }

            ArrayAdapter<string> aaFinger = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, m_sFingers);
            aaFinger.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            m_spinFinger.Adapter = aaFinger;

            // Preselects the requested finger only if its label is in the list; otherwise the
            // spinner keeps its default position.
            if (m_sFingers.Contains(Common.getFingerLabel(m_iFinger)))
            {
                m_spinFinger.SetSelection(((ArrayAdapter)m_spinFinger.Adapter).GetPosition(Common.getFingerLabel(m_iFinger)));
            }

            m_spinFinger.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(onSpinFingerItemSelected);
            m_spinFinger.NothingSelected += new EventHandler<AdapterView.NothingSelectedEventArgs>(onSpinFingerNothingSelected);

            if (!m_bPreviewImageClickHandlerDone)
            {
                m_imgPreview.Click += new EventHandler(imgPreviewClick);
                m_bPreviewImageClickHandlerDone = true;
            }
            m_txtInstructions.Touch += this.txtInstructionsOnTouch;

            Common.setText(this, m_txtInstructions, "Initializing scanner...");  

            // On failure the activity stays open showing "Error" and no transition is posted.
            // Cancel can still leave, because CloseScanner finds nothing open.
            if (AcquireScanner() != 0)
            {
                Common.makeAlert(this, this.Resources.GetString(Resource.String.mTitleActionBarFPCapture), m_sLastError);
                Common.setText(this, m_txtInstructions, "Error");
                return;
            }

            Common.setText(this, m_txtInstructions, "");

            m_imgPreview.SetScaleType(ImageView.ScaleType.FitCenter);

            // Starts the chain REFRESH, SCANNER_ATTACHED, INITIALIZING, INITIALIZED and then,
            // because m_bFirstLive is true, STARTING_CAPTURE. m_savedData.state starts at
            // NO_SCANNER_ATTACHED, the enum's default, which handleTransitionToRefresh accepts.
            transitionToRefresh();

            m_dStartedActivity = DateTime.Now;
        }

        protected override void OnResume()
        {
            // Only a capture stopped by OnPause triggers a refresh. In the INITIALIZED state a
            // refresh just probes the device and closes it if the probe throws, so capture is not
            // restarted by itself.
            if (m_bLivePaused)
            {
                transitionToRefresh();
            }
            base.OnResume();
        }

        protected override void OnPause()
        {
            // Stops a running capture while the activity is hidden and remembers that it did, so
            // OnResume can refresh.
            m_bLivePaused = false;
            if (m_bLive)
            {
                m_bLivePaused = true;
                transitionToStoppingCapture();
            }
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // Destroy goes through the same path as Cancel: m_bOK is cleared so no files are
            // written, and doFinish closes the scanner.
            doCancel(true);
            base.OnDestroy();
        }
        #endregion Constructors

        #region Methods

        private void txtInstructionsOnTouch(object sender, View.TouchEventArgs e)
        {
            Common.makeToast(this, m_txtInstructions.Text, ToastLength.Long);
        }

        private void onSpinFingerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Maps the picked label back to its finger number. Positions match m_sFingers because
            // the adapter was built from that list.
            m_iFinger = Common.getFingerNumberByLabel(m_sFingers[e.Position]);
        }

        private void onSpinFingerNothingSelected(object sender, AdapterView.NothingSelectedEventArgs e)
        {
            // Zero marks "no finger", which doFinish rejects when it saves a capture.
            m_iFinger = 0;
        }

        private void imgPreviewClick(object sender, System.EventArgs e)
        {
            // Acts only after an image is captured. It encodes the full image as PNG at quality
            // 100 and opens DisplayImageActivity with those bytes and the selected finger's label.
            if (m_bCaptured)
            {
                MemoryStream stream = new MemoryStream();
                m_lastImage.ToBitmap().Compress(Bitmap.CompressFormat.Png, 100, stream);
                byte[] bytes = stream.ToArray();

                Intent i = new Intent(this, typeof(DisplayImageActivity));
                i.PutExtra("Name", Common.getFingerLabel(m_iFinger));
                i.PutExtra("Image", bytes);
                this.StartActivity(i);
            }
        }
        #endregion Methods

        #region Events
        /// <summary>
        /// Bound by name from the layout through Export. It exits without saving.
        /// </summary>
        [Export("btnCancel_Click")]
        public void btnCancel_Click(View view)
        {
            doCancel(true);
        }

        private void doCancel(bool bExit)
        {
            try
            {
                // Clearing both flags makes doFinish skip file writing and report Captured as
                // "False" in the result.
                m_bCaptured = false;
                m_bOK = false;
                // A return of 1 means doFinish failed and m_sLastError holds the reason. A
                // deferred close returns 0 and shows nothing.
                if (bExit)
                    if (doFinish() == 1)
                    {
                        Common.makeAlert(this, this.Resources.GetString(Resource.String.mTitleActionBarFPCapture), m_sLastError);
                    }
            }
            catch (System.Exception ex)
            {
                m_sLastError = "Error (doCancel): " + ex.ToString();
                Common.makeAlert(this, this.Resources.GetString(Resource.String.mTitleActionBarFPCapture), m_sLastError);
            }
        }

        [Export("btnCapture_Click")]
        public void btnCapture_Click(View view)
        {
            // An alert and the "Error" text appear only if posting the start throws. A start the
            // state machine ignores gives no message.
            if (doCapture() != 0)
            {
                Common.makeAlert(this, this.Resources.GetString(Resource.String.mTitleActionBarFPCapture), m_sLastError);
                Common.setText(this, m_txtInstructions, "Error");
                return;
            }
        }

        [Export("btnOK_Click")]
        public void btnOK_Click(View view)
        {
            // m_bOK must be set before doFinish, which writes files only when both m_bCaptured and
            // m_bOK are true.
            m_bOK = true;
            if (doFinish() == 1)
            {
                Common.makeAlert(this, this.Resources.GetString(Resource.String.mTitleActionBarFPCapture), m_sLastError);
                return;
            }
        }

        /// <summary>
        /// Returns 0 on success, or 1 with m_sLastError set. It does nothing while a capture is
        /// already live.
        /// </summary>
        private int doCapture()
        {
            try
            {
                if (!m_bLive)
                {
                    m_bCaptured = false;

                    // Both buttons stay disabled until handleTransitionToImageCaptured enables
                    // them again.
                    Common.setEnabled(this, Resource.Id.btnOKFPCapture, false);
                    Common.setEnabled(this, Resource.Id.btnCaptureFPCapture, false);

                    transitionToStartingCapture();

                    // m_bLive is set after posting, but the STARTING_CAPTURE handler only acts
                    // when the state is INITIALIZED.
                    m_bLive = true;
                }
            }
            catch (System.Exception ex)
            {
                m_sLastError = "Error (doCapture): " + ex.ToString();
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when the activity finished or when closing was deferred, and 1 on failure with
        /// m_sLastError set. While m_bExiting is true it is called again from
        /// handleTransitionToClosing and from the SCANNER_ATTACHED and INITIALIZED message
        /// branches.
        /// </summary>
        private int doFinish()
        {
            string sMethodPart = "begin";
            int iStatus = 0;
            try
            {
                // Set first, so every later state handler routes back here instead of restarting
                // capture.
                m_bExiting = true;

                iStatus = CloseScanner();
                // Status 2 means CloseScanner posted a stop or close, so this call ends quietly
                // and the state machine calls doFinish again. Trace: CAPTURING goes to
                // STOPPING_CAPTURE, then INITIALIZED, where doFinish posts CLOSING. In the CLOSING
                // handler doFinish finds state CLOSING, CloseScanner returns 0, and the files are
                // written.
                if (iStatus != 0)
                {
                    if (iStatus == 2)
                    {
                        return 0;
                    }
                    else
                    {
                        return iStatus;
                    }
                }

                Intent intentResult;
                // Files are written only for an accepted capture; a cancel still sets a result and
                // finishes.
                if (m_bCaptured & m_bOK)
                {
                    // Checked before any file is deleted, so a missing finger selection leaves
                    // existing files in place.
                    if (m_iFinger == 0)
                    {
                        m_sLastError = "Select the finger captured.";
                        return 1;
                    }

                    // Delete existing files
                    Java.IO.File oFileBMP = new Java.IO.File(m_sFPFileNameBMP);
                    if (oFileBMP.Exists())
                    {
                        oFileBMP.Delete();
                    }

                    Java.IO.File oFileWSQ = new Java.IO.File(m_sFPFileNameWSQ);
                    if (oFileWSQ.Exists())
                    {
                        oFileWSQ.Delete();
                    }

                    // Single finger: the full image goes to the primary paths. The path named BMP
                    // receives PNG-encoded bytes.
                    if (!m_bTwoFinger)
                    {
                        m_oBMP = m_lastImage.ToBitmap();
                        // WSQ bytes come from WsqUtilities.Compress applied to the same bitmap
                        // with the argument 2f.
                        m_oWSQ = WsqUtilities.Compress(m_oBMP, 2f);

                        MemoryStream oStream = new MemoryStream();
                        m_oBMP.Compress(Bitmap.CompressFormat.Png, 100, oStream);

                        // Common.writeFile returns nonzero on failure and fills m_sLastError
                        // through the ref argument. The first failure stops the save, and the
                        // remaining files are not written.
                        iStatus = Common.writeFile(m_sFPFileNameBMP, oStream.ToArray(), ref m_sLastError);
                        if (iStatus != 0)
                        {
                            return 1;
                        }

                        iStatus = Common.writeFile(m_sFPFileNameWSQ, m_oWSQ, ref m_sLastError);
                        if (iStatus != 0)
                        {
                            return 1;
                        }

                        // The bitmap is released here, before the next finger is encoded into the
                        // same fields.
                        m_oBMP.Dispose();
                        m_oBMP = null;
                        m_oWSQ = null;
                    }
                    else if (m_bTwoFinger)
                    {
                        // Delete existing files
                        oFileBMP = new Java.IO.File(m_sFPFileNameBMP2);
                        // In two-finger mode the second pair of output paths is cleared as well,
                        // before anything is written.
                        if (oFileBMP.Exists())
                        {
                            oFileBMP.Delete();
                        }

                        oFileWSQ = new Java.IO.File(m_sFPFileNameWSQ2);
                        if (oFileWSQ.Exists())
                        {
                            oFileWSQ.Delete();
                        }

                        // The first segment goes to the primary paths and the second to the "2"
                        // paths, in the order the extended result callback delivered them.
                        m_oBMP = m_lastImageSplit1.ToBitmap();
                        m_oWSQ = WsqUtilities.Compress(m_oBMP, 2f);

                        MemoryStream oStream = new MemoryStream();
                        m_oBMP.Compress(Bitmap.CompressFormat.Png, 100, oStream);
                        byte[] oBMPPNGBytes = oStream.ToArray();

                        iStatus = Common.writeFile(m_sFPFileNameBMP, oBMPPNGBytes, ref m_sLastError);
                        if (iStatus != 0)
                        {
                            return 1;
                        }

                        iStatus = Common.writeFile(m_sFPFileNameWSQ, m_oWSQ, ref m_sLastError);
                        if (iStatus != 0)
                        {
                            return 1;
                        }

                        m_oBMP.Dispose();
                        m_oBMP = null;
                        m_oWSQ = null;

                        m_oBMP = m_lastImageSplit2.ToBitmap();
                        m_oWSQ = WsqUtilities.Compress(m_oBMP, 2f);

                        oStream = new MemoryStream();
                        m_oBMP.Compress(Bitmap.CompressFormat.Png, 100, oStream);
                        oBMPPNGBytes = oStream.ToArray();

                        iStatus = Common.writeFile(m_sFPFileNameBMP2, oBMPPNGBytes, ref m_sLastError);
                        if (iStatus != 0)
                        {
                            return 1;
                        }

                        iStatus = Common.writeFile(m_sFPFileNameWSQ2, m_oWSQ, ref m_sLastError);
                        if (iStatus != 0)
                        {
                            return 1;
                        }

                        m_oBMP.Dispose();
                        m_oBMP = null;
                        m_oWSQ = null;
                    }

                    // Final check, through System.IO, that the primary WSQ file exists on disk.
                    if (!File.Exists(m_sFPFileNameWSQ))
                    {
                        m_sLastError = "Could not write WSQ file: " + m_sFPFileNameWSQ;
                        return 1;
                    }
                }

                // The result code is always Result.Ok; callers tell cancel from accept by the
                // Captured extra, which is the string form of m_bOK ("True" or "False"). Finger is
                // the decimal finger number. DeviceId is the serial read during refresh, empty if
                // none was read.
                intentResult = new Intent();
                intentResult.PutExtra("Captured", m_bOK.ToString());
                intentResult.PutExtra("Finger", m_iFinger.ToString());
                intentResult.PutExtra("DeviceId", m_sDeviceSerialNumber);
                this.SetResult(Result.Ok, intentResult);

                // A release failure only shows a toast; the activity still finishes.
                iStatus = ReleaseScanner();
                if (iStatus != 0)
                {
                    Common.makeToast(this, m_sLastError, ToastLength.Short);
                }

                this.Finish();
            }
            catch (System.Exception ex)
            {
                m_sLastError = "Error (doFinish - " + sMethodPart + "): " + ex.Message;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Creates the shared IBScan instance on Common once and reuses it afterwards. It then
        /// makes this activity the listener, so device-count, attach and open-complete events reach
        /// it. It returns 0 and sets m_bScannerInited, or 1 with m_sLastError naming the step
        /// marker that failed.
        /// </summary>
        private int AcquireScanner()
        {
            string sMethodPart = "begin";
            try
            {
                sMethodPart = "a";
                if (Common.m_ibScan == null)
                {
                    sMethodPart = "a1";
                    Common.m_ibScan = IBScan.GetInstance(this);
                }

                sMethodPart = "b";
                Common.m_ibScan.SetScanListener(this);

                sMethodPart = "c";
                Android.Content.Res.Resources oResources = Android.Content.Res.Resources.System;

                sMethodPart = "d";
                Configuration oConfiguration = oResources.Configuration;

                sMethodPart = "e";
                // Runs the activity's configuration handler once with the system configuration, as
                // a rotation would.
                OnConfigurationChanged(oConfiguration);
            }
            catch (System.Exception ex)
            {
                m_sLastError = "Error (AcquireScanner - " + sMethodPart + "): " + ex.ToString();
                return 1;
            }
            m_bScannerInited = true;
            return 0;
        }

        /// <summary>
        /// Returns 2 when it had to post a transition and 0 when nothing is open, so doFinish can
        /// go on; it never closes the device itself. Examples: CAPTURING posts a stop and gives 2,
        /// INITIALIZED posts a close and gives 2, and CLOSING or IMAGE_CAPTURED gives 0.
        /// </summary>
        private int CloseScanner()
        {
            if (m_savedData.state == AppState.CAPTURING)
            {
                Common.setText(this, m_txtInstructions, "Uninitializing ...");
                transitionToStoppingCapture();
                return 2;
            }

            if (m_savedData.state == AppState.INITIALIZED)
            {
                Common.setText(this, m_txtInstructions, "Uninitializing ...");
                transitionToClosing();
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Tears down without the state machine. It first drops all pending transition messages so
        /// none run against a released device, then cancels any active capture, closes and disposes
        /// the device and detaches the listener. Each device call is wrapped so that one failure
        /// does not skip the rest. When m_ibScanDevice is already null, only the pending messages
        /// are removed.
        /// </summary>
        private int ReleaseScanner()
        {
            string sMethodPart = "begin";
            try
            {
                // A null token removes every pending callback and message of this handler,
                // including delayed STOPPING_CAPTURE retries.
                m_scanHandler.RemoveCallbacksAndMessages(null);

                if (m_ibScanDevice != null)
                {
                    try
                    {
                        if (m_ibScanDevice.IsCaptureActive)
                        {
                            m_ibScanDevice.CancelCaptureImage();
                            m_bLive = false;
                        }
                    }
                    catch (IBScanException)
                    {
                    }

                    try
                    {
                        m_ibScanDevice.Close();
                        m_ibScanDevice.Dispose();
                    }
                    catch (System.Exception)
                    {
                    }

                    m_ibScanDevice = null;

                    if (Common.m_ibScan != null)
                    {
                        try
                        {
                            Common.m_ibScan.SetScanListener(null);
                        }
                        catch (System.Exception)
                        {
                        }
                    }

                    m_bScannerInited = false;
                }
            }
            catch (System.Exception ex)
            {
                m_sLastError = "Error (ReleaseScanner - " + sMethodPart + " ): " + ex.Message;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Runs when a configuration change not listed in the Activity attribute recreates the
        /// activity. It releases the scanner and hands nothing to the new instance.
        /// </summary>
        public override Java.Lang.Object OnRetainNonConfigurationInstance()
        {
            if (ReleaseScanner() != 0)
            {
                Common.makeToast(this, m_sLastError, ToastLength.Short);
            }
            return null;
        }

        #endregion Events
        
        #region Scan control

        /// <summary>
        /// Default allowed-finger codes, replaced in OnCreate by the AllowedFingers extra.
        /// </summary>
        private string m_sAllowedFingers = "RT,RI,RM,LT,LI,LM";

        private string m_sFPFileNameBMP = "";
        private string m_sFPFileNameWSQ = "";
        private string m_sFPFileNameBMP2 = "";
        private string m_sFPFileNameWSQ2 = "";
        /// <summary>
        /// True until the first capture start. While it is true, SCANNER_ATTACHED opens the device
        /// and INITIALIZED starts capture; after that, captures start from the Capture button.
        /// </summary>
        private bool m_bFirstLive = true;

        /// <summary>
        /// Last error text, filled by a failing step and shown by callers of methods that return 1.
        /// </summary>
        private string m_sLastError = "";

        /// <summary>
        /// Serial of device index 0, set during refresh and returned as DeviceId.
        /// </summary>
        private string m_sDeviceSerialNumber = "";

        /// <summary>
        /// Preview frames arriving more than this many seconds after OnCreate finished cancel the
        /// activity; a value of 0 or less turns the check off.
        /// </summary>
        private int m_iAutoStopSeconds = 20;

        // Configurable
        private IBScanDevice.ImageType m_imageType = IBScanDevice.ImageType.FlatSingleFinger;
        private IBScanDevice.ImageFormat m_imageFormat = IBScanDevice.ImageFormat.Gray;

        private static string TAG = "Simple Scan";

        private static int FINGER_QUALITIES_COUNT = 4;
        private static string NO_DEVICE_DESCRIPTION_STRING = "(no scanner)";
        private static int NO_DEVICE_DESCRIPTION_COLOR = (int)Color.Red;
        private static int DEVICE_DESCRIPTION_COLOR = (int)Color.Gray;
        /// <summary>
        /// Wait between checks while a cancelled capture is winding down.
        /// </summary>
        private static int STOPPING_CAPTURE_DELAY_MILLIS = 250;
        /// <summary>
        /// Index of the scanner that is described and opened: the first one the SDK reports.
        /// </summary>
        private static int INITIALIZING_DEVICE_INDEX = 0;
        private static Color PREVIEW_IMAGE_BACKGROUND = Color.LightGray;
        private static Color FINGER_QUALITY_NOT_PRESENT_COLOR = Color.LightGray;
        private static Color FINGER_QUALITY_GOOD_COLOR = Color.Green;
        private static Color FINGER_QUALITY_FAIR_COLOR = Color.Yellow;
        private static Color FINGER_QUALITY_POOR_COLOR = Color.Red;

        /// <summary>
        /// Scanner life-cycle states. m_savedData.state holds the current one, and each
        /// handleTransitionTo* method lists the states it may leave from.
        /// </summary>
        private enum AppState
        {
            NO_SCANNER_ATTACHED,
            SCANNER_ATTACHED,
            REFRESH,
            INITIALIZING,
            INITIALIZED,
            CLOSING,
            STARTING_CAPTURE,
            CAPTURING,
            STOPPING_CAPTURE,
            IMAGE_CAPTURED,
            COMMUNICATION_BREAK
        }


        /// <summary>
        /// Holds the current state and display values for the preview. fingerQualityColors has
        /// FINGER_QUALITIES_COUNT (4) entries, all starting as the not-present color.
        /// </summary>
        private class AppData
        {
            public AppState state;
            public Bitmap imageBitmap;
            public int[] fingerQualityColors = { (int)FINGER_QUALITY_NOT_PRESENT_COLOR,
                    (int)FINGER_QUALITY_NOT_PRESENT_COLOR,(int)FINGER_QUALITY_NOT_PRESENT_COLOR,
                    (int)FINGER_QUALITY_NOT_PRESENT_COLOR };
            public string description = NO_DEVICE_DESCRIPTION_STRING;
            public int descriptionColor = NO_DEVICE_DESCRIPTION_COLOR;
            public bool imagePreviewImageClickable;
        }

        /// <summary>
        /// Created with state NO_SCANNER_ATTACHED, the enum's first value.
        /// </summary>
        AppData m_savedData = new AppData();

        /// <summary>
        /// Maps each state to one of the codes 1 to 11 used as Message.What; any other value gives
        /// -1.
        /// </summary>
        private int AppStateToInt(AppState oAppState)
        {
            switch (oAppState)
            {
                case AppState.NO_SCANNER_ATTACHED:
                    return 1;
                case AppState.SCANNER_ATTACHED:
                    return 2;
                case AppState.REFRESH:
                    return 3;
                case AppState.INITIALIZING:
                    return 4;
                case AppState.INITIALIZED:
                    return 5;
                case AppState.CLOSING:
                    return 6;
                case AppState.STARTING_CAPTURE:
                    return 7;
                case AppState.CAPTURING:
                    return 8;
                case AppState.STOPPING_CAPTURE:
                    return 9;
                case AppState.IMAGE_CAPTURED:
                    return 10;
                case AppState.COMMUNICATION_BREAK:
                    return 11;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reverse of AppStateToInt. An unknown code falls back to INITIALIZING, whose handler
        /// ignores it unless the state is SCANNER_ATTACHED.
        /// </summary>
        private AppState IntToAppState(int iAppState)
        {
            switch (iAppState)
            {
                case 1:
                    return AppState.NO_SCANNER_ATTACHED;
                case 2:
                    return AppState.SCANNER_ATTACHED;
                case 3:
                    return AppState.REFRESH;
                case 4:
                    return AppState.INITIALIZING;
                case 5:
                    return AppState.INITIALIZED;
                case 6:
                    return AppState.CLOSING;
                case 7:
                    return AppState.STARTING_CAPTURE;
                case 8:
                    return AppState.CAPTURING;
                case 9:
                    return AppState.STOPPING_CAPTURE;
                case 10:
                    return AppState.IMAGE_CAPTURED;
                case 11:
                    return AppState.COMMUNICATION_BREAK;
                default:
                    return AppState.INITIALIZING;
            }
        }

        /// <summary>
        /// Each transitionTo* method only posts a message. The state changes later, when
        /// ScanHandlerCallback handles it, so code after such a call still sees the old state.
        /// </summary>
        private void transitionToNoScannerAttached()
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.NO_SCANNER_ATTACHED));
            m_scanHandler.SendMessage(msg);
        }

        private void transitionToScannerAttached(string deviceDesc, int deviceCount)
        {
            // The device count goes in Arg1 and the description string in Obj, which is where
            // HandleMessage reads them back.
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.SCANNER_ATTACHED), deviceCount, 0, deviceDesc);
            m_scanHandler.SendMessage(msg);
        }

        private void transitionToRefresh()
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.REFRESH));
            m_scanHandler.SendMessage(msg);
        }
        private void transitionToInitializing(int deviceIndex)
        {
            // The device index travels in Arg1.
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.INITIALIZING), deviceIndex, 0);
            m_scanHandler.SendMessage(msg);
        }


        private void transitionToInitialized(IBScanDevice device)
        {
            // The device travels in Obj; null means the current m_ibScanDevice is kept.
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.INITIALIZED), device);
            m_scanHandler.SendMessage(msg);
        }

        private void transitionToClosing()
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.CLOSING));
            m_scanHandler.SendMessage(msg);
        }

        private void transitionToStartingCapture()
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.STARTING_CAPTURE));
            m_scanHandler.SendMessage(msg);
        }

        private void transitionToCapturing()
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.CAPTURING));
            m_scanHandler.SendMessage(msg);
        }

        private void transitionToStoppingCapture()
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.STOPPING_CAPTURE));
            m_scanHandler.SendMessage(msg);
        }

        /// <summary>
        /// Same message as transitionToStoppingCapture, posted after delayMillis so the stop check
        /// repeats. ReleaseScanner removes it if it is still pending.
        /// </summary>
        private void transitionToStoppingCaptureWithDelay(int delayMillis)
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.STOPPING_CAPTURE));
            m_scanHandler.SendMessageDelayed(msg, delayMillis);
        }

        private void transitionToImageCaptured(IBScanDevice.ImageData image, IBScanDevice.ImageType imageType, IBScanDevice.ImageData[] splitImageArray)
        {
            // The three values are packed into a Java.Lang.Object array in Obj, and HandleMessage
            // unpacks them by position 0, 1 and 2.
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.IMAGE_CAPTURED), 0, 0, new Java.Lang.Object[] { image, imageType, splitImageArray });
            m_scanHandler.SendMessage(msg);
        }

        private void transitionToCommunicationBreak()
        {
            Message msg = m_scanHandler.ObtainMessage(AppStateToInt(AppState.COMMUNICATION_BREAK));
            m_scanHandler.SendMessage(msg);
        }


        /// <summary>
        /// Leaves REFRESH only; in any other state the message is ignored.
        /// </summary>
        private void handleTransitionToNoScannerAttached()
        {
            if (m_savedData.state != AppState.REFRESH)
            {
                return;
            }

            m_savedData.state = AppState.NO_SCANNER_ATTACHED;
        }

        /// <summary>
        /// Like the no-scanner case, this moves only out of REFRESH.
        /// </summary>
        private void handleTransitionToScannerAttached(string deviceDesc, int deviceCount)
        {
            if (m_savedData.state != AppState.REFRESH)
            {
                return;
            }

            m_savedData.state = AppState.SCANNER_ATTACHED;
        }

        /// <summary>
        /// Enters REFRESH from NO_SCANNER_ATTACHED, SCANNER_ATTACHED or CLOSING and asks for USB
        /// permission for every IBScan device that lacks it. It then posts SCANNER_ATTACHED with
        /// device 0's "product - serial" text, or NO_SCANNER_ATTACHED when the count is 0 or the
        /// SDK throws.
        /// </summary>
        private void handleTransitionToRefresh()
        {
            switch (m_savedData.state)
            {
                case AppState.NO_SCANNER_ATTACHED:
                case AppState.SCANNER_ATTACHED:
                case AppState.CLOSING:
                    m_savedData.state = AppState.REFRESH;
                    UsbManager um = (UsbManager)GetSystemService(UsbService);
                    foreach (UsbDevice ud in um.DeviceList.Values)
                    {
                        if (IBScan.IsScanDevice(ud))
                        {
                            if (!um.HasPermission(ud))
                            {
                                Common.m_ibScan.RequestPermission(ud.DeviceId);
                            }
                        }
                    }

                    try
                    {
                        int deviceCount = Common.m_ibScan.DeviceCount;
                        if (deviceCount > 0)
                        {
                            try
                            {
                                IBScan.DeviceDesc deviceDesc = Common.m_ibScan.GetDeviceDescription(INITIALIZING_DEVICE_INDEX);
                                transitionToScannerAttached(deviceDesc.ProductName + " - " + deviceDesc.SerialNumber, deviceCount);
                                // The serial stored here is what doFinish returns as DeviceId.
                                m_sDeviceSerialNumber = deviceDesc.SerialNumber;
                            }
                            catch (IBScanException ex)
                            {
                                transitionToNoScannerAttached();
                            }
                        }
                        else
                        {
                            transitionToNoScannerAttached();
                        }
                    }
                    catch (IBScanException ex)
                    {
                        transitionToNoScannerAttached();
                    }
                    break;
                // From INITIALIZED, reading IsCaptureActive serves as a probe of the device. If it
                // throws, the device is closed, and the CLOSING handler then refreshes again.
                case AppState.INITIALIZED:
                    if (m_ibScanDevice != null)
                    {
                        try
                        {
                            bool b = m_ibScanDevice.IsCaptureActive;
                        }
                        catch (IBScanException ex)
                        {
                            transitionToClosing();
                        }
                    }
                    break;
                // Busy states ignore a refresh, so it cannot interrupt an open, a capture or a
                // stop that is in progress.
                case AppState.REFRESH:
                case AppState.INITIALIZING:
                case AppState.STARTING_CAPTURE:
                case AppState.CAPTURING:
                case AppState.STOPPING_CAPTURE:
                case AppState.IMAGE_CAPTURED:
                case AppState.COMMUNICATION_BREAK:
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves only out of SCANNER_ATTACHED and starts opening the device with the given index.
        /// </summary>
        private void handleTransitionToInitializing(int deviceIndex)
        {
            if (m_savedData.state != AppState.SCANNER_ATTACHED)
            {
                return;
            }

            m_savedData.state = AppState.INITIALIZING;
            // Preview long-click and the clickable flag stay off until an image is captured.
            m_imgPreview.LongClickable = false;
            m_savedData.imagePreviewImageClickable = false;

            m_lastImage = null;

            try
            {
                // Opening is asynchronous; the outcome comes back through ScanDeviceOpenComplete,
                // which posts INITIALIZED or CLOSING.
                Common.m_ibScan.OpenDeviceAsync(deviceIndex);
            }
            catch (IBScanException ex)
            {
                Common.makeToast(this, "Could not initialize device with exception " + ex.GetType(), ToastLength.Short);
                transitionToClosing();
            }
        }

        /// <summary>
        /// Accepts INITIALIZED after an open, after a failed capture start, after a finished stop
        /// and after an image. A null device keeps the existing m_ibScanDevice.
        /// </summary>
        private void handleTransitionToInitialized(IBScanDevice device)
        {
            switch (m_savedData.state)
            {
                case AppState.INITIALIZING:
                case AppState.STARTING_CAPTURE:
                case AppState.STOPPING_CAPTURE:
                case AppState.IMAGE_CAPTURED:
                    break;
                default:
                    return;
            }

            m_savedData.state = AppState.INITIALIZED;
            if (device != null)
            {
                try
                {
                    // Power-save mode is set on a best-effort basis; if the device refuses it, the
                    // device is still kept.
                    device.SetProperty(IBScanDevice.PropertyId.EnablePowerSaveMode, "TRUE");
                }
                catch (IBScanException ex)
                {
                }

                m_ibScanDevice = device;
            }
        }

        /// <summary>
        /// Closing from INITIALIZING, INITIALIZED or COMMUNICATION_BREAK closes the device if there
        /// is one. It then either finishes through doFinish, when exiting, or refreshes to look for
        /// a scanner again.
        /// </summary>
        private void handleTransitionToClosing()
        {
            switch (m_savedData.state)
            {
                case AppState.INITIALIZING:
                case AppState.INITIALIZED:
                case AppState.COMMUNICATION_BREAK:
                    break;
                default:
                    return;
            }

            m_savedData.state = AppState.CLOSING;

            if (m_ibScanDevice != null)
            {
                try
                {
                    m_ibScanDevice.Close();
                }
                catch (IBScanException ex)
                {
                }

                m_ibScanDevice = null;
            }

            if (m_bExiting)
            {
                // The state is now CLOSING, so CloseScanner inside doFinish returns 0 and the save
                // and finish go ahead.
                if (doFinish() != 0)
                {
                    Common.makeToast(this, m_sLastError, ToastLength.Long);
                    Common.setText(this, m_txtInstructions, m_sLastError);
                }
            }
            else
            {
                transitionToRefresh();
            }
        }

        /// <summary>
        /// Starts a capture only from INITIALIZED.
        /// </summary>
        private void handleTransitionToStartingCapture()
        {
            switch (m_savedData.state)
            {
                case AppState.INITIALIZED:
                    break;
                default:
                    return;
            }

            m_savedData.state = AppState.STARTING_CAPTURE;

            try
            {
                // Resolution is fixed at Resolution500, and the image type comes from OnCreate. On
                // success CAPTURING is posted; on failure INITIALIZED with null keeps the device
                // for another try.
                m_ibScanDevice.BeginCaptureImage(m_imageType, IBScanDevice.ImageResolution.Resolution500, 3);

                transitionToCapturing();
            }
            catch (IBScanException ex)
            {
                Common.makeToast(this, "Could not begin capturing with error " + ex.GetType(), ToastLength.Short);
                transitionToInitialized(null);
            }
        }

        private void handleTransitionToCapturing()
        {
            if (m_savedData.state != AppState.STARTING_CAPTURE)
            {
                return;
            }

            m_savedData.state = AppState.CAPTURING;
            Common.setEnabled(this, Resource.Id.btnCaptureFPCapture, false);
            Common.setEnabled(this, Resource.Id.btnOKFPCapture, false);

            // The device listener is attached only now, so preview and result callbacks begin once
            // capture is running.
            m_ibScanDevice.SetScanDeviceListener(this);

            if (m_bTwoFinger)
            {
                Common.makeToast(this, "Now capturing...put fingers on the sensor", ToastLength.Short);
            }
            else
            {
                Common.makeToast(this, "Now capturing...put finger on the sensor", ToastLength.Short);
            }
        }

        private void handleTransitionToStoppingCapture()
        {
            switch (m_savedData.state)
            {
                case AppState.CAPTURING:
                case AppState.STOPPING_CAPTURE:
                    break;
                default:
                    return;
            }

            // Accepting STOPPING_CAPTURE as a source lets this handler re-enter itself through the
            // delayed message until the SDK reports the capture as inactive. Example: a stop
            // requested mid-capture is rechecked every 250 ms, and the first check that finds
            // IsCaptureActive false posts INITIALIZED.
            m_savedData.state = AppState.STOPPING_CAPTURE;

            bool complete = false;
            try
            {
                if (!m_ibScanDevice.IsCaptureActive)
                {
                    complete = true;
                }
                else
                {
                    // cancelCapture may not have any immediate effect, but a CallbackType.RESULT_IMAGE_AVAILABLE callback will be triggered soon after this call, where the transition will finish up
                    try
                    {
                        m_ibScanDevice.CancelCaptureImage();
                        m_bLive = false;
                    }
                    catch (IBScanException ex)
                    {
                        Common.makeToast(this, "Could not cancel capturing with error " + ex.GetType(), ToastLength.Short);
                        complete = true;
                    }
                }
            }
            catch (IBScanException ex)
            {
                Common.makeToast(this, "Could not query capture active state " + ex.GetType(), ToastLength.Short);
                complete = true;
            }

            // Errors while cancelling or querying also end the wait, so a failing device does not
            // keep the retry loop running.
            if (complete)
            {
                transitionToInitialized(null);
            }
            else
            {
                transitionToStoppingCaptureWithDelay(STOPPING_CAPTURE_DELAY_MILLIS);
            }
        }

        private void handleTransitionToImageCaptured(IBScanDevice.ImageData image, IBScanDevice.ImageType imageType, IBScanDevice.ImageData[] splitImageArray)
        {
            // Images that arrive outside CAPTURING are dropped with a toast.
            if (m_savedData.state != AppState.CAPTURING)
            {
                Common.makeToast(this, "Received unexpected transition to STOPPING_CAPTURE from " + m_savedData.state,
                        ToastLength.Short);
                return;
            }
            
            m_savedData.state = AppState.IMAGE_CAPTURED;

            m_lastImage = image;

            // splitImageArray is read only in two-finger mode, where it must hold at least two
            // images; single-finger results ignore it.
            if (m_bTwoFinger)
            {
                m_lastImageSplit1 = splitImageArray[0];
                m_lastImageSplit2 = splitImageArray[1];
            }

            m_savedData.imagePreviewImageClickable = true;
            m_imgPreview.LongClickable = true;

            if (m_bFPCaptureBeep)
            {
                Common.doBeepSound(this);
            }
            if (m_bFPCaptureVibrate)
            {
                Common.doVibrate(this, 300);
            }

            // m_bCaptured lets OK save this image and lets a preview click open it.
            m_bCaptured = true;
            m_bLive = false;

            Common.setEnabled(this, Resource.Id.btnCaptureFPCapture, true);
            Common.setEnabled(this, Resource.Id.btnOKFPCapture, true);

            // With auto-next, OK runs here while the state is IMAGE_CAPTURED, so CloseScanner
            // returns 0 and doFinish saves at once.
            if (m_bFPCaptureAutoNext)
            {
                btnOK_Click(null);
            }

            // Returns to INITIALIZED with the device kept, ready for another Capture press.
            transitionToInitialized(null);
        }

        /// <summary>
        /// A broken link from an open, capturing or stopping device leads to CLOSING, which then
        /// refreshes or finishes.
        /// </summary>
        private void handleTransitionToCommunicationBreak()
        {
            switch (m_savedData.state)
            {
                case AppState.INITIALIZED:
                case AppState.CAPTURING:
                case AppState.STOPPING_CAPTURE:
                    break;
                default:
                    return;
            }

            m_savedData.state = AppState.COMMUNICATION_BREAK;
            transitionToClosing();
        }

        /// <summary>
        /// Holds the activity so the nested class can reach its private handlers and fields.
        /// </summary>
        private class ScanHandlerCallback : Java.Lang.Object, Handler.ICallback
        {
            private ScannerCaptureIBActivity m_oActivity;

            public ScanHandlerCallback(ScannerCaptureIBActivity oActivity)
            {
                m_oActivity = oActivity;
            }

            /// <summary>
            /// Decodes msg.What into an AppState, runs that state's handler and then adds per-state
            /// follow-ups: the exit path through doFinish, the first-time automatic open and
            /// capture, and the instruction text. Returning false lets the Handler's own
            /// HandleMessage run as well.
            /// </summary>
            public bool HandleMessage(Message msg)
            {
                AppState oAppState = m_oActivity.IntToAppState(msg.What);
                switch (oAppState)
                {
                    case AppState.NO_SCANNER_ATTACHED:
                        m_oActivity.handleTransitionToNoScannerAttached();
                        break;
                    case AppState.SCANNER_ATTACHED:
                        string deviceDesc = (string)msg.Obj;
                        int deviceCount = msg.Arg1;
                        m_oActivity.handleTransitionToScannerAttached(deviceDesc, deviceCount);
                        // While exiting, reaching SCANNER_ATTACHED means no device is open, so
                        // doFinish completes at once.
                        if (m_oActivity.m_bExiting && m_oActivity.doFinish() != 0)
                        {
                            Common.makeToast(m_oActivity, m_oActivity.m_sLastError, ToastLength.Long);
                            Common.setText(m_oActivity, m_oActivity.m_txtInstructions, m_oActivity.m_sLastError);
                        }
                        // On the first pass only, the scanner is opened without a button press.
                        if (!m_oActivity.m_bExiting && m_oActivity.m_bFirstLive)
                        {
                            m_oActivity.transitionToInitializing(INITIALIZING_DEVICE_INDEX);
                        }
                        break;
                    case AppState.REFRESH:
                        m_oActivity.handleTransitionToRefresh();
                        Common.setText(m_oActivity, m_oActivity.m_txtInstructions, "Initializing ...");
                        break;
                    case AppState.INITIALIZING:
                        int deviceIndex = msg.Arg1;
                        m_oActivity.handleTransitionToInitializing(deviceIndex);
                        break;
                    case AppState.INITIALIZED:
                        IBScanDevice device = (IBScanDevice)msg.Obj;
                        m_oActivity.handleTransitionToInitialized(device);
                        // While exiting, INITIALIZED means a stop has ended; doFinish now posts
                        // CLOSING and returns quietly.
                        if (m_oActivity.m_bExiting && m_oActivity.doFinish() != 0)
                        {
                            Common.makeToast(m_oActivity, m_oActivity.m_sLastError, ToastLength.Long);
                            Common.setText(m_oActivity, m_oActivity.m_txtInstructions, m_oActivity.m_sLastError);
                        }
                        if (!m_oActivity.m_bExiting && m_oActivity.m_bFirstLive)
                        {
                            // The flag is cleared here, so only the first opened device starts
                            // capturing by itself.
                            m_oActivity.m_bFirstLive = false;
                            m_oActivity.transitionToStartingCapture();
                        }
                        break;
                    case AppState.CLOSING:
                        m_oActivity.handleTransitionToClosing();
                        break;
                    case AppState.STARTING_CAPTURE:
                        m_oActivity.handleTransitionToStartingCapture();
                        break;
                    case AppState.CAPTURING:
                        m_oActivity.handleTransitionToCapturing();
                        if (m_oActivity.m_bTwoFinger)
                        {
                            Common.setText(m_oActivity, m_oActivity.m_txtInstructions, "Place two fingers on scanner");
                        }
                        else
                        {
                            Common.setText(m_oActivity, m_oActivity.m_txtInstructions, "Place finger on scanner");
                        }
                        break;
                    case AppState.STOPPING_CAPTURE:
                        m_oActivity.handleTransitionToStoppingCapture();
                        break;
                    case AppState.IMAGE_CAPTURED:
                        Java.Lang.Object[] oObjects = (Java.Lang.Object[])msg.Obj;
                        IBScanDevice.ImageData image = (IBScanDevice.ImageData)oObjects[0];
                        IBScanDevice.ImageType imageType = (IBScanDevice.ImageType)oObjects[1];
                        IBScanDevice.ImageData[] splitImageArray;
                        if (m_oActivity.m_bTwoFinger)
                        {
                            // The third slot is cast to an image array only in two-finger mode;
                            // otherwise null is passed on.
                            splitImageArray = (IBScanDevice.ImageData[])(Java.Lang.Object[])oObjects[2];
                        }
                        else
                        {
                            splitImageArray = null;
                        }
                        m_oActivity.handleTransitionToImageCaptured(image, imageType, splitImageArray);
                        Common.setText(m_oActivity, m_oActivity.m_txtInstructions, "Click OK to accept");
                        break;
                    case AppState.COMMUNICATION_BREAK:
                        m_oActivity.handleTransitionToCommunicationBreak();
                        break;
                }
                return false;
            }
        }

        #endregion  Scan Control

        #region IBScanDeviceListener Callbacks

        /// <summary>
        /// Acquisition start and end need no action here.
        /// </summary>
        public void DeviceAcquisitionBegun(IBScanDevice device, IBScanDevice.ImageType imageType)
        {
        }

        public void DeviceAcquisitionCompleted(IBScanDevice device, IBScanDevice.ImageType imageType)
        {
        }

        /// <summary>
        /// Posts COMMUNICATION_BREAK, and the state machine closes the device from there.
        /// </summary>
        public void DeviceCommunicationBroken(IBScanDevice device)
        {
            Common.makeToast(this, "Communication break with device", ToastLength.Short);
            transitionToCommunicationBreak();
        }

        public void DeviceFingerCountChanged(IBScanDevice device, IBScanDevice.FingerCountState fingerState)
        {
        }

        public void DeviceFingerQualityChanged(IBScanDevice device, IBScanDevice.FingerQualityState[] fingerQualities)
        {
        }

        public void DeviceImagePreviewAvailable(IBScanDevice device, IBScanDevice.ImageData image)
        {
            // Any error while drawing a frame is swallowed, so one bad frame does not stop the
            // capture.
            try
            {
                // Do garbage collect before displaying new image
                System.GC.Collect(1);
                // Check auto stop (m_iAutoStopSeconds after the activity started it will call btnCancel_Click)
                if (m_iAutoStopSeconds > 0)
                {
                    // Example: with the limit at 20, a frame 25 seconds after OnCreate gives now
                    // minus 20, which is 5 seconds after the start time and so later than it. The
                    // capture is cancelled and the activity exits without saving.
                    if (DateTime.Now.AddSeconds(-m_iAutoStopSeconds) > m_dStartedActivity)
                    {
                        Common.makeToast(this, "Scanner timeout", ToastLength.Short);
                        btnCancel_Click(null);
                        return;
                    }
                }

                // Fits the image into the view, keeping its aspect ratio, with integer math. A
                // 600x800 view and a 400x500 image give fittedHeight 600*500/400 = 750, which
                // fits, so the bitmap is 600x750. A 600x600 view gives 750 > 600, so the width
                // becomes 600*400/500 = 480 and the bitmap is 480x600.
                int maxWidth = m_imgPreview.MeasuredWidth;
                int maxHeight = m_imgPreview.MeasuredHeight;

                int fittedHeight = (maxWidth * image.Height) / image.Width;
                if (fittedHeight > maxHeight)
                {
                    // reduce sides instead of height
                    maxWidth = (maxHeight * image.Width) / image.Height;
                }
                else
                {
                    // reduce height instead of sides
                    maxHeight = fittedHeight;
                }

                Android.Graphics.Bitmap oBMP = null;
                // For rolled captures, the device's rolling state and line position are passed to
                // the bitmap converter. If they cannot be read, a plain scaled bitmap is used
                // instead.
                if (m_imageType.Equals(IBScanDevice.ImageType.RollSingleFinger))
                {
                    IBScanDevice.RollingData rollingData;
                    try
                    {
                        rollingData = m_ibScanDevice.RollingInfo;
                    }
                    catch (IBScanException ex)
                    {
                        rollingData = null;
                    }

                    if (rollingData != null)
                    {
                        oBMP = image.ToBitmapScaled(maxWidth, maxHeight, rollingData.RollingState, rollingData.RollingLineX);
                    }
                    else
                    {
                        oBMP = image.ToBitmapScaled(maxWidth, maxHeight);
                    }
                }
                else
                {
                    oBMP = image.ToBitmapScaled(maxWidth, maxHeight);
                }

                if (oBMP != null)
                {
                    Common.setBitmap(this, m_imgPreview, oBMP);
                }
            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Final results are handled by DeviceImageResultExtendedAvailable; this callback does
        /// nothing.
        /// </summary>
        public void DeviceImageResultAvailable(IBScanDevice device, IBScanDevice.ImageData image, IBScanDevice.ImageType imageType, IBScanDevice.ImageData[] splitImageArray)
        {
        }

        /// <summary>
        /// Shows the final image, scaled like a preview frame, then posts IMAGE_CAPTURED with
        /// segmentImageArray as the split images that the two-finger save reads. On failure it
        /// shows a toast and posts nothing, so the state stays CAPTURING.
        /// </summary>
        public void DeviceImageResultExtendedAvailable(IBScanDevice device, IBScanException imageStatus, IBScanDevice.ImageData image, IBScanDevice.ImageType imageType, int detectedFingerCount, IBScanDevice.ImageData[] segmentImageArray, IBScanDevice.SegmentPosition[] segmentPositionArray)
        {
            try
            {
                int maxWidth = m_imgPreview.MeasuredWidth;
                int maxHeight = m_imgPreview.MeasuredHeight;

                int fittedHeight = (maxWidth * image.Height) / image.Width;
                if (fittedHeight > maxHeight)
                {
                    // reduce sides instead of height
                    maxWidth = (maxHeight * image.Width) / image.Height;
                }
                else
                {
                    // reduce height instead of sides
                    maxHeight = fittedHeight;
                }

                Android.Graphics.Bitmap oBMP = null;
                oBMP = image.ToBitmapScaled(maxWidth, maxHeight);

                if (oBMP != null)
                {
                    Common.setBitmap(this, m_imgPreview, oBMP);
                }

                transitionToImageCaptured(image, imageType, segmentImageArray);
            }
            catch (System.Exception e)
            {
                Common.makeToast(this, "image result error: " + e.ToString(), ToastLength.Short);
            }
        }

        public void DevicePlatenStateChanged(IBScanDevice device, IBScanDevice.PlatenState platenState)
        {
        }

        public void DevicePressedKeyButtons(IBScanDevice device, int pressedKeyButtons)
        {
        }

        public void DeviceWarningReceived(IBScanDevice device, IBScanException warning)
        {
        }
        #endregion

        #region IBScanListener Callbacks
        public void ScanDeviceAttached(int deviceId)
        {
            // May or may not have permission - could always request with requestPermission
            if (!Common.m_ibScan.HasPermission(deviceId))
            {
                Common.m_ibScan.RequestPermission(deviceId);
            }
        }

        /// <summary>
        /// Any change in the attached-device count triggers a refresh, which acts only in the idle
        /// states or INITIALIZED.
        /// </summary>
        public void ScanDeviceCountChanged(int deviceCount)
        {
            transitionToRefresh();
        }

        public void ScanDeviceDetached(int deviceId)
        {
        }

        public void ScanDeviceInitProgress(int deviceIndex, int progressValue)
        {
        }

        /// <summary>
        /// A null device means the asynchronous open failed; CLOSING then refreshes or finishes.
        /// </summary>
        public void ScanDeviceOpenComplete(int deviceIndex, IBScanDevice device, IBScanException exception)
        {
            if (device != null)
            {
                transitionToInitialized(device);
            }
            else
            {
                transitionToClosing();
            }
        }

        public void ScanDevicePermissionGranted(int deviceId, bool granted)
        {
        }
        #endregion
    }
}
