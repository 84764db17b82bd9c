using Android.Graphics;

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
    }
}
