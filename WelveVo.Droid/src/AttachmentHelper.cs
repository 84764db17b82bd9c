using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using WelveVo.Helpers;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    public static class AttachmentHelper
    {
        /// <summary>
        /// Decodes image bytes at about the requested size: the image is subsampled by the largest
        /// power of two that keeps it at least that big. Data that is no image gives null.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int reqWidth, int reqHeight)
        {
            if (data == null || data.Length == 0)
                return null;
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
            if (options.OutWidth <= 0 || options.OutHeight <= 0)
                return null;

            int sampleSize = 1;
            if (reqWidth > 0 && reqHeight > 0)
                while (options.OutHeight / (sampleSize * 2) >= reqHeight && options.OutWidth / (sampleSize * 2) >= reqWidth)
                    sampleSize *= 2;

            options.InSampleSize = sampleSize;
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
        }

        /// <summary>
        /// Asks for the image file (the device's own picture files, starting in the app's Pictures
        /// folder), then sizes it in ImageResizeActivity for the activity's requestCode.
        /// </summary>
        public static void AskPhotoFile(Activity activity, int requestCode)
        {
            string folder = System.IO.Path.Combine(FileSystem.AppDataDirectory, "Pictures");
            var edtImagePath = new EditText(activity)
            {
                Id = Resource.Id.edtImagePath,
                Hint = activity.GetString(Resource.String.acct_attach_photo_hint),
                Text = folder + System.IO.Path.DirectorySeparatorChar
            };
            new Android.Support.V7.App.AlertDialog.Builder(activity)
                .SetTitle(activity.GetString(Resource.String.acct_attach_photo_title))
                .SetView(edtImagePath)
                .SetPositiveButton(activity.GetString(Resource.String.acct_ok), (sender, e) =>
                {
                    string path = (edtImagePath.Text ?? string.Empty).Trim();
                    if (!System.IO.File.Exists(path))
                    {
                        DialogAlert.Show(activity, activity.GetString(Resource.String.acct_attach_photo_missing), QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                        return;
                    }
                    var intent = new Intent(activity, typeof(ImageResizeActivity));
                    intent.PutExtra("filePath", path);
                    activity.StartActivityForResult(intent, requestCode);
                })
                .SetNegativeButton(activity.GetString(Resource.String.acct_cancel), (sender, e) => { })
                .Create().Show();
        }
    }
}
