using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Services;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    /// <summary>
    /// The server settings of the login screen (LoginActivity btnSetting). It stores the server
    /// host in Preferences "ServerUrl" without its protocol, because ApiService builds every
    /// address as Config.PROTOCOL + ServerUrl + "/api/...", and the protocol string ("http://" or
    /// "https://") in Preferences "IsSSL", which ApiService.GetAuthenticationToken copies into
    /// Config.PROTOCOL at log-in. Back on the login screen, checkServerUrl shows the Login button
    /// once ServerUrl is set. Nothing here signs in or touches the session.
    /// </summary>
    [Activity(Label = "SettingLoginActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.Orientation)]
    public class SettingLoginActivity : AppCompatActivity
    {
        EditText edtServerUrl;
        Switch swSSL;
        TextView txtServerPreview;
        Button btnSaveServer, btnCancelServer;
        AuthService authService;

        public SettingLoginActivity()
        {
            authService = AuthService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_setting_login);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.Title = GetString(Resource.String.acct_settings_title);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                toolbar.NavigationClick += (sender, e) => Finish();

                edtServerUrl = FindViewById<EditText>(Resource.Id.edtServerUrl);
                swSSL = FindViewById<Switch>(Resource.Id.swSSL);
                txtServerPreview = FindViewById<TextView>(Resource.Id.txtServerPreview);
                btnSaveServer = FindViewById<Button>(Resource.Id.btnSaveServer);
                btnCancelServer = FindViewById<Button>(Resource.Id.btnCancelServer);

                // The stored values are shown as they are, so opening and saving without a change
                // keeps them.
                edtServerUrl.Text = Preferences.Get("ServerUrl", string.Empty);
                swSSL.Checked = Preferences.Get("IsSSL", Config.HTTP) == Config.HTTPS;
                ShowPreview();

                edtServerUrl.TextChanged += (sender, e) => ShowPreview();
                swSSL.CheckedChange += (sender, e) => ShowPreview();
                btnSaveServer.Click += async (sender, e) => await SaveSettings();
                btnCancelServer.Click += (sender, e) => Finish();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, GetString(Resource.String.acct_error), null, null);
            }
        }

        /// <summary>
        /// Shows the address the app will call, e.g. "http://127.0.0.1:5080".
        /// </summary>
        void ShowPreview()
        {
            string host = NormalizeHost(edtServerUrl.Text, out bool? typedSsl);
            bool ssl = typedSsl ?? swSSL.Checked;
            txtServerPreview.Text = string.IsNullOrEmpty(host) ? string.Empty : (ssl ? Config.HTTPS : Config.HTTP) + host;
        }

        /// <summary>
        /// Trims the typed address, drops a typed protocol (reporting which one) and any
        /// trailing slash: " https://host:8443/am/ " gives "host:8443/am" with ssl true.
        /// </summary>
        static string NormalizeHost(string text, out bool? ssl)
        {
            ssl = null;
            string host = (text ?? string.Empty).Trim();
            if (host.StartsWith(Config.HTTPS, StringComparison.OrdinalIgnoreCase))
            {
                ssl = true;
                host = host.Substring(Config.HTTPS.Length);
            }
            else if (host.StartsWith(Config.HTTP, StringComparison.OrdinalIgnoreCase))
            {
                ssl = false;
                host = host.Substring(Config.HTTP.Length);
            }
            return host.TrimEnd('/');
        }

        async Task SaveSettings()
        {
            string host = NormalizeHost(edtServerUrl.Text, out bool? typedSsl);
            if (string.IsNullOrEmpty(host))
            {
                DialogAlert.Show(this, GetString(Resource.String.acct_server_required), GetString(Resource.String.acct_error), null, null);
                return;
            }
            // A typed protocol wins over the switch, so "https://host" is stored as an SSL host.
            bool ssl = typedSsl ?? swSSL.Checked;
            string protocol = ssl ? Config.HTTPS : Config.HTTP;
            if (host.Contains(" ") || !Uri.TryCreate(protocol + host, UriKind.Absolute, out Uri address) || string.IsNullOrEmpty(address.Host))
            {
                DialogAlert.Show(this, GetString(Resource.String.acct_server_invalid), GetString(Resource.String.acct_error), null, null);
                return;
            }

            Preferences.Set("ServerUrl", host);
            Preferences.Set("IsSSL", protocol);
            // Calls made before the next log-in (forgot password, the ADFS settings below) use
            // Config.PROTOCOL, so it follows the new choice at once.
            Config.PROTOCOL = protocol;

            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                // The company's ADFS settings come with the server; a server that does not answer
                // leaves ADFS off and the settings saved.
                if (QuarevikAMConnectivity.IsConnected())
                    await authService.SetCompanyADFSInfo();
                ProgressBarLoader.Dismiss(progress);
                Toast.MakeText(this, GetString(Resource.String.acct_server_saved), ToastLength.Short).Show();
                Finish();
            }
            catch (Exception)
            {
                ProgressBarLoader.Dismiss(progress);
                DialogAlert.ShowConfirmationPositiveClick(this, GetString(Resource.String.acct_server_unreachable), GetString(Resource.String.acct_settings_title), () =>
                {
                    Finish();
                });
            }
        }
    }
}
