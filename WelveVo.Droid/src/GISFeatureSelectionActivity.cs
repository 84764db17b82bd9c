/*
 * Lets the user pick a feature type from the static lists, or a feature template when no types are
 * present, and asks the GisFragment registered under that tag to create a feature from the choice.
 * OnCreate styles the toolbar and wires the buttons, then SetRecyclerView and SetList bind a
 * GisFeatureAdapter over the two shared lists. Each row tap toggles that row in the adapter's
 * selection and copies the latest choice into the fragment. Save reads the choice back from the
 * fragment, so the fragment holds the state that both handlers share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;

namespace WelveVo.Droid
{
    [Activity(Label = "GISFeatureSelectionActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class GISFeatureSelectionActivity : Android.Support.V7.App.AppCompatActivity
    {

        /// <summary>
        /// Static and handed by reference to the adapter, so the adapter and the tap handler index
        /// the same list. While this list holds any entries, featureTemplates is not shown or used
        /// by the tap handler.
        /// </summary>
        public static List<FeatureType> featureTypes = new List<FeatureType>();
        public static List<FeatureTemplate> featureTemplates = new List<FeatureTemplate>();
        GisFeatureAdapter adapter;
        Android.Support.V7.Widget.RecyclerView recyclerView;
        TextView btnSave, btnCancel;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {
                SetContentView(Resource.Layout.GISFeatureSelectionLayout);
                FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar).SetBackgroundColor(Android.Graphics.Color.ParseColor("#2979C3"));
                btnSave = FindViewById<TextView>(Resource.Id.tvSave);
                btnSave.SetTextColor(Android.Graphics.Color.White);
                FindViewById<TextView>(Resource.Id.title).Text = QuarevikAMCaption.Get("GIS", "TitleAddFeature");
                FindViewById<TextView>(Resource.Id.title).SetTextColor(Android.Graphics.Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.tvCancel);
                btnCancel.SetTextColor(Android.Graphics.Color.White);
                recyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.recyclerViewFeatures);
                ((Android.Support.V7.Widget.SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                // The layout and divider are configured before SetList attaches the adapter.
                SetRecyclerView();
                SetList();

                // Save prefers the fragment's selected type over its template. The screen closes
                // after a create, but only when no exception was thrown; a "nothing selected"
                // message keeps it open.
                btnSave.Click += (sender, e) =>
                {
                    // The progress dialog is dismissed on each exit path: the nothing-selected
                    // return, the normal close and the catch.
                    var progress = ProgressBarLoader.show(this, "Please wait...");

                    try
                    {
                        Android.Support.V4.App.Fragment fragment = ((MainActivity)QuarevikApplication.getContext()).SupportFragmentManager.FindFragmentByTag("GisFragment");

                        if (fragment is GisFragment)
                        {
                            GisFragment gisFragment = (GisFragment)fragment;

                            // These values are read from the fragment, not from the adapter's
                            // selection. A row that was tapped and then untapped is cleared from
                            // the fragment on the second tap.
                            if (gisFragment.selectedFeatureType != null)
                                gisFragment.CreateFeature(gisFragment.selectedFeatureType);
                            else if (gisFragment.selectedFeatureTemplate != null)
                                gisFragment.CreateFeature(gisFragment.selectedFeatureTemplate);
                            else
                            {
                                ProgressBarLoader.Dismiss(progress);
                                DialogAlert.Show(this, QuarevikAMCaption.Get("GIS", "MsgFeatureSelected"), QuarevikAMCaption.Get("Common", "TitleError"));
                                return;
                            }
                        }
                        // This line is also reached when no GisFragment is found, so in that case
                        // the screen closes without creating anything.
                        ProgressBarLoader.Dismiss(progress);
                        Finish();
                    }
                    catch (Exception ex)
                    {
                        ProgressBarLoader.Dismiss(progress);
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // Cancel closes without clearing the fragment's selectedFeatureType or
                // selectedFeatureTemplate. A choice tapped on this screen therefore stays set on
                // the fragment.
                btnCancel.Click += (sender, e) => {
                    Finish();
                };


            }
            catch (Exception ex)
            {
                // Setup errors are shown in a dialog, and the activity stays open.
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }


        /// <summary>
        /// Gives the list a vertical linear layout with the app's divider drawable between rows.
        /// HasFixedSize tells the RecyclerView that its size does not depend on the adapter's
        /// contents.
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
                // Both static lists are passed in. The adapter shows types when any exist and
                // templates otherwise, which matches the branch order in the tap handler below.
                adapter = new GisFeatureAdapter(this, featureTypes, featureTemplates);
                recyclerView.SetAdapter(adapter);
                adapter.ItemClick += (sender, e) =>
                {
                    try
                    {
                        // This is a direct cast. If nothing is registered under the tag,
                        // gisFragment is null and the first assignment below throws into this
                        // handler's catch; a fragment of another type makes the cast itself throw.
                        GisFragment gisFragment = (GisFragment)((MainActivity)QuarevikApplication.getContext()).SupportFragmentManager.FindFragmentByTag("GisFragment");

                        // e is the tapped row's layout position. It is used as an index into
                        // whichever list the adapter is showing.
                        if (featureTypes.Count > 0)
                        {
                            // A tap toggles the row in the adapter's multi-select list. The
                            // fragment holds the last row still selected, or nothing when no row
                            // is selected.
                            if (adapter.selectedFeatureType.Contains(featureTypes.ElementAt(e)))
                            {
                                adapter.selectedFeatureType.Remove(featureTypes.ElementAt(e));
                                // Example: tapping rows 0 and then 2 selects both, and the
                                // fragment holds row 2's type. Tapping row 2 again removes it, and
                                // LastOrDefault gives row 0's type. Tapping row 0 again empties
                                // the list, and the fragment gets null.
                                gisFragment.selectedFeatureType = adapter.selectedFeatureType.LastOrDefault();
                            }
                            else
                            {
                                adapter.selectedFeatureType.Add(featureTypes.ElementAt(e));
                                // A newly tapped row always becomes the fragment's choice, even
                                // while other rows remain selected.
                                gisFragment.selectedFeatureType = featureTypes.ElementAt(e);
                            }
                        }
                        else if (featureTemplates.Count > 0)
                        {
                            if (adapter.selectedFeatureTemplate.Contains(featureTemplates.ElementAt(e)))
                            {
                                adapter.selectedFeatureTemplate.Remove(featureTemplates.ElementAt(e));
                                // This is the same toggle as for types, but only the fragment's
                                // template field changes here.
                                gisFragment.selectedFeatureTemplate = adapter.selectedFeatureTemplate.LastOrDefault();
                            }
                            else
                            {
                                adapter.selectedFeatureTemplate.Add(featureTemplates.ElementAt(e));
                                gisFragment.selectedFeatureTemplate = featureTemplates.ElementAt(e);
                            }
                        }
                        // Rebinds every row so each check badge reflects the updated selection
                        // lists.
                        adapter.NotifyDataSetChanged();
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
