using Android.App;
using Android.Content;

namespace WelveVo.Droid
{
    /// <summary>
    /// The "please wait" dialog. show returns the dialog and also keeps the last one in progress,
    /// so code that lost its own reference can still close it.
    /// </summary>
    public static class ProgressBarLoader
    {
        public static ProgressDialog progress;

        public static ProgressDialog show(Context context, string message)
        {
            // One dialog at a time: a nested show (a step inside another that waits) gets the one up,
            // so its dismiss does not leave a second one behind.
            if (progress != null && progress.IsShowing && progress.Context == context)
            {
                progress.SetMessage(message);
                return progress;
            }
            progress = new ProgressDialog(context) { Indeterminate = true };
            progress.SetMessage(message);
            progress.SetCancelable(false);
            progress.Show();
            return progress;
        }

        /// <summary>Closing a null or already closed dialog does nothing.</summary>
        public static void Dismiss(ProgressDialog dialog)
        {
            if (dialog != null && dialog.IsShowing)
                dialog.Dismiss();
        }
    }
}
