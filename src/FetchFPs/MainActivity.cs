/*
 * Launcher screen that captures one fingerprint and uploads it. The button starts
 * ScannerCaptureIBActivity for a result, passing the allowed finger codes, WSQ and BMP paths in
 * internal storage, and the last finger used. When a captured result returns, the files are
 * renamed, and the BMP is read back with Common.readFile and written through an FIO.clsFIO object
 * under the prefix plus the finger code. Errors travel in m_sLastError and are shown with
 * Common.makeAlert.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime;

using Android.App;
using Android.Content;          // required for intent used to launch a second activity
using Android.Content.PM;       // required for screen orientation
using Android.Runtime;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Java.Interop;

namespace FetchFPs
{
    [Activity(Label = "FetchFPs", MainLauncher = true, Icon = "@drawable/icon", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Landscape, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class MainActivity : Activity
    {
        private string m_sFP1FileNameBMP = "";
        private string m_sFP1FileNameWSQ = "";
        private string m_sFP2FileNameBMP = "";
        private string m_sFP2FileNameWSQ = "";
        /// <summary>
        /// Two-letter codes from Common.getFingerLabelTwoCharacter for the ten single fingers, with
        /// no slaps.
        /// </summary>
        private string m_sAllowedFingers = "RT,RI,RM,RR,RL,LT,LI,LM,LR,LL";
        private string m_sFinger = string.Empty;

        private string m_sDeviceSerialNumber = "";
        private string m_sLastError = "";

        private Java.IO.File m_oFilesDir;        

        private Button m_btnCaptureOne;
        private EditText m_txtFilePrefix;        

        /// <summary>
        /// Starts at 0, which no finger code maps to. After each result it holds the returned
        /// finger, which the next capture is sent.
        /// </summary>
        private int m_iFinger;

        /// <summary>
        /// Request code that OnActivityResult compares against to recognise the capture result.
        /// </summary>
        private const int ACTIVITYCAPTUREFP1 = 61;       
        private const int ACTIVITYSENDEMAIL = 11;        

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // An instance that is not the root of its task closes at once, so only the root
            // instance builds the screen.
            if (!IsTaskRoot)
            {
                Finish();
                return;
            }

            SetContentView(Resource.Layout.Main);

            // Just use internal app storage
            m_oFilesDir = FilesDir;

            if (!m_oFilesDir.Exists())
            {
                m_oFilesDir.Mkdirs();
            }

            // Fixed paths in the app's private files directory, handed to the capture activity and
            // renamed after a successful capture.
            m_sFP1FileNameBMP = new Java.IO.File(m_oFilesDir, "fp1.bmp").AbsolutePath;
            m_sFP2FileNameBMP = new Java.IO.File(m_oFilesDir, "fp2.bmp").AbsolutePath;
            m_sFP1FileNameWSQ = new Java.IO.File(m_oFilesDir, "fp1.wsq").AbsolutePath;
            m_sFP2FileNameWSQ = new Java.IO.File(m_oFilesDir, "fp2.wsq").AbsolutePath;
            
            
            m_btnCaptureOne = (Button)FindViewById(Resource.Id.btnCaptureOne);
            m_txtFilePrefix = (EditText)FindViewById(Resource.Id.txtFilePrefix);

            // The default prefix is the current local time as yyyyMMddhhmmss plus an underscore,
            // where hh is the 12-hour hour; the user may edit it before capturing.
            Common.setText(this, m_txtFilePrefix, System.DateTime.Now.ToString("yyyyMMddhhmmss", System.Globalization.CultureInfo.InvariantCulture) + "_");

            Common.setEnabled(this, m_btnCaptureOne, true); // Enable controls based on capturing

        }

        [Export("btnCaptureOne_Click")]
        public void btnCaptureOne_Click(View view)
        {
            try
            {
                // Collects generations 0 and 1 only, not a full collection.
                System.GC.Collect(1);                
                
                if (doCaptureFP1() != 0) 
                {
                        Common.makeAlert(this, this.Resources.GetString(Resource.String.app_name), m_sLastError);
                }                   
            }
            catch (Java.Lang.Exception ex)
            {
                m_sLastError = "Error (btnCaptureOne): " + ex.Message;
                Common.makeAlert(this, this.Resources.GetString(Resource.String.app_name), m_sLastError);
            }
        }      
        
        private int doCaptureFP1()
        {
            try
            {
                // Start capture one finger
                Intent t = new Intent(this, typeof(ScannerCaptureIBActivity));
                t.PutExtra("AllowedFingers", m_sAllowedFingers);
                t.PutExtra("FPFileNameWSQ", m_sFP1FileNameWSQ);
                t.PutExtra("FPFileNameBMP", m_sFP1FileNameBMP);
                t.PutExtra("Finger", m_iFinger.ToString());

                // Returns as soon as the activity is started. A 0 here means launched, not
                // captured; the files are handled later in OnActivityResult.
                StartActivityForResult(t, ACTIVITYCAPTUREFP1);
            }
            catch (Java.Lang.Exception ex)
            {
                m_sLastError = "Error (doCaptureFP1): " + ex.Message;
                return 1;
            }

            return 0;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            string sFileNameBMP = string.Empty;
            string sFileNameWSQ = string.Empty;
            byte[] oBMPBytes = null;
            
            string sFingerName = string.Empty;            

            if (requestCode == ACTIVITYCAPTUREFP1)
            {
                System.GC.Collect(1);                

                // On cancel, data may be null, so nothing is read from it.
                if (resultCode == Result.Canceled)
                    return;

                // Every extra arrives as a string, so bool.Parse and int.Parse throw if Captured
                // or Finger is missing or malformed. Finger and DeviceId are stored even when
                // nothing was captured.
                bool bCaptured = bool.Parse(data.GetStringExtra("Captured"));
                m_iFinger = int.Parse(data.GetStringExtra("Finger"));
                m_sFinger = Common.getFingerLabelTwoCharacter(m_iFinger);
                m_sDeviceSerialNumber = data.GetStringExtra("DeviceId");

                if (bCaptured == false)
                {
                    return;
                }

                // The upload name is the prefix, the finger code and ".BMP"; for example, prefix
                // "A_" with finger 2 gives "A_RI.BMP".
                sFingerName = m_txtFilePrefix.Text + m_sFinger + ".BMP";

                Common.makeToast(this, "Writing file to FIO: " + sFingerName, ToastLength.Short);

                // Both fp1 files move to fixed EmailFPs_fp1 names in the same directory, and the
                // BMP is then read from its new name.
                sFileNameBMP = new Java.IO.File(m_oFilesDir, "EmailFPs_fp1.BMP").AbsolutePath;
                sFileNameWSQ = new Java.IO.File(m_oFilesDir, "EmailFPs_fp1.WSQ").AbsolutePath;

                Java.IO.File f;
                f = new Java.IO.File(m_sFP1FileNameBMP);
                f.RenameTo(new Java.IO.File(sFileNameBMP));

                f = new Java.IO.File(m_sFP1FileNameWSQ);
                f.RenameTo(new Java.IO.File(sFileNameWSQ));

                FIO.clsFIO oFIO = new FIO.clsFIO("https://fileservice.example/fio/fio.asmx", FIO.Enums.SoapType.ESoap);

                // If the BMP cannot be read, the upload is skipped and the error shown. Only the
                // BMP bytes are ever uploaded, never the WSQ.
                if (Common.readFile(sFileNameBMP, ref oBMPBytes, ref m_sLastError) != 0)
                {
                    Common.makeAlert(this, this.Resources.GetString(Resource.String.app_name), m_sLastError);
                    return;
                }

                // The second toast follows as soon as Write returns.
                oFIO.Write(true, sFingerName, oBMPBytes);
                Common.makeToast(this, "File written to FIO: " + sFingerName, ToastLength.Short);
            }
            
        }        

    }
}
