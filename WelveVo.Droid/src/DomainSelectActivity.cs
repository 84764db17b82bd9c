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
    /// Chooses the domain (city) to work in. Two callers open it:
    /// - LoginActivity.DomainLoad after a log-in while "DomainCached" is false. The log-in has
    ///   already succeeded; after the choice the licence check (AuthService.CheckMaxUser) runs for
    ///   the chosen domain, then the app goes on to LoggedInUsersActivity when the seats are all
    ///   taken, or to MainActivity.
    /// - MainActivity.SwitchDomain with the extra "SwitchDomain" (request 950). After the choice
    ///   the lookups of the new domain are loaded and the result Ok with "position" 0 makes
    ///   MainActivity.OnActivityResult replace the dashboard.
    /// Either way AuthService.ChangeDomain takes the new domain's token, and Preferences
    /// "DomainCached", "DomainID" and "DomainName" hold the choice.
    /// </summary>
    [Activity(Label = "DomainSelectActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class DomainSelectActivity : AppCompatActivity
    {
        ListView lstDomains;
        TextView txtNoDomains;
        Button btnDomainCancel;
        List<DomainVM> domains = new List<DomainVM>();
        bool isSwitchDomain;
        AuthService authService;
        LookupService lookupService;

        public DomainSelectActivity()
        {
            authService = AuthService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_domain_select);
                isSwitchDomain = Intent.GetBooleanExtra("SwitchDomain", false);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.Title = GetString(Resource.String.acct_domain_title);
                SetSupportActionBar(toolbar);
                toolbar.NavigationClick += (sender, e) => OnBackPressed();

                lstDomains = FindViewById<ListView>(Resource.Id.lstDomains);
                txtNoDomains = FindViewById<TextView>(Resource.Id.txtNoDomains);
                btnDomainCancel = FindViewById<Button>(Resource.Id.btnDomainCancel);
                lstDomains.ItemClick += async (sender, e) => await OnDomainSelected(e.Position);
                btnDomainCancel.Click += (sender, e) => OnBackPressed();

                await LoadDomains();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        async Task LoadDomains()
        {
            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                domains = (await lookupService.FetchDomains() ?? new List<DomainVM>()).OrderBy(d => d.DomainName).ToList();
                int currentID = Preferences.Get("DomainID", 0);
                // When switching, the domain in use is marked so the user sees where they are.
                var rows = domains.Select(d => isSwitchDomain && d.DomainID == currentID
                    ? d.DomainName + " " + GetString(Resource.String.acct_domain_current)
                    : d.DomainName).ToList();
                lstDomains.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, rows);
                txtNoDomains.Visibility = domains.Any() ? ViewStates.Gone : ViewStates.Visible;
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        async Task OnDomainSelected(int position)
        {
            if (position < 0 || position >= domains.Count)
                return;
            DomainVM domain = domains[position];
            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                if (!QuarevikAMConnectivity.IsConnected())
                {
                    ProgressBarLoader.Dismiss(progress);
                    DialogAlert.Show(this, Config.LOGIN_MESSAGES["NO_NETWORK_CONNECTION"], QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    return;
                }

                // The server answers with the token of the chosen domain; ChangeDomain stores it
                // and clears the recent work order and service request lists of the old one.
                await authService.ChangeDomain(domain.DomainID);
                Preferences.Set("DomainID", domain.DomainID);
                Preferences.Set("DomainName", domain.DomainName);
                Preferences.Set("DomainCached", true);
                authService.SetCachedData();

                if (isSwitchDomain)
                {
                    // The lookups, permissions and employee of the session belong to the domain.
                    await lookupService.FetchMasterLookups(true);
                    authService.SetCachedData();
                    ProgressBarLoader.Dismiss(progress);
                    var result = new Intent(this, typeof(MainActivity));
                    result.PutExtra("position", 0);
                    SetResult(Result.Ok, result);
                    Finish();
                }
                else
                {
                    // The log-in skips the licence check while no domain is cached, so it runs
                    // here, for the domain just chosen.
                    await authService.CheckMaxUser();
                    ProgressBarLoader.Dismiss(progress);
                    Intent next = Preferences.Get("isMaxUser", false)
                        ? new Intent(this, typeof(LoggedInUsersActivity))
                        : new Intent(this, typeof(MainActivity));
                    // The login screen is still below this one; both go.
                    FinishAffinity();
                    StartActivity(next);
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
        /// Leaving without a choice: a switch keeps the current domain (Canceled, so MainActivity
        /// does nothing); at log-in no domain is cached, so the user is back on the login screen
        /// below this one, not signed in.
        /// </summary>
        public override void OnBackPressed()
        {
            if (isSwitchDomain)
            {
                SetResult(Result.Canceled);
            }
            else
            {
                Preferences.Set("IsAuthenticated", false);
            }
            Finish();
        }
    }
}
