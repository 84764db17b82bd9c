using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    /// <summary>
    /// A screen of its own for the alert list: it hosts NotificationFragment in "content_frame",
    /// the container that the fragment's row navigation replaces (asset, work order, service
    /// request, inspection and assessment details, each on the back stack "NotificationFragment"),
    /// so Back returns from a detail to the list, and from the list closes the screen.
    /// AssetTreeFragment imports this type statically; it exposes no static members or nested
    /// types, so that import adds no names there.
    /// </summary>
    [Activity(Label = "NotificationActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class NotificationActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_notification);
                Title = GetString(Resource.String.acct_notifications_title);
                // On a re-creation the fragment manager restores the list itself.
                if (savedInstanceState == null)
                {
                    SupportFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.content_frame, new NotificationFragment(), "NotificationFragment")
                        .Commit();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0)
                SupportFragmentManager.PopBackStack();
            else
                Finish();
        }
    }
}
