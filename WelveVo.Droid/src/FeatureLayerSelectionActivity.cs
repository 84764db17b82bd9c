/*
 * Lets the user pick one GIS sublayer from the static hierarchySublayers list and hands it to the
 * GisFragment registered under that tag in the main activity's fragment manager. OnCreate styles
 * the toolbar and wires the buttons, and SetRecyclerView sets up the list before SetList attaches
 * the adapter to that same recyclerView. A row tap checks the user's "Add" right for the layer,
 * then stores the tapped layer in selectedLayer and in the adapter's selection. Save copies
 * selectedLayer to the fragment and asks whether features can be added at the layer's Url; the
 * screen closes only when that check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using static Esri.ArcGISRuntime.Security.UserCredential;

namespace WelveVo.Droid
{
    [Activity(Label = "GISFeatureSelectionActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class FeatureLayerSelectionActivity : Android.Support.V7.App.AppCompatActivity
    {

        /// <summary>
        /// Static, so the list belongs to the class rather than to one screen. The adapter and the
        /// tap handler both index it by row position, so they must see the same list in the same
        /// order.
        /// </summary>
        public static List<GISSublayerVM> hierarchySublayers = new List<GISSublayerVM>();
        GisLayerAdapter adapter;
        /// <summary>
        /// Holds the last tapped layer that passed the permission check. It stays null until then,
        /// and while it is null Save does nothing.
        /// </summary>
        GISSublayerVM selectedLayer;
        Android.Support.V7.Widget.RecyclerView recyclerView;
        TextView btnSave, btnCancel;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {
                SetContentView(Resource.Layout.GISLayerSelectionLayout);
                FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar).SetBackgroundColor(Android.Graphics.Color.ParseColor("#2979C3"));
                btnSave = FindViewById<TextView>(Resource.Id.tvSave);
                btnSave.SetTextColor(Android.Graphics.Color.White);
                FindViewById<TextView>(Resource.Id.title).Text = QuarevikAMCaption.Get("GIS", "TitleAddLayer");
                FindViewById<TextView>(Resource.Id.title).SetTextColor(Android.Graphics.Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.tvCancel);
                btnCancel.SetTextColor(Android.Graphics.Color.White);
                recyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerViewLayers);
                ((Android.Support.V7.Widget.SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                // The layout manager and divider are set before SetList binds the adapter. SetList
                // dereferences recyclerView, and any failure there is reported by SetList's own
                // catch.
                SetRecyclerView();
                SetList();

                // The handler is async because CanAddFeature is awaited. Exceptions thrown after
                // the await still reach the inner catch, which dismisses the progress dialog
                // before it shows the error.
                btnSave.Click += async (sender, e) =>
                {
                    var progress = ProgressBarLoader.show(this, "Please wait...");

                    try
                    {
                        Android.Support.V4.App.Fragment fragment = ((MainActivity)QuarevikApplication.getContext()).SupportFragmentManager.FindFragmentByTag("GisFragment");

                        // If no GisFragment is found, or no layer has been tapped yet, the only
                        // effect is that the progress dialog is dismissed. The screen stays open.
                        if (fragment is GisFragment && selectedLayer != null)
                        {
                            GisFragment gisFragment = (GisFragment)fragment;
                            // The fragment receives the layer before the editability check runs.
                            // It keeps this layer even when the check fails and the alert is
                            // shown.
                            gisFragment.selectedLayer = selectedLayer;

                            if (!await gisFragment.CanAddFeature(selectedLayer.Url))
                                DialogAlert.Show(this, QuarevikAMCaption.Get("GIS", "MsgLayerNotEditable"), QuarevikAMCaption.Get("Common", "TitleError"));
                            else
                                Finish();
                        }
                        ProgressBarLoader.Dismiss(progress);
                    }
                    catch (Exception ex)
                    {
                        ProgressBarLoader.Dismiss(progress);
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // Cancel closes without writing to the fragment, so a layer tapped here is never
                // passed on.
                btnCancel.Click += (sender, e) => {
                    Finish();
                };


            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }


        /// <summary>
        /// Gives the list a vertical linear layout with a divider between rows. HasFixedSize tells
        /// the RecyclerView that its own size does not depend on the adapter's contents.
        /// </summary>
        void SetRecyclerView()
        {
            try
            {
                if (recyclerView != null)
                {
                    recyclerView.HasFixedSize = true;

                    // use a linear layout manager
                    Android.Support.V7.Widget.LinearLayoutManager layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(this);

                    //set diveride in recyclerView 
                    Android.Support.V7.Widget.DividerItemDecoration dividerItemDecoration = new Android.Support.V7.Widget.DividerItemDecoration(recyclerView.Context, (int)Android.Widget.Orientation.Vertical);
                    // Replaces the decoration's default list divider with the app's divider
                    // drawable.
                    dividerItemDecoration.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider));
                    recyclerView.AddItemDecoration(dividerItemDecoration);

                    // bind the layout manager to the RecyclerView control
                    recyclerView.SetLayoutManager(layoutManager);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void SetList()
        {
            try
            {
                // The adapter gets the shared static list and an empty selection. The tap handler
                // below replaces and refills that selection.
                adapter = new GisLayerAdapter(this, hierarchySublayers,new List<GISSublayerVM>());
                recyclerView.SetAdapter(adapter);
                adapter.ItemClick += (sender, e) =>
                {
                    try
                    {
                        Android.Support.V4.App.Fragment fragment = ((MainActivity)QuarevikApplication.getContext()).SupportFragmentManager.FindFragmentByTag("GisFragment");

                        if (fragment is GisFragment)
                        {
                            // The selection list is replaced on every tap that finds the fragment.
                            // After a permitted tap it therefore holds only the tapped layer:
                            // tapping row 2 after row 0 leaves just row 2 selected.
                            adapter.selectedLayers = new List<GISSublayerVM>();

                            // The permission is checked by the layer's shape-file id (ID), cast to int,
                            // with the "Add" right. A refused layer shows a warning and leaves the
                            // earlier selection and selectedLayer as they were.
                            if (MapPreferences.GisUserPermission((int)hierarchySublayers.ElementAt(e).ID,"Add"))
                            {
                                if (!adapter.selectedLayers.Contains(hierarchySublayers.ElementAt(e)))
                                {
                                    adapter.selectedLayers.Add(hierarchySublayers.ElementAt(e));
                                }
                                else
                                {
                                    adapter.selectedLayers.Remove(hierarchySublayers.ElementAt(e));
                                }

                                selectedLayer = hierarchySublayers.ElementAt(e);
                                // Passes the list and the new selection to the adapter so the rows
                                // redraw with the current check state.
                                adapter.UpdateList(hierarchySublayers, adapter.selectedLayers);
                            }
                            else
                            {
                                DialogAlert.Show(this, QuarevikAMCaption.Get("GIS", "MsgAddLayerPermission")
                                    + hierarchySublayers.ElementAt(e).Name+".", "Warning");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

    }
}
