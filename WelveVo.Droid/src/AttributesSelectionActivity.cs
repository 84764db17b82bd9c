/*
 * Builds one display dictionary for each feature in the static features list, in the same order,
 * and hands both lists to SelectFeatureLayerAdapter, so a row's position indexes both the features
 * and the fragment's attribute processing. Because features and gisFragment are static, they must
 * be set before the activity starts and must stay valid while it is open; a tap asks the fragment
 * again rather than reusing the row already built. Errors while building the list or handling a
 * tap are shown in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using Newtonsoft.Json;
using WelveVo.Droid.Adapters;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// Identify with more than one hit: the features found at the tapped point, one row each
    /// (layer, geometry type and the first attribute with a value). GisFragment.GetGISAttributes
    /// fills the static <see cref="features"/> (the same list as its own features) and
    /// <see cref="gisFragment"/> before starting it. A row shows that feature's attributes
    /// (GisFragment.ProcessAttributes: the layer's display fields) in GisAttributeActivity, as a
    /// single hit does; the list stays open to look at another feature.
    /// </summary>
    [Activity(Label = "AttributesSelectionActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class AttributesSelectionActivity : AppCompatActivity
    {
        /// <summary>
        /// OnCreate replaces a null list with an empty one before it builds the rows.
        /// </summary>
        public static List<Feature> features = new List<Feature>();
        public static GisFragment gisFragment;

        /// <summary>
        /// Row i describes features[i]; the adapter relies on the two lists keeping the same length
        /// and order.
        /// </summary>
        private List<Dictionary<string, string>> displayAttributes = new List<Dictionary<string, string>>();
        private SelectFeatureLayerAdapter adapter;
        private RecyclerView recyclerView;
        private TextView txtEmpty, btnCancel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_gis_attributes_selection);
                FindViewById<Toolbar>(Resource.Id.attrSelectToolbar).SetBackgroundColor(Color.ParseColor("#2979C3"));
                TextView title = FindViewById<TextView>(Resource.Id.attrSelectTitle);
                title.Text = ScreenTitle;
                title.SetTextColor(Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.attrSelectCancel);
                btnCancel.Text = CloseText;
                btnCancel.SetTextColor(Color.White);
                btnCancel.Click += (sender, e) => Finish();
                txtEmpty = FindViewById<TextView>(Resource.Id.attrSelectEmpty);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.attrSelectRecycler);

                features = features ?? new List<Feature>();
                for (int i = 0; i < features.Count; i++)
                {
                    displayAttributes.Add(RowAttributes(i));
                }

                recyclerView.HasFixedSize = true;
                var divider = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                divider.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.divider_line));
                recyclerView.AddItemDecoration(divider);
                recyclerView.SetLayoutManager(new LinearLayoutManager(this));
                adapter = new SelectFeatureLayerAdapter(this, features, displayAttributes);
                recyclerView.SetAdapter(adapter);
                adapter.ItemClick += (sender, position) => OnRowTapped(position);

                // With no features, the empty text shows in place of the list.
                txtEmpty.Visibility = features.Any() ? ViewStates.Gone : ViewStates.Visible;
                recyclerView.Visibility = features.Any() ? ViewStates.Visible : ViewStates.Gone;
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>The layer's display fields of the feature; its own attributes when the layer names none.</summary>
        private Dictionary<string, string> RowAttributes(int row)
        {
            // With no fragment, or when the fragment returns nothing, every attribute of the
            // feature is shown instead. Each value is converted with the current culture, and a
            // null value becomes empty text.
            var shown = gisFragment?.ProcessAttributes(row);
            if (shown != null && shown.Any())
            {
                return shown;
            }
            return features[row].Attributes.ToDictionary(a => a.Key, a => Convert.ToString(a.Value, CultureInfo.CurrentCulture) ?? string.Empty);
        }

        /// <summary>
        /// Each text passes the caption, its key and a string resource to ToLabel; the properties
        /// are virtual so a subclass can replace them.
        /// </summary>
        protected virtual string ScreenTitle => QuarevikAMCaption.Get("GIS", "TitleSelectFeature").ToLabel("TitleSelectFeature", GetString(Resource.String.map_title_select_feature));
        protected virtual string CloseText => QuarevikAMCaption.Get("Common", "BtnClose").ToLabel("BtnClose", GetString(Resource.String.map_btn_close));

        /// <summary>
        /// A tap opens GisAttributeActivity only when the fragment returns display fields, passing
        /// them as JSON under "Attributes"; otherwise a short toast says there are no attributes.
        /// This list stays open in both cases.
        /// </summary>
        protected virtual void OnRowTapped(int position)
        {
            try
            {
                var attributes = gisFragment != null ? gisFragment.ProcessAttributes(position) : null;
                if (attributes != null && attributes.Any())
                {
                    var attributeActivity = new Intent(this, typeof(GisAttributeActivity));
                    attributeActivity.PutExtra("Attributes", JsonConvert.SerializeObject(attributes));
                    StartActivity(attributeActivity);
                }
                else
                {
                    Toast.MakeText(this, QuarevikAMCaption.Get("Common", "MsgNoAttributes"), ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
