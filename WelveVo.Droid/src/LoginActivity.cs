/*
 * Drives the login screen: OnCreate fills the fields from saved preferences, wires the buttons,
 * and locks the inputs when Config.IS_OFFLINE is set, while OnResume shows or hides the login
 * button depending on whether a server URL is stored. Pressing login checks that both fields are
 * filled, then Login awaits AuthService.LogIn, compares the server's app version to the installed
 * one and routes to MainActivity, LoggedInUsersActivity, the password reset screen or DomainLoad.
 * The preference keys Username, Password, IsAuthenticated and DomainCached are shared state:
 * editing the username clears them, and DomainLoad reads DomainCached to choose between domain
 * selection and going straight to MainActivity.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using WelveVo.Services;
using Android.Text;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using WelveVo.Helpers;
using Android.Views;
using Android.Content.Res;
using System.Net.Http;

namespace WelveVo.Droid
{
    /// <summary>
    /// Portrait is fixed and orientation changes are declared as handled, so a rotation does not
    /// recreate the activity and lose typed text; AdjustNothing keeps the layout from resizing when
    /// the keyboard opens.
    /// </summary>
    [Activity(Label = "LoginActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = Android.Views.SoftInput.AdjustNothing, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class LoginActivity : AppCompatActivity
    {
        private EditText edtUsername;
        private EditText edtPassword;
        private Button btnLogin;
        private Button btnSetting;
        private TextView btnClear;
        private TextView txtVersionNumber;
        private TextView txtForgotPwd;

        /// <summary>
        /// Service singletons assigned in the constructor, so they are already set before OnCreate
        /// runs and are the same instances as AuthService.Instance and LookupService.Instance used
        /// anywhere else.
        /// </summary>
        private AuthService authService { get; set; }
        private LookupService lookupService { get; set; }

        public LoginActivity()
        {
            this.authService = AuthService.Instance;
            this.lookupService = LookupService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // An exception while building the screen is turned into a message and shown in a
            // dialog instead of crashing the activity; the setup steps after the failing one are
            // then skipped, so later handlers may be left unwired.
            try
            {
                base.OnCreate(savedInstanceState);
                // The no-title feature must be requested before SetContentView, because Android
                // rejects feature requests once content has been added.
                this.RequestWindowFeature(WindowFeatures.NoTitle);
                this.Window.AddFlags(WindowManagerFlags.Fullscreen);
                SetContentView(Resource.Layout.activity_login);

                this.edtUsername = FindViewById<EditText>(Resource.Id.edtUsername);
                this.edtPassword = FindViewById<EditText>(Resource.Id.edtPassword);
                this.btnLogin = FindViewById<Button>(Resource.Id.btnLogin);
                this.btnSetting = FindViewById<Button>(Resource.Id.btnSetting);
                this.btnClear = FindViewById<TextView>(Resource.Id.btnClear);
                this.txtVersionNumber = FindViewById<TextView>(Resource.Id.txtVersionNumber);
                this.txtForgotPwd = FindViewById<TextView>(Resource.Id.txtForgotPwd);
                // The clear control starts hidden, so its click handler below has no effect until
                // it is made visible.
                btnClear.Visibility = ViewStates.Gone;
                var txtCopyright = FindViewById<TextView>(Resource.Id.txtCopyright);
                txtCopyright.Text = Config.COPYRIGHT_TEXT;

                FontDrawable.SetViewBgColorWithBorder(this, this.edtUsername, Resource.Color.colorPrimary, Resource.Color.forground);
                FontDrawable.SetViewBgColorWithBorder(this, this.edtPassword, Resource.Color.colorPrimary, Resource.Color.forground);
                ImageView imgEye = FindViewById<ImageView>(Resource.Id.imgEye);
                imgEye.ImageTintList = ColorStateList.ValueOf((Resources.GetColor(Resource.Color.colorPrimary, null)));

                // Restores the last stored credentials; this runs before the TextChanged handler
                // is attached, so filling the field here does not trigger the preference reset.
                this.edtUsername.Text = Preferences.Get("Username", string.Empty);
                this.edtPassword.Text = Preferences.Get("Password", string.Empty);
                // GetPackageInfo can throw, for example when the package is not found; the label
                // then falls back to the text without a version.
                try
                {
                    string version = this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName;
                    if (!string.IsNullOrEmpty(version))
                    {
                        txtVersionNumber.Text = "QUAREVIK Mobile App V " + version;
                    }

                }
                catch (Exception)
                {
                    txtVersionNumber.Text = "QUAREVIK Mobile App";
                }
                this.btnSetting.Click += (sender, e) =>
                {
                    Intent intent = new Intent(this, typeof(SettingLoginActivity));
                    this.StartActivity(intent);
                };
                this.txtForgotPwd.Click += (sender, e) =>
                {
                    Intent intent = new Intent(this, typeof(ForgotPasswordActivity));
                    this.StartActivity(intent);
                };
                // Empty username or password stops with a dialog, otherwise Login runs; the check
                // uses the raw text while Login trims it, so a value of only spaces passes here
                // and reaches LogIn as an empty string.
                this.btnLogin.Click += async (sender, e) =>
                {
                    if (string.IsNullOrEmpty(this.edtUsername.Text) ||
                    string.IsNullOrEmpty(this.edtPassword.Text))
                    {
                        DialogAlert.Show(this, Config.LOGIN_MESSAGES["INVALID_USERNAME_PASSWORD"], "Quarevik AM", null, null);
                        return;
                    }
                    else
                        await Login();
                };

                // Any edit that makes the field differ from the stored username wipes the stored
                // credentials and both flags, so a cached domain is not carried over to a changed
                // username. Example: stored "user1", typing "user12" clears all four keys, and
                // deleting back to "user1" does not restore them.
                this.edtUsername.TextChanged += (sender, e) =>
                {
                    try
                    {
                        if (!Preferences.Get("Username", string.Empty).Equals(e.Text.ToString()))
                        {
                            Preferences.Set("Username", string.Empty);
                            Preferences.Set("Password", string.Empty);
                            Preferences.Set("IsAuthenticated", false);
                            Preferences.Set("DomainCached", false);
                        }
                    }
                    catch (Exception ex)
                    {
                        String ExceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, ExceptionMessage, "Error", null, null);
                    }
                };

                // Resets both fields and the same four preference keys as the username change
                // handler.
                this.btnClear.Click += (sender, e) =>
                {
                    this.edtUsername.Text = string.Empty;
                    this.edtPassword.Text = string.Empty;
                    Preferences.Set("Username", string.Empty);
                    Preferences.Set("Password", string.Empty);
                    Preferences.Set("IsAuthenticated", false);
                    Preferences.Set("DomainCached", false);
                };

                // In offline mode the credentials can only be the ones restored from preferences
                // above: inputs are locked and the settings and forgot-password entries are
                // hidden.
                if (Config.IS_OFFLINE)
                {
                    this.edtUsername.Enabled = false;
                    this.edtPassword.Enabled = false;
                    this.btnSetting.Visibility = ViewStates.Gone;
                    this.txtForgotPwd.Visibility = ViewStates.Gone;
                }
            }
            catch (System.Exception ex)
            {
                string ExceptionMessage = WelveVo.Helpers.QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, ExceptionMessage, "Error", null, null);
            }
        }


        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                // Runs each time the activity returns to the foreground, so a server URL stored
                // while another activity was in front is reflected in the button visibility.
                checkServerUrl();
            }
            catch (Exception ex)
            {
                String ExceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, ExceptionMessage, "Error", null, null);
            }
        }


        /// <summary>
        /// Shows a progress dialog, authenticates with the trimmed credentials and, on success,
        /// decides where to go next; the loader is dismissed after all branches on the normal path,
        /// or in the catch when anything throws.
        /// </summary>
        private async Task Login()
        {
            var loginProgress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                bool isValidLogin = await this.authService.LogIn(this.edtUsername.Text.Trim(), this.edtPassword.Text.Trim(), null);
                if (isValidLogin.Equals(true))
                {
                    // Offline mode skips the version check; Finish removes this screen so Back
                    // from MainActivity does not return to login.
                    if (Config.IS_OFFLINE)
                    {
                        this.Finish();
                        Intent myIntent = new Intent(this, typeof(MainActivity));
                        StartActivity(myIntent);
                    }
                    else
                    {
                        string version = await this.lookupService.GetAppVersion("android", "Phone");
                        // An empty version from the server is treated like an outdated app, and
                        // login is undone by clearing IsAuthenticated.
                        if (string.IsNullOrEmpty(version))
                        {
                            DialogAlert.Show(this, Config.LOGIN_MESSAGES["SERVER_UPDATE"], "Update Required", null, null);
                            Preferences.Set("IsAuthenticated", false);
                        }
                        else
                        {
                            // System.Version needs at least major.minor, so a value like "3" or a
                            // non-numeric name throws and ends in the catch. Example: server
                            // "2.1.0" against local "2.0.5" gives a positive CompareTo, blocking
                            // login; equal versions go on.
                            Version vServer = new Version(version);
                            Version vLocal = new Version(this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName.ToString());
                            int vDifference = vServer.CompareTo(vLocal);

                            if (vDifference > 0)
                            {
                                DialogAlert.Show(this, Config.LOGIN_MESSAGES["SERVER_UPDATE"], "Update Required", null, null);
                                Preferences.Set("IsAuthenticated", false);
                            }
                            else if (vDifference < 0)
                            {
                                // When the installed app is newer than the server's version, the
                                // same dialog is shown, but IsAuthenticated is left as it is and
                                // no navigation follows.
                                DialogAlert.Show(this, Config.LOGIN_MESSAGES["SERVER_UPDATE"], "Update Required", null, null);
                            }
                            else if (Preferences.Get("isMaxUser", false))
                            {
                                this.Finish();
                                Intent myIntent = new Intent(this, typeof(LoggedInUsersActivity));
                                StartActivity(myIntent);
                            }
                            else
                            {
                                OnLogin();
                            }
                        }
                    }
                }
                else
                {

                    // After a failed login the text in Config.LOGIN_STATUS decides the outcome:
                    // the reset-password message opens ForgotPasswordActivity in change-password
                    // mode through the isChangepwd extra, and any other text is shown as the
                    // error.
                    if (Config.LOGIN_STATUS.Equals(Config.LOGIN_MESSAGES["RESET_PASSWORD"]))
                    {
                        Intent forgotPwd = new Intent(this, typeof(ForgotPasswordActivity));
                        forgotPwd.PutExtra("isChangepwd", true);
                        StartActivity(forgotPwd);
                    }
                    else
                    {
                        DialogAlert.Show(this, Config.LOGIN_STATUS, "Login Failed", null, null);
                    }
                }
                ProgressBarLoader.Dismiss(loginProgress);
            }
            catch (System.Exception ex)
            {
                ProgressBarLoader.Dismiss(loginProgress);
                string ExceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, ExceptionMessage, "Error", null, null);
            }
        }

        /// <summary>
        /// Picks the post-login target from DomainCached: when it is not cached,
        /// DomainSelectActivity opens if the host is reachable (this screen stays on the back
        /// stack), or a network error is shown; when it is cached, SetCachedData restores the
        /// service data and MainActivity replaces this screen.
        /// </summary>
        public void DomainLoad()
        {
            try
            {
                bool CheckDomainCached = Preferences.Get("DomainCached", false);
                if (!CheckDomainCached)
                {
                    if (Connectivity.IsHostReachable())
                    {
                        Intent myIntent = new Intent(this, typeof(DomainSelectActivity));
                        StartActivity(myIntent);
                    }
                    else
                    {
                        DialogAlert.Show(this, Config.LOGIN_MESSAGES["NO_NETWORK_CONNECTION"], "Error", null, null);
                    }
                }
                else
                {
                    this.authService.SetCachedData();
                    this.Finish();
                    Intent myIntent = new Intent(this, typeof(MainActivity));
                    StartActivity(myIntent);
                }
            }
            catch (System.Exception ex)
            {
                string ExceptionMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, ExceptionMessage, "Error", null, null);
            }
        }

        /// <summary>
        /// The only step taken after a successful login with matching versions; it hands off
        /// entirely to DomainLoad.
        /// </summary>
        private void OnLogin()
        {

            DomainLoad();
        }

        /// <summary>
        /// Without a stored server URL the login button and forgot-password link are hidden; with
        /// one, login is shown and the link follows the offline setting.
        /// </summary>
        public void checkServerUrl()
        {
            string serverUrl = Preferences.Get("ServerUrl", string.Empty);
            if (string.IsNullOrEmpty(serverUrl))
            {
                btnLogin.Visibility = ViewStates.Gone;
                this.txtForgotPwd.Visibility = ViewStates.Gone;
            }
            else
            {
                btnLogin.Visibility = ViewStates.Visible;
                txtForgotPwd.Visibility = Config.IS_OFFLINE ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
