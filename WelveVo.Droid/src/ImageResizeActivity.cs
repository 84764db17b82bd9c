/*
 * Lets the user pick a target size for a photo, previews it, and returns a chosen file name to the
 * caller. The file path comes from the filePath intent extra. loadAndResizeBitmap decodes it with
 * power-of-two subsampling and EXIF-based rotation into the static originalImage. Selecting a
 * radio button rescales originalImage so its longer side equals 2048, 1536 or 1024 pixels, and
 * stores the result in the static resizedImage. Save compresses that bitmap to JPEG to check it
 * against the upload limit from preferences, then finishes with Result.Ok and an imageName extra.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    /// <summary>
    /// ImageResizeActivity Class is used for display image resize UI.
    /// </summary>
    [Activity(Label = "ImageResizeActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class ImageResizeActivity : AppCompatActivity
    {
        #region Viariable
        /// <summary>
        /// Empty until OnCreate reads the intent extra; SetViews loads an image only when this is
        /// non-empty.
        /// </summary>
        string filePath = string.Empty;
        RadioGroup radioGroup;
        EditText edtImageName;
        ImageView imgViewer;
        Button btnSave;
        /// <summary>
        /// Static, so it is shared by every instance and outlives the activity; a new instance
        /// started without a file path keeps and previews whatever an earlier one loaded.
        /// </summary>
        public static Bitmap originalImage { get; set; }
        /// <summary>
        /// Written by every radio selection and read by Save; being static, it remains reachable
        /// after Finish.
        /// </summary>
        public static Bitmap resizedImage { get; set; }
        Android.Support.V7.Widget.Toolbar toolbar;
        #endregion

        #region Event
        /// <summary>
        /// Handles the <see cref="E:Create" /> event.
        /// </summary>
        /// <param name="savedInstanceState">The saved instance state.</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.ImageResizeActivity);
                // May be null when the caller sets no extra; SetViews then skips loading.
                filePath = Intent.GetStringExtra("filePath");
                // InitViews must run before SetViews, which uses the radio group, image view and
                // name field found there; SetToolBar looks up btnSave itself.
                InitViews();
                SetToolBar();
                SetViews();
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Sets the tool bar.
        /// </summary>
        void SetToolBar()
        {
            try
            {
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                btnSave = FindViewById<Button>(Resource.Id.btnSave);
                toolbar.SetTitleTextColor(Android.Graphics.Color.White);
                toolbar.Title = QuarevikAMCaption.Get("Common", "TitleImageResizer");
                toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.action_more_white);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // The toolbar's up arrow closes the activity without calling SetResult.
                toolbar.NavigationClick += (sender, e) =>
                {
                    Finish();
                };
                btnSave.Click += async (sender, e) =>
                {
                    try
                    {
                        // Nothing happens on Save until a radio selection has produced
                        // resizedImage.
                        if (resizedImage != null)
                        {
                            // The JPEG bytes at quality 100 serve only the size check; the result
                            // intent carries just the name, and the pixels stay in the static
                            // resizedImage.
                            MemoryStream stream = new MemoryStream();
                            resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                            byte[] byteArr = stream.ToArray();
                            // For an oversize image the dialog is shown and the activity stays
                            // open, so a smaller size can be chosen.
                            if (!CheckFileSizeExceeds(byteArr))
                            {
                                Intent intent = null;
                                intent = new Intent(this, typeof(AttachmentsActivity));

                                intent.PutExtra("imageName", SetImageName());

                                // The intent is handed to the caller as result data through
                                // SetResult; the AttachmentsActivity component set on it starts
                                // nothing here.
                                SetResult(Result.Ok, intent);
                                Finish();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                CustomColor.SetToolbarBgColor(this, Resource.Color.tool_blue_color, toolbar);
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Returns true when the bytes are null or longer than the limit, and false otherwise; only
        /// the oversize case shows a dialog.
        /// </summary>
        public bool CheckFileSizeExceeds(byte[] fileBytes)
        {
            if (fileBytes is null)
            {
                return true;
            }

            // The limit is kept in bytes; 0, which is also the value when the key is missing, and
            // negative values turn the check off.
            int maxUploadLimit = Xamarin.Essentials.Preferences.Get("MaxUploadLimit", 0);

            // Verify the file size using file limits stored in preferences as bytes.
            if (maxUploadLimit > 0 && fileBytes.Count() > maxUploadLimit)
            {
                // For example, a limit of 5242880 bytes is shown as 5, and one of 3000000 bytes as
                // 2.86.
                double maxFileSize = Math.Round((double)maxUploadLimit / (1024 * 1024), 2); // converting back to MB for display.
                DialogAlert.Show(this, string.Format(QuarevikAMCaption.Get("Common", "MsgMaxFileSize"), maxFileSize), "", null, null);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Inits the views.
        /// </summary>
        void InitViews()
        {
            try
            {
                radioGroup = FindViewById<RadioGroup>(Resource.Id.radioGroup);
                edtImageName = FindViewById<EditText>(Resource.Id.edtImageName);
                imgViewer = FindViewById<ImageView>(Resource.Id.imageViewer);

            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Sets the views.
        /// </summary>
        void SetViews()
        {
            try
            {
                // Without a path, originalImage keeps whatever it already holds, which may be null
                // or an image from an earlier instance.
                if (!string.IsNullOrEmpty(filePath))
                {
                    originalImage = loadAndResizeBitmap(filePath);
                }
                imgViewer.SetImageBitmap(originalImage);
                // Subscribing before Check lets the selection of the small option run the handler,
                // which fills resizedImage with a 1024 pixel version.
                radioGroup.CheckedChange += RadioGroup_CheckedChange;
                radioGroup.Check(Resource.Id.rad_small);
                Random rnd = new Random();
                // The default name starts with a space and holds a random non-negative number,
                // e.g. " Image12345.jpeg".
                edtImageName.Text = " Image" + rnd.Next().ToString() + ".jpeg";
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Handles the CheckedChange event of the RadioGroup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RadioGroup.CheckedChangeEventArgs"/> instance containing the event data.</param>
        void RadioGroup_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            try
            {
                // An id outside the three cases leaves size at 0, and that 0 is passed on to
                // ResizeImage.
                int size = 0;
                switch (e.CheckedId)
                {
                    case Resource.Id.rad_large:
                        size = 2048;
                        break;
                    case Resource.Id.rad_medium:
                        size = 1536;
                        break;
                    case Resource.Id.rad_small:
                        size = 1024;
                        break;
                }
                // Always rescaled from originalImage, so switching between sizes never stacks one
                // resize on another.
                resizedImage = ResizeImage(size);
            }
            catch (Exception ex)
            {
                var errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        private string SetImageName()
        {
            string imageName = edtImageName.Text;

            // An empty or null name gets a new random one instead of the default set in SetViews.
            if (string.IsNullOrEmpty(imageName))
            {
                Random rnd = new Random();
                // Unlike the default in SetViews, this fallback also puts a space before the
                // number, e.g. " Image 12345.jpeg".
                imageName = " Image " + rnd.Next().ToString() + ".jpeg";
            }
            else
            {
                // The extension check is case-sensitive, so "Photo.JPG" matches none of the
                // endings and becomes "PhotoJPG.jpeg".
                if (!imageName.EndsWith(".jpg") && !imageName.EndsWith(".jpeg") && !imageName.EndsWith(".png")
                    && !imageName.EndsWith(".gif") && !imageName.EndsWith(".img"))
                {
                    // All dots are removed before the extension is appended, so "my.photo" becomes
                    // "myphoto.jpeg".
                    imageName = imageName.Replace(".", "") + ".jpeg";
                }
            }

            return imageName;
        }
        /// <summary>
        /// Resizes the image.
        /// </summary>
        /// <param name="maxSize">Size of the maximum.</param>
        /// <returns></returns>
        public Bitmap ResizeImage(int maxSize)
        {
            // The source is the whole image and the destination fits inside a maxSize square, so
            // the output keeps the aspect ratio with its longer side equal to maxSize. Images
            // smaller than that are enlarged. Example: 4000x3000 at 1024 gives 1024x768.
            Rect src = calculateSrcRect(originalImage.Width, originalImage.Height);
            Rect dst = calculateDstRect(originalImage.Width, originalImage.Height, maxSize, maxSize);

            // Argb8888 takes 4 bytes per pixel, so a 2048x1536 output needs about 12 MB.
            Bitmap output = Bitmap.CreateBitmap(dst.Width(), dst.Height(), Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(output);
            // FilterBitmap smooths pixels while scaling rather than copying the nearest one.
            canvas.DrawBitmap(originalImage, src, dst, new Paint(PaintFlags.FilterBitmap));

            return output;
        }

        /// <summary>
        /// Calculates the source rect.
        /// </summary>
        /// <param name="srcWidth">Width of the source.</param>
        /// <param name="srcHeight">Height of the source.</param>
        /// <returns></returns>
        public static Rect calculateSrcRect(int srcWidth, int srcHeight)
        {
            // Always the full image; nothing is cropped.
            return new Rect(0, 0, srcWidth, srcHeight);
        }

        /// <summary>
        /// Calculates the destination rect.
        /// </summary>
        /// <param name="srcWidth">Width of the source.</param>
        /// <param name="srcHeight">Height of the source.</param>
        /// <param name="dstWidth">Width of the destination.</param>
        /// <param name="dstHeight">Height of the destination.</param>
        /// <returns></returns>
        public static Rect calculateDstRect(int srcWidth, int srcHeight, int dstWidth, int dstHeight)
        {
            // Comparing aspects picks the bounding side: a source wider than the box fixes the
            // width, otherwise the height. Example: 3000x4000 into 1024x1024 has aspect 0.75, so
            // the height is 1024 and the width 768. Equal aspects take the else branch.
            float srcAspect = (float)srcWidth / (float)srcHeight;
            float dstAspect = (float)dstWidth / (float)dstHeight;

            if (srcAspect > dstAspect)
            {
                // The int cast truncates, so a fractional pixel is dropped; 1024 / 1.3333 gives
                // 768.
                return new Rect(0, 0, dstWidth, (int)(dstWidth / srcAspect));

            }
            else
            {
                return new Rect(0, 0, (int)(dstHeight * srcAspect), dstHeight);
            }
        }

        /// <summary>
        /// Loads the and resize bitmap.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        Bitmap loadAndResizeBitmap(string filePath)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // With InJustDecodeBounds set, only OutWidth and OutHeight are filled and no pixels
            // are allocated.
            BitmapFactory.DecodeFile(filePath, options);

            const int IMAGE_MAX_SIZE = 2048;
            int width = options.OutWidth;
            int height = options.OutHeight;
            int scale = 1;
            // Halves both sides while both halves stay at least 2048. Example: 9000x7000 gives
            // 4500x3500 with scale 2, then 2250x1750 stops the loop because 1750 is below 2048, so
            // the sample size is 2. A 4000x3000 photo keeps scale 1.
            while (true)
            {
                if (width / 2 < IMAGE_MAX_SIZE || height / 2 < IMAGE_MAX_SIZE)
                {
                    break;
                }
                width /= 2;
                height /= 2;
                scale *= 2;
            };

            // Set sample size
            options.InSampleSize = scale;
            // Now we are ready to load in the scaled image plus we want to check/set the image orrientation
            options.InJustDecodeBounds = false;
            // Decodes the pixels at about 1/scale of each dimension, using the same options object
            // with bounds-only mode turned off.
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(filePath, options);

            try
            {
                // We need to get the orientation from the file
                string orientation = new ExifInterface(filePath).GetAttribute(ExifInterface.TagOrientation);
                // One fresh matrix serves whichever single case below applies.
                Matrix matrix = new Matrix();
                // Using the orientation lets rotate it
                switch (orientation)
                {
                    // EXIF orientation is compared as a string; 3 and 4 rotate by 180 degrees, 5
                    // and 6 by 90 degrees, and 7 and 8 by -90 degrees.
                    case "3":
                        matrix.PreRotate(180);
                        // For the 90 and -90 degree cases the rotated copy has width and height
                        // swapped.
                        resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                    case "4":
                        matrix.PreRotate(180);
                        resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                    case "5":
                        matrix.PreRotate(90);
                        resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                    case "6":
                        matrix.PreRotate(90);
                        resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                    case "7":
                        matrix.PreRotate(-90);
                        resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                    case "8":
                        matrix.PreRotate(-90);
                        resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, matrix, false);
                        matrix.Dispose();
                        matrix = null;
                        break;
                    // Value 1, a missing tag (null) and any other value match no rotation and
                    // return the decoded bitmap as is.
                    case "1":
                        //do nothing for these cases
                        break;
                }
                return resizedBitmap;// return immediately
            }
            catch (Exception ex)
            {
                // On any exception, including one during rotation, the current static
                // originalImage is returned in place of the bitmap decoded above.
                return originalImage;// This is only for failure to read the meta data (image orientation)
            }
        }

        #endregion
    }
}
