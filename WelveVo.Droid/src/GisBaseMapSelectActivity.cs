/*
 * Lets the user pick a base map from a list and returns the choice to the activity that started
 * it. OnCreate reads a "data" bundle holding the selected key under "selectedBaseMap" and a JSON
 * dictionary of keys to display names under "BaseMaps". It then styles the child-select layout,
 * sets up the RecyclerView and calls SetList to bind a GisBaseMapAdapter. Tapping a row while
 * Config.isMapOffline is false returns Result.Ok with the chosen key and finishes. Cancel finishes
 * without setting a result.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.Util;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Entities;
using WelveVo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbar = Android.Support.V7.Widget.Toolbar;
namespace WelveVo.Droid
{
    [Activity(Label = "GisBaseMapSelectActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class GisBaseMapSelectActivity : Activity
    {
        private Dictionary<string, string> baseMaps = new Dictionary<string, string>();
        private string baseMap = "";
        private RecyclerView recyclerView;
        private TextView btnSave;
        private TextView btnCancel;
        private GisBaseMapAdapter adapter;
        /// <summary>
        /// The intent and its "data" bundle are stored here and read once, in OnCreate.
        /// </summary>
        private Android.Content.Intent bundleData;
        private Android.OS.Bundle editBundle;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_child_select);

                bundleData = this.Intent;
                // The caller must supply a Bundle under "data". Its "BaseMaps" entry must be a
                // JSON object of string pairs, for example {"k0":"Name 0","k1":"Name 1"}.
                editBundle = bundleData.GetBundleExtra("data");
                baseMap = editBundle.GetString("selectedBaseMap");
                baseMaps = JsonConvert.DeserializeObject<Dictionary<string, string>>(editBundle.GetString("BaseMaps"));
                Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                toolbar.SetBackgroundColor(Color.ParseColor("#2979C3"));
                btnSave = FindViewById<TextView>(Resource.Id.btnSave);
                btnSave.SetTextColor(Android.Graphics.Color.White);
                // There is nothing to save, because tapping a row is itself the selection.
                btnSave.Visibility = ViewStates.Gone;
                TextView title = FindViewById<TextView>(Resource.Id.txtActionTitle);
                title.Text = QuarevikAMCaption.Get("Common", "LblBasemaps");
                title.SetTextColor(Android.Graphics.Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.cancelBtn);
                btnCancel.SetTextColor(Android.Graphics.Color.White);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.childInput_recyclerView);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                // The layout manager and divider are set before SetList attaches the adapter.
                SetRecyclerView();
                SetList();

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
        private void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    recyclerView.HasFixedSize = true;


                    LinearLayoutManager linearLayoutManager = new LinearLayoutManager(this);
                    DividerItemDecoration dividerWithSpacing = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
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
        private void SetList()
        {
            try
            {
                // The first call creates and attaches the adapter, and later calls reuse it
                // through UpdateList. OnCreate calls SetList once, and each call subscribes one
                // more ItemClick handler.
                if (recyclerView.GetAdapter() == null)
                {
                    adapter = new GisBaseMapAdapter(this, baseMaps, baseMap);
                    recyclerView.SetAdapter(adapter);
                }
                else
                {
                    adapter.UpdateList(baseMaps, baseMap);
                }
                adapter.ItemClick += (object sender, int e) =>
                {
                    try
                    {
                        // When Config.isMapOffline is set, a tap does nothing and the screen stays
                        // open.
                        if (!Config.isMapOffline)
                        {
                            var intent = new Android.Content.Intent(this, typeof(MainActivity));
                            // The adapter reports a position, and the key at that position in the
                            // same dictionary is returned. For example, position 1 of keys [k0,
                            // k1] returns k1. This relies on the dictionary enumerating in the
                            // same order the adapter used to draw the rows.
                            intent.PutExtra("selectedBaseMap", baseMaps.ElementAt(e).Key);
                            // The intent carries the "selectedBaseMap" extra back to the caller's
                            // result handler, and Finish then closes this screen.
                            SetResult(Result.Ok, intent);
                            Finish();
                        }
                    }

                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);

                        DialogAlert.Show(this,
                            message,
                            QuarevikAMCaption.Get("Common", "TitleError"));
                    }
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
    }
}
