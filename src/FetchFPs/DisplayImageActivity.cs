/*
 * Shows one image in landscape, with the "Name" extra as the action bar subtitle. It requires the
 * "Image" extra to hold encoded image bytes. Tapping the image, pressing Up, or any layout button
 * bound to btnCancel_Click all finish the activity.
 */
using System;
using System.Runtime;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Android.Provider;
using Android.Media;

using Java.Interop;
using Java.IO;
using Java.Text;
using Java.Util;
using Java.Lang;

namespace FetchFPs
{
    [Activity (Label = "DisplayImageActivity", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Landscape, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]                
    class DisplayImageActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetTitle(Resource.String.app_name);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.activity_display_image);

            string sName = Intent.GetStringExtra("Name");
            ActionBar.Subtitle = sName;
            byte[] imageBytes = Intent.GetByteArrayExtra("Image");

            ImageView img = (ImageView)FindViewById(Resource.Id.imgImage);            
            // A missing Image extra leaves imageBytes null, so Length throws. Bytes that do not
            // decode give a null bitmap and an empty view.
            Bitmap oBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
            img.SetImageBitmap(oBitmap);
            img.SetScaleType(ImageView.ScaleType.FitCenter);

            img.Click += delegate {
                btnCancel_Click(null);
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                btnCancel_Click(null);

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Export exposes the method to Java by name, which an android:onClick entry in a layout
        /// needs in order to call it.
        /// </summary>
        [Export("btnCancel_Click")]
        public void btnCancel_Click(View view)
        {
            Finish();
        }

    }
}
