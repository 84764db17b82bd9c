/*
 * A read-only screen that lists GIS attribute names and values handed in by the caller. OnCreate
 * deserializes the "Attributes" intent extra from JSON into a name-to-value dictionary and styles
 * the child-select layout: a blue toolbar, a hidden save button and white text. It then configures
 * the RecyclerView and binds a GisAttributeAdapter over the dictionary. The only action is Cancel,
 * which finishes the activity, and nothing is returned to the caller.
 */
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using Newtonsoft.Json;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    [Activity(Label = "GisAttributeActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class GisAttributeActivity : Activity
    {
        /// <summary>
        /// Replaced in OnCreate by the dictionary deserialized from the intent extra.
        /// </summary>
        private Dictionary<string, string> gisAttributes = new Dictionary<string, string>();
        private RecyclerView recyclerView;
        private TextView btnSave;
        private TextView btnCancel;
        private GisAttributeAdapter adapter;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // base.OnCreate is inside the try, so a failure there also ends in the error
                // dialog.
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_child_select);
                // The caller must put a JSON object of string pairs under "Attributes", for
                // example {"Name":"Value"}. Each pair becomes one row.
                gisAttributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(this.Intent.GetStringExtra("Attributes"));

                Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                toolbar.SetBackgroundColor(Color.ParseColor("#2979C3"));
                btnSave = FindViewById<TextView>(Resource.Id.btnSave);
                // GisBaseMapSelectActivity uses the same layout. This screen has nothing to save,
                // so the save button is hidden.
                btnSave.Visibility = ViewStates.Gone;
                btnSave.SetTextColor(Android.Graphics.Color.White);
                TextView title = FindViewById<TextView>(Resource.Id.txtActionTitle);
                title.Text = QuarevikAMCaption.Get("Common", "LblGISAttributes");
                title.SetTextColor(Android.Graphics.Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.cancelBtn);
                btnCancel.SetTextColor(Android.Graphics.Color.White);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.childInput_recyclerView);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                // SetRecyclerView runs before SetAttributeList so the layout manager and divider
                // are in place when the adapter is attached.
                SetRecyclerView();
                SetAttributeList();
                btnCancel.Click += (sender, e) =>
                {
                    this.Finish();
                };
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(this,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetAttributeList()
        {
            try
            {
                adapter = new GisAttributeAdapter(this, gisAttributes);
                recyclerView.SetAdapter(adapter);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(this,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    // Tells RecyclerView that its own size does not depend on the adapter's
                    // contents.
                    recyclerView.HasFixedSize = true;


                    LinearLayoutManager linearLayoutManager = new LinearLayoutManager(this);
                    DividerItemDecoration dividerWithSpacing = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                    // Swaps the default divider drawable for divider_line, which is drawn between
                    // the vertical rows.
                    dividerWithSpacing.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider_line));
                    recyclerView.AddItemDecoration(dividerWithSpacing);
                    recyclerView.SetLayoutManager(linearLayoutManager);
                }
            }

            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(this,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
