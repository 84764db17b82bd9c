using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Services;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    /// <summary>
    /// Shown when the domain has more logged-in users than licences (Preferences "isMaxUser"),
    /// by LoginActivity after the log-in and by MainActivity.ReloadActivity; both finish
    /// themselves first. The user frees a seat by removing a logged-in user
    /// (AuthService.RemoveLoggedInUser, which also re-counts the seats). Once "isMaxUser" is false
    /// the app goes on as the login does (DomainLoad): cached session data, then MainActivity.
    /// Leaving without freeing a seat signs the user out and returns to the login screen.
    /// </summary>
    [Activity(Label = "LoggedInUsersActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class LoggedInUsersActivity : AppCompatActivity
    {
        ListView lstLoggedInUsers;
        TextView txtMaxUserMessage, txtNoLoggedInUsers;
        Button btnLoggedInCancel;
        List<UserVM> users = new List<UserVM>();
        AuthService authService;

        public LoggedInUsersActivity()
        {
            authService = AuthService.Instance;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_logged_in_users);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.Title = GetString(Resource.String.acct_users_title);
                SetSupportActionBar(toolbar);
                toolbar.NavigationClick += (sender, e) => OnBackPressed();

                txtMaxUserMessage = FindViewById<TextView>(Resource.Id.txtMaxUserMessage);
                txtNoLoggedInUsers = FindViewById<TextView>(Resource.Id.txtNoLoggedInUsers);
                lstLoggedInUsers = FindViewById<ListView>(Resource.Id.lstLoggedInUsers);
                btnLoggedInCancel = FindViewById<Button>(Resource.Id.btnLoggedInCancel);

                lstLoggedInUsers.ItemClick += (sender, e) => ConfirmRemove(e.Position);
                btnLoggedInCancel.Click += (sender, e) => OnBackPressed();

                await LoadUsers();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        async Task LoadUsers()
        {
            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                ShowUsers(await authService.GetLoggedInUsers());
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        void ShowUsers(List<UserVM> list)
        {
            users = (list ?? new List<UserVM>()).OrderBy(u => u.LastLoginDate).ToList();
            // One line per user: name, last log-in and how long the session has run.
            var rows = users.Select(u =>
            {
                string row = u.UserName;
                if (u.LastLoginDate != default(DateTime))
                    row += " - " + u.LastLoginDate.ToString("g");
                if (!string.IsNullOrWhiteSpace(u.Duration))
                    row += " (" + u.Duration + ")";
                return row;
            }).ToList();
            lstLoggedInUsers.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, rows);
            txtNoLoggedInUsers.Visibility = users.Any() ? ViewStates.Gone : ViewStates.Visible;
        }

        void ConfirmRemove(int position)
        {
            if (position < 0 || position >= users.Count)
                return;
            UserVM user = users[position];
            var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.acct_users_confirm_title));
            builder.SetMessage(string.Format(GetString(Resource.String.acct_users_confirm), user.UserName));
            builder.SetPositiveButton(GetString(Resource.String.acct_ok), async (sender, e) => await RemoveUser(user));
            builder.SetNegativeButton(GetString(Resource.String.acct_cancel), (sender, e) => { });
            builder.Create().Show();
        }

        async Task RemoveUser(UserVM user)
        {
            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                // The server logs the user out and answers with the users still logged in; the
                // service sets "isMaxUser" again from that count and the domain's licences.
                List<UserVM> remaining = await authService.RemoveLoggedInUser(user.UserID);
                ProgressBarLoader.Dismiss(progress);

                if (Preferences.Get("isMaxUser", false))
                {
                    ShowUsers(remaining);
                    Toast.MakeText(this, GetString(Resource.String.acct_users_still_max), ToastLength.Long).Show();
                }
                else
                {
                    // A seat is free: on as LoginActivity.DomainLoad does for a cached domain.
                    authService.SetCachedData();
                    Finish();
                    StartActivity(new Intent(this, typeof(MainActivity)));
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Without a free seat the session may not go on: the user is signed out and sees the
        /// login screen again (both callers finished themselves before opening this screen).
        /// </summary>
        public override void OnBackPressed()
        {
            Preferences.Set("IsAuthenticated", false);
            Finish();
            StartActivity(new Intent(this, typeof(LoginActivity)));
        }
    }
}
