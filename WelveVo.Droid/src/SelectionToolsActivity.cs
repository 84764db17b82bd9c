/*
 * Shows a portrait-only menu of selection tools and returns the user's pick to the activity that
 * started it. OnCreate builds the toolbar and then wires the rows in InItViews. A row tap in
 * OnClick maps the row to a numeric position and its label, puts them in "position" and "title"
 * extras, sets Result.Ok and finishes. The back arrow and the hardware back key both return
 * Result.Canceled with a "BackPressed" flag. Setup errors are turned into a message and shown in a
 * dialog instead of being thrown.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    /// <summary>
    /// Listing Orientation in ConfigurationChanges means the activity handles orientation changes
    /// itself and is not restarted for them.
    /// </summary>
    [Activity(Label = "SelectionToolsActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class SelectionToolsActivity : AppCompatActivity, View.IOnClickListener
    {
        TextView txtBack;
        TextView txt_title;

        /// <summary>
        /// Each row layout is the click target, and the matching TextView below supplies the label
        /// sent back as the title.
        /// </summary>
        LinearLayout llPoint, llMPoint, llPolygon, llSr, llAttribute, llAddFeature, llEditFeature;
        TextView txtPoint, txtMPoint, txtPolygon, txtSr, txtAttribute, txtAddFeature, txtEditFeature;

        /// <summary>
        /// This is a field, so a tap whose view id matches no case keeps the label from the
        /// previous tap, or the empty string on the first tap.
        /// </summary>
        string Title = string.Empty;

        public void OnClick(View v)
        {
            // Stays -1 when the view id matches no case, and the caller then receives -1.
            int position = -1;

            switch (v.Id)
            {
                case Resource.Id.llPoint:
                    Title = txtPoint.Text;
                    position = 0;
                    break;
                case Resource.Id.llMPoint:
                    Title = txtMPoint.Text;
                    position = 1;
                    break;
                case Resource.Id.llPolygon:
                    Title = txtPolygon.Text;
                    position = 2;
                    break;
                case Resource.Id.llSr:
                    Title = txtSr.Text;
                    position = 3;
                    break;
                // Codes 4 and 5 are skipped, so the attribute row sends 6, add sends 7 and edit
                // sends 8. Anything that reads these extras depends on these exact numbers.
                case Resource.Id.llAttribute:
                    Title = txtAttribute.Text;
                    position = 6;
                    break;
                case Resource.Id.llAddFeature:
                    Title = txtAddFeature.Text;
                    position = 7;
                    break;
                case Resource.Id.llEditFeature:
                    Title = txtEditFeature.Text;
                    position = 8;
                    break;
                default:
                    break;
            }

            // The intent is only passed to SetResult, so it carries the extras back to the
            // activity that started this one for a result.
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("position", position);
            intent.PutExtra("title", Title);

            // SetResult must come before Finish so the result is delivered when the activity
            // closes.
            SetResult(Result.Ok, intent);
            Finish();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                // Casting SdkInt to int compares it with API level 21, so the theme is applied
                // only on that level and above.
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    this.SetTheme(Resource.Style.Theme_AppCompat_Light_NoActionBar);
                }

                SetContentView(Resource.Layout.SelectionToolsLayout);

                // SetToolBar catches its own errors, so InItViews still runs if the toolbar setup
                // fails.
                SetToolBar();

                InItViews();

            }
            catch (Exception ex)
            {
                string err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        private void InItViews()
        {
            try
            {
                llPoint = FindViewById<LinearLayout>(Resource.Id.llPoint);
                llMPoint = FindViewById<LinearLayout>(Resource.Id.llMPoint);
                llPolygon = FindViewById<LinearLayout>(Resource.Id.llPolygon);
                llSr = FindViewById<LinearLayout>(Resource.Id.llSr);
                llAttribute = FindViewById<LinearLayout>(Resource.Id.llAttribute);
                llAddFeature = FindViewById<LinearLayout>(Resource.Id.llAddFeature);
                llEditFeature = FindViewById<LinearLayout>(Resource.Id.llEditFeature);

                llPoint.SetOnClickListener(this);
                llMPoint.SetOnClickListener(this);
                llPolygon.SetOnClickListener(this);
                llSr.SetOnClickListener(this);
                llAttribute.SetOnClickListener(this);
                llAddFeature.SetOnClickListener(this);
                llEditFeature.SetOnClickListener(this);

                // In offline mode the rows are disabled and drawn at half opacity. Online they are
                // restored to enabled and full opacity.
                if (Config.IS_OFFLINE)
                {
                    EnableViews(false, 0.5f);
                }
                else
                {
                    EnableViews(true, 1);
                }


                // The labels are looked up after the listeners are attached. OnClick reads them
                // only when a row is tapped.
                txtPoint = FindViewById<TextView>(Resource.Id.txtPoint);
                txtMPoint = FindViewById<TextView>(Resource.Id.txtMPoint);
                txtPolygon = FindViewById<TextView>(Resource.Id.txtPolygon);
                txtSr = FindViewById<TextView>(Resource.Id.txtSr);
                txtAttribute = FindViewById<TextView>(Resource.Id.txtAttribute);
                txtAddFeature = FindViewById<TextView>(Resource.Id.txtAddFeature);
                txtEditFeature = FindViewById<TextView>(Resource.Id.txtEditFeature);

                // Each label gets a font-glyph icon of size 20 on its left. The first five icons
                // use gisnexgen.ttf and the last two use quarevik.ttf.
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, txtPoint, Resource.String.gis_icon_point, Resource.Color.selection_tool_icon, 20, "gisnexgen.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, txtMPoint, Resource.String.gis_icon_multipoint, Resource.Color.selection_tool_icon, 20, "gisnexgen.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, txtPolygon, Resource.String.gis_icon_polygon, Resource.Color.selection_tool_icon, 20, "gisnexgen.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, txtSr, Resource.String.gis_icon_sr, Resource.Color.selection_tool_icon, 20, "gisnexgen.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, txtAttribute, Resource.String.gis_icon_attribute, Resource.Color.selection_tool_icon, 20, "gisnexgen.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, txtAddFeature, Resource.String.gis_icon_add_feature, Resource.Color.selection_tool_icon, 20, "quarevik.ttf");
                AndroidHelper.FontIcons.SetDrawableLeftIcon(this, txtEditFeature, Resource.String.gis_icon_edit_feature, Resource.Color.selection_tool_icon, 20, "quarevik.ttf");
            }
            catch (Exception ex)
            {
                string err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void EnableViews(bool enable, float alpha)
        {
            // Six of the seven rows are listed. llAttribute is left out, so it stays enabled and
            // opaque even offline.
            View[] txt = { llPoint, llMPoint, llPolygon, llSr, llAddFeature, llEditFeature };
            foreach (View item in txt)
            {
                // Clearing both Clickable and Enabled stops taps from reaching OnClick. The alpha
                // gives the visual cue.
                item.Clickable = enable;
                item.Enabled = enable;
                item.Alpha = alpha;
            }
        }

        private void SetToolBar()
        {
            try
            {
                txt_title = FindViewById<TextView>(Resource.Id.txtTitle);
                txt_title.SetTextColor(CustomColor.GetColor(this, Resource.Color.selection_title_text));
                txt_title.Text = QuarevikAMCaption.Get("GIS", "TitleSelectionTools");
                txtBack = FindViewById<TextView>(Resource.Id.txtBack);
                // The chevron goes in the left drawable slot, and the top, right and bottom slots
                // are cleared.
                txtBack.SetCompoundDrawables(new FontDrawable(this, QuarevikFont.Quarevik_Chevron_Left2, Color.Black, 20, "quarevik.ttf"), null, null, null);
                // Mirrors OnBackPressed so both ways out give the caller the same canceled result.
                txtBack.Click += delegate
                {
                    try
                    {
                        Intent intent = new Intent(this, typeof(MainActivity));
                        // Together with Result.Canceled, this extra marks the result as a back
                        // navigation rather than a tool choice.
                        intent.PutExtra("BackPressed", true);
                        SetResult(Result.Canceled, intent);
                        Finish();
                    }
                    catch (Exception ex)
                    {
                        string err = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, err, QuarevikAMCaption.Get("Common", "TitleError"));
                    }

                };
            }
            catch (Exception ex)
            {
                string err = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, err, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }
        /// <summary>
        /// Sets the canceled result with the BackPressed flag and finishes before the base back
        /// handling runs.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("BackPressed", true);
            SetResult(Result.Canceled, intent);
            Finish();
            base.OnBackPressed();
        }
    }
}
