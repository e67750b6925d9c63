#pragma warning disable 1591

namespace FetchFPs
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues()
		{
			global::FIO.Resource.String.ApplicationName = global::FetchFPs.Resource.String.ApplicationName;
			global::FIO.Resource.String.Hello = global::FetchFPs.Resource.String.Hello;
		}
		
		public class String
		{
            public const int ApplicationName = 2130968576;

            public const int Hello = 2130968577;

            public const int app_name = 2130968578;

            public const int cancel = 2130968579;

            public const int displayimage_imagedesc = 2130968580;

            public const int finger_leftindex = 2130968581;

            public const int finger_leftlittle = 2130968582;

            public const int finger_leftmiddle = 2130968583;

            public const int finger_leftring = 2130968584;

            public const int finger_leftthumb = 2130968585;

            public const int finger_rightindex = 2130968586;

            public const int finger_rightlittle = 2130968587;

            public const int finger_rightmiddle = 2130968588;

            public const int finger_rightring = 2130968589;

            public const int finger_rightthumb = 2130968590;

            public const int main_captureone = 2130968591;

            public const int main_fileprefix = 2130968592;

            public const int no = 2130968593;

            public const int ok = 2130968594;

            public const int scannercaptureib_capture = 2130968595;

            public const int scannercaptureib_choose_hand = 2130968596;

            public const int scannercaptureib_fpcaptureautonext = 2130968597;

            public const int scannercaptureib_fpcapturebeep = 2130968598;

            public const int scannercaptureib_fpcapturevibrate = 2130968599;

            public const int scannercaptureib_lefthand = 2130968600;

            public const int scannercaptureib_preview_image = 2130968601;

            public const int scannercaptureib_previewimage = 2130968602;

            public const int scannercaptureib_recapture = 2130968603;

            public const int scannercaptureib_righthand = 2130968604;

            public const int yes = 2130968605;

            public const int mTitleActionBarFPCapture = 2130968606;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public class Drawable
		{
            // aapt resource value: 0x7f010000
            public const int Icon = 2130771968;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public class Layout
		{
            // aapt resource value: 0x7f030000
            public const int activity_display_image = 2130903040;

            // aapt resource value: 0x7f030001
            public const int activity_scanner_capture_ibscan = 2130903041;

            // aapt resource value: 0x7f030002
            public const int Main = 2130903042;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Style
		{
            // aapt resource value: 0x7f050000
            public const int AppTheme = 2131034112;

            // aapt resource value: 0x7f050001
            public const int DividerHorizontal = 2131034113;

            // aapt resource value: 0x7f050002
            public const int DividerVertical = 2131034114;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
		
		public class Id
		{
            // aapt resource value: 0x7f020000
            public const int btnCaptureFPCapture = 2130837504;

            // aapt resource value: 0x7f020001
            public const int btnCaptureOne = 2130837505;

            // aapt resource value: 0x7f020002
            public const int btnOKFPCapture = 2130837506;

            // aapt resource value: 0x7f020003
            public const int imgImage = 2130837507;

            // aapt resource value: 0x7f020004
            public const int imgPreviewFPCapture = 2130837508;

            // aapt resource value: 0x7f020005
            public const int infoLayout = 2130837509;

            // aapt resource value: 0x7f020006
            public const int spinFingerFPCapture = 2130837510;

            // aapt resource value: 0x7f020007
            public const int txtFilePrefix = 2130837511;

            // aapt resource value: 0x7f020008
            public const int txtInstructionsFPCapture = 2130837512;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		
	}
}
