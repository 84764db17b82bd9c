using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using WelveVo.Droid.Adapters;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    /// <summary>
    /// Edit attributes with more than one hit: the features found at the tapped point, one row each
    /// (layer, geometry type and the first attribute with a value). GisFragment.OnDrawHybrid fills
    /// the static <see cref="features"/> and <see cref="gisFragment"/> before starting it. A row
    /// makes that feature the map's feature to edit (GisFragment.newFeature) and hands it to
    /// GisFragment.ProcessFeature, which checks the layer's Edit permission and opens
    /// GisFeatureAttributeActivity, as a single hit does.
    /// </summary>
    [Activity(Label = "SelectLayerAttributesActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class SelectLayerAttributesActivity : AppCompatActivity
    {
        public static List<Feature> features = new List<Feature>();
        public static GisFragment gisFragment;

        private List<Dictionary<string, string>> displayAttributes = new List<Dictionary<string, string>>();
        private SelectFeatureLayerAdapter adapter;
        private RecyclerView recyclerView;
        private TextView txtEmpty, btnCancel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_select_layer_attributes);
                FindViewById<Toolbar>(Resource.Id.layerAttrToolbar).SetBackgroundColor(Color.ParseColor("#2979C3"));
                TextView title = FindViewById<TextView>(Resource.Id.layerAttrTitle);
                title.Text = QuarevikAMCaption.Get("GIS", "TitleSelectEditFeature").ToLabel("TitleSelectEditFeature", GetString(Resource.String.map_title_select_edit_feature));
                title.SetTextColor(Color.White);
                btnCancel = FindViewById<TextView>(Resource.Id.layerAttrCancel);
                btnCancel.Text = QuarevikAMCaption.Get("Common", "BtnCancel").ToLabel("BtnCancel", GetString(Resource.String.map_btn_cancel));
                btnCancel.SetTextColor(Color.White);
                btnCancel.Click += (sender, e) => Finish();
                txtEmpty = FindViewById<TextView>(Resource.Id.layerAttrEmpty);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.layerAttrRecycler);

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
                adapter.ItemClick += (sender, position) => EditFeature(position);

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
            var shown = gisFragment?.ProcessAttributes(row);
            if (shown != null && shown.Any())
            {
                return shown;
            }
            return features[row].Attributes.ToDictionary(a => a.Key, a => Convert.ToString(a.Value, CultureInfo.CurrentCulture) ?? string.Empty);
        }

        private void EditFeature(int position)
        {
            try
            {
                var feature = features.ElementAtOrDefault(position) as ArcGISFeature;
                if (gisFragment == null || feature == null)
                {
                    DialogAlert.Show(this, QuarevikAMCaption.Get("GIS", "MsgLayerNotEditable"), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }
                gisFragment.newFeature = feature;
                // The map screen takes over: its permission messages and the attribute editor
                // open over the map, not over this list.
                Finish();
                gisFragment.ProcessFeature();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
