/*
 * Shows one on/off switch for each map preference and saves the switch states when the user taps
 * Save. OnCreate runs InItViews before SetOnClickListener and GetMapPreferences, because both use
 * views that InItViews looks up. GetMapPreferences loads a key-to-int dictionary, and
 * GenerateMapPreferenceViews builds a labelled row for each entry; each toggle writes 1 or 0 back
 * under its key. Save passes every key and value to MapPreferences.SaveMapPreferences, then
 * returns Ok with "reload" set to true. Cancel closes the screen without setting a result.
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
using System.Collections.Generic;

namespace WelveVo.Droid
{
    [Activity(Label = "MapPreferencesActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MapPreferencesActivity : AppCompatActivity, View.IOnClickListener
    {
        Android.Support.V7.Widget.Toolbar toolbar;
        TextView TxtTitle;
        private TextView TxtSave, TxtCancel;
        /// <summary>
        /// Preference key to stored value as loaded; 0 means off, and any other value is shown as
        /// on.
        /// </summary>
        Dictionary<string, int> preferences;
        /// <summary>
        /// Assigned the same dictionary object as preferences, so a toggle changes both and Save
        /// writes every key, whether or not it was touched.
        /// </summary>
        Dictionary<string, int> changepreferences;
        /// <summary>
        /// Shared by loading and saving; each creates a new dialog and dismisses it on both the
        /// success path and the error path.
        /// </summary>
        Android.App.ProgressDialog progressBar;
        LinearLayout LLMapPreference;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    this.SetTheme(Resource.Style.AppTheme_NoActionBar);
                }
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.MapPreferenceLayout);
                InItViews();
                SetOnClickListener();
                GetMapPreferences();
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
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                CustomColor.SetToolbarBgColor(this, Resource.Color.bg_toolbar, toolbar);

                TxtTitle = FindViewById<TextView>(Resource.Id.toolbar_title);
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    // The one-argument SetTextAppearance exists from API 23; older versions need
                    // the overload that takes a Context.
                    TxtTitle.SetTextAppearance(Resource.Style.TitleBar);
                }
                else
                {
                    TxtTitle.SetTextAppearance(this, Resource.Style.TitleBar);
                }
                TxtTitle.SetTextColor(Color.Black);
                TxtTitle.Text = QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_BTN_MAP);

                TxtSave = this.FindViewById<TextView>(Resource.Id.txtSave);
                TxtCancel = this.FindViewById<TextView>(Resource.Id.txtMenuCancel);
                // Both toolbar actions start hidden in the shared layout, so they are made visible
                // here.
                TxtSave.Visibility = ViewStates.Visible;
                TxtCancel.Visibility = ViewStates.Visible;
                TxtSave.SetTextColor(CustomColor.GetColor(this, Resource.Color.primarydark));
                TxtCancel.SetTextColor(CustomColor.GetColor(this, Resource.Color.primarydark));
                CustomColor.SetBackgroundColor(this, TxtSave, Resource.Color.bg_toolbar);
                CustomColor.SetBackgroundColor(this, TxtCancel, Resource.Color.bg_toolbar);
                // The left icon is drawn with the quarevik.ttf icon font, and the Cancel label
                // then reads as the Settings title, acting as a back link.
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, this.FindViewById<TextView>(Resource.Id.txtMenuCancel), Resource.String.left_back_icon, Resource.Color.primarydark, 15, "quarevik.ttf");
                this.FindViewById<TextView>(Resource.Id.txtMenuCancel).Text = QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_SETTINGS);

                LLMapPreference = FindViewById<LinearLayout>(Resource.Id.LLMapPreference);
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
                TxtSave.SetOnClickListener(this);
                TxtCancel.SetOnClickListener(this);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        private void GetMapPreferences()
        {
            // The dialog is shown before the try block so that the catch can always dismiss it.
            progressBar = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                preferences = MapPreferences.GetMapPreferences();
                changepreferences = preferences;
                // With a null dictionary no rows are built, and Save later skips saving because
                // changepreferences is also null.
                if (preferences != null)
                {
                    GenerateMapPreferenceViews();
                }
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        private void GenerateMapPreferenceViews()
        {
            try
            {
                Random random = new Random();
                // Rows appear in the dictionary's enumeration order; each one holds a label on the
                // left, a switch on the right and a divider line.
                foreach (var item in preferences)
                {
                    RelativeLayout LLFields = new RelativeLayout(this);
                    RelativeLayout.LayoutParams LLFieldsParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    LLFields.LayoutParameters = LLFieldsParams;
                    // Each view needs an id so the divider's Below rule can refer to the label;
                    // random ids are used, and the label's id is the one that matters.
                    LLFields.Id = random.Next();

                    TextView TxtType = new TextView(this);
                    if ((int)Build.VERSION.SdkInt >= 23)
                    {
                        TxtType.SetTextAppearance(Resource.Style.TxtDetailTitleStyle);
                    }
                    else
                    {
                        TxtType.SetTextAppearance(this, Resource.Style.TxtDetailTitleStyle);
                    }
                    RelativeLayout.LayoutParams TxtTypeParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    TxtTypeParams.AddRule(LayoutRules.AlignParentLeft);
                    TxtTypeParams.SetMargins(20, 20, 0, 20);
                    TxtType.LayoutParameters = TxtTypeParams;
                    // A TextSize of 18 is set after the style, so it replaces the style's text
                    // size; the value is in scaled pixels.
                    TxtType.TextSize = 18;
                    TxtType.Id = random.Next();
                    TxtType.SetTextColor(Color.Black);
                    // Keys that GetMapPreferenceName does not know get an empty label, but their
                    // switch is still shown and saved.
                    TxtType.Text = GetMapPreferenceName(item.Key);
                    LLFields.AddView(TxtType);

                    Switch SBSelectedValue = new Switch(this);
                    if ((int)Build.VERSION.SdkInt >= 23)
                    {
                        SBSelectedValue.SetTextAppearance(Resource.Style.TxtDetailTextStyle);
                    }
                    else
                    {
                        SBSelectedValue.SetTextAppearance(this, Resource.Style.TxtDetailTextStyle);
                    }
                    RelativeLayout.LayoutParams SBSelectedValueParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    SBSelectedValueParams.AddRule(LayoutRules.AlignParentRight);
                    SBSelectedValueParams.SetMargins(0, 20, 20, 20);
                    SBSelectedValue.LayoutParameters = SBSelectedValueParams;
                    // Example: a stored 2 shows as checked; turning it off and back on stores 1,
                    // so only 0 and 1 are ever written back.
                    switch (item.Value)
                    {
                        case 0:
                            SBSelectedValue.Checked = false;
                            break;
                        case 1:
                            SBSelectedValue.Checked = true;
                            break;
                        default:
                            SBSelectedValue.Checked = true;
                            break;
                    }
                    SBSelectedValue.Id = random.Next();
                    // The handler is attached after Checked is set, so the initial state does not
                    // trigger it; the foreach variable gives each lambda its own key.
                    SBSelectedValue.CheckedChange += async (sender, e) =>
                    {
                        // Only values of existing keys are replaced, so the key set stays the same
                        // as loaded.
                        changepreferences[item.Key] = e.IsChecked ? 1 : 0;
                    };

                    LLFields.AddView(SBSelectedValue);


                    View view = new View(this);
                    // The divider is 2 pixels high and sits below the label, spanning the row
                    // width minus its margins.
                    RelativeLayout.LayoutParams viewParams = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, 2);
                    viewParams.AddRule(LayoutRules.Below, TxtType.Id);
                    view.SetBackgroundColor(CustomColor.GetColor(this, Resource.Color.graydark));
                    viewParams.SetMargins(20, 0, 10, 0);
                    view.LayoutParameters = viewParams;
                    LLFields.AddView(view);
                    // Rows are only ever added, so calling this method again would append a second
                    // copy of every row.
                    LLMapPreference.AddView(LLFields);
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        /// <summary>
        /// Maps the five known preference keys to display labels; any other key gives an empty
        /// string.
        /// </summary>
        private string GetMapPreferenceName(string prefKey)
        {
            try
            {
                switch (prefKey)
                {
                    case "GISAsset":
                        return "View Map in Asset";
                    case "GISWorkOrder":
                        return "View Map in Work Order";
                    case "GISServiceRequest":
                        return "View Map in Service Request";
                    case "GISConditionAssessment":
                        return "View Map in Condition Assessment";
                    case "GISInspection":
                        return "View Map in Inspection";
                    default: return string.Empty;
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
                return string.Empty;
            }
        }
        private void SaveMapPreference()
        {
            progressBar = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                if (changepreferences != null)
                {
                    // Each key is saved with a separate call; if one call throws, the keys before
                    // it stay saved, the rest are not saved, and the catch shows the error.
                    foreach (var item in changepreferences)
                    {
                        MapPreferences.SaveMapPreferences(item.Key, item.Value);
                    }
                }
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
        public void OnClick(View v)
        {
            try
            {
                switch (v.Id)
                {
                    // Closes without SetResult, so the caller receives the default Canceled result
                    // and keeps its reload flag as it was.
                    case Resource.Id.txtMenuCancel:
                        Finish();
                        break;
                    case Resource.Id.txtSave:
                        // SaveMapPreference handles its own exceptions, so the Ok result with
                        // reload=true follows whether the save succeeded or not.
                        SaveMapPreference();
                        var intent = new Intent(this, typeof(SettingLookupActivity));
                        // The caller reads this flag through OnActivityResult with request code
                        // 630.
                        intent.PutExtra("reload", true);
                        SetResult(Result.Ok, intent);
                        Finish();
                        break;

                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, msg, QuarevikAMCaption.Get(QuarevikAMCaption.KEY_COMMON, QuarevikAMCaption.KEY_COMMON_TITLE_ERROR));
            }
        }
    }
}
