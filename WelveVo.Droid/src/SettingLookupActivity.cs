/*
 * Settings screen with two rows, Map Preferences and Lookups, and a back-style Cancel action. Map
 * Preferences opens MapPreferencesActivity with request code 630, and OnActivityResult records its
 * "reload" flag. Lookups first asks for confirmation, then ResetLookups fetches the master lookups
 * again and returns right away. Leaving through Cancel or the back button returns Ok with a
 * "position" extra of 0 when a reload was flagged and -1 otherwise. Both rows are disabled while
 * Config.IS_OFFLINE is set.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Services;
using System;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    [Activity(Label = "SettingLookupActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SettingLookupActivity : AppCompatActivity, View.IOnClickListener
    {
        /// <summary>
        /// Set only by the map-preferences result; FinishSettingLookups turns it into the position
        /// extra.
        /// </summary>
        bool reload = false;
        /// <summary>
        /// Fixed English labels for the two rows; index 0 is map preferences and index 1 is
        /// lookups.
        /// </summary>
        string[] options = { "Map Preferences", "Lookups" };
        WelveVo.Services.LookupService lookupService;
        TextView Txt_Map_Preference, Txt_Lookup, Txt_Map_Icon, Txt_Lookup_Icon;
        TextView TxtTitle;
        private TextView TxtSave, TxtCancel;
        private RelativeLayout RLMap_Preference, RLLookup;
        Android.Support.V7.Widget.Toolbar toolbar;
        Android.App.ProgressDialog progress;

        public SettingLookupActivity()
        {
            // The shared LookupService instance is taken once, when the activity is constructed.
            lookupService = LookupService.Instance;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    this.SetTheme(Resource.Style.AppTheme_NoActionBar);
                }
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.SettingsLookupLayout);
                InItViews();
                SetFields();
                SetOnClickListener();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }

        private void InItViews()
        {
            try
            {
                RLMap_Preference = FindViewById<RelativeLayout>(Resource.Id.RLMap_Preference);
                RLLookup = FindViewById<RelativeLayout>(Resource.Id.RLLookup);

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                CustomColor.SetToolbarBgColor(this, Resource.Color.bg_toolbar, toolbar);

                TxtTitle = FindViewById<TextView>(Resource.Id.toolbar_title);
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    TxtTitle.SetTextAppearance(Resource.Style.TitleBar);
                }
                else
                {
                    TxtTitle.SetTextAppearance(this, Resource.Style.TitleBar);
                }
                TxtTitle.SetTextColor(Color.Black);

                TxtSave = this.FindViewById<TextView>(Resource.Id.txtSave);
                TxtCancel = this.FindViewById<TextView>(Resource.Id.txtMenuCancel);
                TxtCancel.Visibility = ViewStates.Visible;
                // Only the Cancel action is used here, so Save is removed from the layout instead
                // of just being hidden.
                TxtSave.Visibility = ViewStates.Gone;
                TxtCancel.SetTextColor(CustomColor.GetColor(this, Resource.Color.primarydark));
                CustomColor.SetBackgroundColor(this, TxtCancel, Resource.Color.bg_toolbar);
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, TxtCancel, Resource.String.left_back_icon, Resource.Color.primarydark, 15, "quarevik.ttf");
      
                TxtCancel.Text = QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_BTN_CANCEL);               
                Txt_Map_Preference = FindViewById<TextView>(Resource.Id.Txt_Map_Preference);
                Txt_Lookup = FindViewById<TextView>(Resource.Id.Txt_Lookup);

                Txt_Map_Icon = FindViewById<TextView>(Resource.Id.Txt_Map_Icon);
                Txt_Lookup_Icon = FindViewById<TextView>(Resource.Id.Txt_Lookup_Icon);
                AndroidHelper.FontIcons.SetDrawableRightIcon(this, Txt_Map_Icon, Resource.String.section_next, Resource.Color.grayLighter, 18);
                AndroidHelper.FontIcons.SetDrawableRightIcon(this, Txt_Lookup_Icon, Resource.String.section_next, Resource.Color.grayLighter, 18);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        private void SetFields()
        {
            try
            {
                // Disabled views do not deliver clicks, so while offline neither row reaches
                // OnClick; Cancel stays active.
                RLMap_Preference.Enabled = RLLookup.Enabled = !Config.IS_OFFLINE;
                TxtTitle.Text = QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_SETTINGS);
                Txt_Map_Preference.Text = options[0];
                Txt_Lookup.Text = options[1];             
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        private void SetOnClickListener()
        {
            try
            {
                RLMap_Preference.SetOnClickListener(this);
                RLLookup.SetOnClickListener(this);
                TxtCancel.SetOnClickListener(this);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        public async void OnClick(View v)
        {
            try
            {
                switch (v.Id)
                {
                    case Resource.Id.RLLookup:
                        // Declining runs an empty action, which leaves the dialog as the only
                        // effect; confirming runs OnLoadLookupsConfirmed.
                        DialogAlert.ShowConfirmation(this, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_LBL_LOAD_LOOKUPS_MESSAGE),
                            QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_LBL_LOAD_LOOKUPS), OnLoadLookupsConfirmed, () => { });
                        break;
                    case Resource.Id.txtMenuCancel:
                        FinishSettingLookups();
                        break;
                    case Resource.Id.RLMap_Preference:
                        var intent = new Intent(this, typeof(MapPreferencesActivity));
                        // 630 must match the request code checked in OnActivityResult, or the
                        // reload flag is never read.
                        StartActivityForResult(intent, 630);
                        break;

                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }

        private void FinishSettingLookups()
        {
            try
            {
                var intent = new Intent(this, typeof(MainActivity));
                // Example: after a map-preferences save returned reload=true, the caller receives
                // position 0; with no save it receives -1.
                intent.PutExtra("position", reload ? 0 : -1);
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        /// <summary>
        /// The cached lookups are replaced with an empty model before the fetch, so until
        /// FetchMasterLookups finishes, readers see empty lookups; if it fails, the previous ones return.
        /// </summary>
        async Task ResetLookups()
        {
            var previousLookups = Config.MasterLookups;
            try
            {
                // The dialog is created inside the try block, so the catch dismisses whatever
                // dialog this field holds at that point.
                progress = ProgressBarLoader.show(this, "Please wait...");
                Config.MasterLookups = new MasterLookupVM();
                await lookupService.FetchMasterLookups(true);
                Toast.MakeText(this, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_MSG_LOAD_LOOKUPS_SUCCESS), ToastLength.Short).Show();
                ProgressBarLoader.Dismiss(progress);
                // On success the screen returns Ok with position 0 and closes, whatever the reload
                // flag holds.
                var intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("position", 0);
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                // Restores the snapshot taken before the empty model was installed, so a failed
                // fetch keeps the earlier lookups.
                Config.MasterLookups = previousLookups;
                ProgressBarLoader.Dismiss(progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Results from other request codes, a Canceled result (for example from
                // MapPreferences' Cancel) or missing data leave reload as it was.
                if (resultCode == Result.Ok && data != null && requestCode == 630)
                {
                    // The flag is replaced rather than combined, so a later Ok result without the
                    // extra would set it back to false.
                    reload = data.GetBooleanExtra("reload", false);
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        public override void OnBackPressed()
        {
            // base.OnBackPressed is not called, so the back button returns the same result as
            // Cancel instead of Canceled.
            FinishSettingLookups();
        }
        private async void OnLoadLookupsConfirmed()
        {
            // Provides a parameterless callback for the confirmation dialog; ResetLookups catches
            // its own exceptions, so none escape this async void method.
            await ResetLookups();
        }
    }
}
