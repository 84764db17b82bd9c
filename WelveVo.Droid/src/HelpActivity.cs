using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using WelveVo.Helpers;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    /// <summary>
    /// Online help (HotSpot imgHelp). Opens the Android help address from Config in the browser
    /// (Xamarin.Essentials.Browser) as soon as it starts, and keeps the address on screen with a
    /// button to open it again. Help needs a connection; offline it says so.
    /// </summary>
    [Activity(Label = "HelpActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class HelpActivity : AppCompatActivity
    {
        TextView txtHelpUrl;
        Button btnOpenHelp;
        string helpUrl;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_help);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.Title = GetString(Resource.String.acct_help_title);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                toolbar.NavigationClick += (sender, e) => Finish();

                // The Android help comes first; the general help page stands in when it is unset.
                helpUrl = !string.IsNullOrWhiteSpace(Config.QuarevikAndroidHelpUrl) ? Config.QuarevikAndroidHelpUrl : Config.QuarevikHelpUrl;

                txtHelpUrl = FindViewById<TextView>(Resource.Id.txtHelpUrl);
                btnOpenHelp = FindViewById<Button>(Resource.Id.btnOpenHelp);
                txtHelpUrl.Text = helpUrl;
                btnOpenHelp.Click += async (sender, e) => await OpenHelp();

                await OpenHelp();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        async Task OpenHelp()
        {
            try
            {
                if (!QuarevikAMConnectivity.IsConnected())
                {
                    DialogAlert.Show(this, Config.LOGIN_MESSAGES["NO_NETWORK_CONNECTION"], QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    return;
                }
                await Browser.OpenAsync(helpUrl, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
