/*
 * Shows the GIS attributes of one asset inside the asset detail screen and opens the attribute
 * editor for them. When the view is created, a map option decides whether GIS data is shown at
 * all. SetData then either hosts a GISAttributesFragment built from the first GIS feature's
 * attributes or shows a no-attributes message. It also enables or greys out the edit button based
 * on connectivity and permissions. Tapping edit fills static fields on GisFeatureAttributeActivity
 * from the synced layer's display fields and the current ArcGIS feature, then starts that activity
 * with request code 987. A successful edit result makes the parent AssetDetailFragment reload, and
 * UpdateAsset repeats SetData with a new asset.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using Esri.ArcGISRuntime.Data;
using Field = Esri.ArcGISRuntime.Data.Field;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using WelveVo.Services;
using Newtonsoft.Json;
using WelveVo.Mappers;
using Android.App;
using Android.Support.V4.App;

namespace WelveVo.Droid
{
    public class AssetGISAttributesFragment : Android.Support.V4.App.Fragment, View.IOnClickListener
    {
        #region Objects and Variable Declaration

        private Dictionary<string, string> assetGisAttributes;
        public LinearLayout GisFieldLayout;
        public AssetVM _asset;
        /// <summary>
        /// True only when the map option ShowGISInAssetInventory reads "true" in any letter case.
        /// While it is false, SetData hides the edit button, the attribute area and the empty
        /// message alike.
        /// </summary>
        private bool gisAttritbutesInAI;
        private NestedScrollView gisAttributesScrollLayout;
        private TextView txtNoAttributes;
        private TextView txtEdit;
        /// <summary>
        /// Passed through unchanged to each GISAttributesFragment this fragment creates.
        /// </summary>
        private readonly bool _hasAttachments;
        public GisService gisService;
        public LookupService lookupService;

        #endregion

        #region Constructor
        /// <summary>
        /// Android recreates the fragment from saved state through the parameterless constructor,
        /// without the asset; the asset comes only from this constructor.
        /// </summary>
        public AssetGISAttributesFragment()
        {
        }

        /// <summary>
        /// The shared service instances are taken here, so only fragments built through this
        /// constructor have gisService and lookupService set.
        /// </summary>
        public AssetGISAttributesFragment(AssetVM asset, bool hasAttachments)
        {
            _asset = asset;
            gisService = GisService.Instance;
            lookupService = LookupService.Instance;
            _hasAttachments = hasAttachments;

        }
        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.asset_gis_attributes, container, false);
            try
            {
                // An empty or missing option leaves the flag at its default of false, so GIS data
                // stays hidden.
                string options = lookupService.GetMapOption("ShowGISInAssetInventory");
                if (!string.IsNullOrEmpty(options))
                {
                    gisAttritbutesInAI = options.ToLower().Equals("true");
                }
                // The views must be looked up before SetData, which changes their visibility and
                // enabled state.
                InItViews(view);

                SetData();

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }

        private void SetData()
        {
            try
            {
                if (gisAttritbutesInAI)
                {
                    if (_asset.GISVariables != null && _asset.GISVariables.features != null && _asset.GISVariables.features.Any())
                    {
                        // Editing is offered only when online and when the user holds both the GIS
                        // Edit right on the current layer (EsriAttachmentHelper.shapeFileID) and
                        // the asset inventory GIS-attribute action. If any one of the three checks
                        // fails, the pencil turns grey and the button is disabled.
                        if (!Config.IS_OFFLINE && MapPreferences.GisUserPermission(EsriAttachmentHelper.shapeFileID, "Edit") && QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_GIS_ATT))
                        {
                            txtEdit.Enabled = true;
                            AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtEdit, Resource.String.icon_pencil, Resource.Color.colorBlue, 12, "quarevik.ttf");
                            txtEdit.SetTextColor(Android.Graphics.Color.RoyalBlue);
                        }
                        else
                        {
                            txtEdit.Enabled = false;
                            AndroidHelper.FontIcons.SetDrawableLeftIcon(Activity, txtEdit, Resource.String.icon_pencil, Resource.Color.colorGrey, 12, "quarevik.ttf");
                            txtEdit.SetTextColor(Android.Graphics.Color.LightGray);
                        }
                        var dict = new Dictionary<string, string>();
                        // Only the first feature is shown. Its attributes are turned into JSON
                        // text and read back as a name-to-text map. A value that cannot become a
                        // string throws into the catch below, which shows the error dialog.
                        dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(_asset.GISVariables.features[0].attributes.ToString());
                        // The transaction uses the activity's fragment manager and replaces
                        // whatever occupies mainLayout, so each SetData call swaps in a fresh
                        // GISAttributesFragment instead of stacking another one.
                        Android.Support.V4.App.FragmentTransaction trans = Activity.SupportFragmentManager.BeginTransaction();
                        trans.Replace(Resource.Id.mainLayout, new GISAttributesFragment(dict, _hasAttachments), "AssetGisAttributes");
                        trans.Commit();

                    }
                    else
                    {
                        // GIS display is on but the asset has no features, so the no-attributes
                        // text takes the place of the edit button and the attribute area.
                        txtEdit.Visibility = ViewStates.Gone;
                        gisAttributesScrollLayout.Visibility = ViewStates.Gone;
                        txtNoAttributes.Visibility = ViewStates.Visible;
                    }
                }
                else {
                    txtEdit.Visibility = ViewStates.Gone;
                    gisAttributesScrollLayout.Visibility = ViewStates.Gone;
                    txtNoAttributes.Visibility = ViewStates.Gone;

                }

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        #region Functions

        private void InItViews(View view)
        {
            try
            {
                gisAttributesScrollLayout = view.FindViewById<NestedScrollView>(Resource.Id.gisAttributesScrollLayout);
                txtNoAttributes = view.FindViewById<TextView>(Resource.Id.txtNoAttributes);
                txtEdit = view.FindViewById<TextView>(Resource.Id.txtEdit);
                // The fragment itself is the click listener; OnClick checks the view id, so only
                // txtEdit starts editing.
                txtEdit.SetOnClickListener(this);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        #endregion
        /// <summary>
        /// Async void: the awaits below run inside the try, so a failing layer fetch reaches the
        /// catch, which dismisses the progress bar and shows the error.
        /// </summary>
        public async void OnClick(View v)
        {
            var progress = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                if (v.Id == Resource.Id.txtEdit)
                {
                    var layers = await gisService.FetchSyncedLayers();
                    var displayFields = new List<DisplayFieldVM>();
                    // The editor's field map is static and shared, so it is cleared before being
                    // refilled; otherwise fields from an earlier layer would remain.
                    GisFeatureAttributeActivity.editableAttributeFields.Clear();
                    var layer = layers.Where(p => p.ShapeFileID == EsriAttachmentHelper.shapeFileID).FirstOrDefault();
                    if (layer != null && !string.IsNullOrEmpty(layer.DisplayField))
                    {
                        foreach (var field in JsonConvert
                            .DeserializeObject<List<DisplayFieldVM>>(layer.DisplayField))
                        {
                            if (field != null)
                            {
                                // Fields are matched by name against the feature table's editable
                                // fields. Example: a display field configured with allowedit true
                                // but absent from EditableAttributeFields ends with allowedit
                                // false and length null. One that is present and editable keeps
                                // true and takes the table's length.
                                Field f = ((ArcGISFeatureTable)EsriAttachmentHelper.featureTable).EditableAttributeFields.FirstOrDefault((Field p) => p.Name == field.name);
                                field.allowedit = ((f != null) ? field.allowedit && f.IsEditable : false);
                                field.length = f?.Length;
                                // Dictionary.Add throws on a repeated field name, so a
                                // DisplayField list with duplicate names stops here and shows the
                                // error dialog.
                                GisFeatureAttributeActivity.editableAttributeFields.Add(field.name, field);
                            }
                        }
                        // Even with the fields prepared, the editor opens only if the selected
                        // feature reports it can be updated; otherwise the layer-not-editable
                        // message is shown.
                        if (EsriAttachmentHelper.arcGISFeature.CanUpdateGeometry)
                        {
                            Android.Content.Intent editFeatureAttributesIntent = new Android.Content.Intent(Activity, typeof(GisFeatureAttributeActivity));
                            // The editor reads its data from static fields, so the attributes must
                            // be assigned before the activity starts.
                            GisFeatureAttributeActivity.attributes = ((GeoElement)EsriAttachmentHelper.arcGISFeature).Attributes;
                            // 987 is the request code that OnActivityResult checks to recognise
                            // the editor's return.
                            StartActivityForResult(editFeatureAttributesIntent, 987);
                        }
                        else
                        {
                            DialogAlert.Show(Activity, QuarevikAMCaption.Get("GIS", "MsgLayerNotEditable"), string.Empty, null, null);
                        }
                    }
                    else
                    {
                        DialogAlert.Show(Activity, QuarevikAMCaption.Get("Common", "MsgNoAttributes"), string.Empty, null, null);
                    }
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// If the view has not been created, the call does nothing, and the new asset is not even
        /// stored.
        /// </summary>
        internal void UpdateAsset(AssetVM asset)
        {
            try{
                if (View != null)
                {
                    _asset = asset;
                    SetData();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // A reload happens only for an Ok result from the editor whose attributesUpdated
                // extra is true. Cancelled or unchanged edits leave the screen as it is.
                if (resultCode == (int)Android.App.Result.Ok)
                {
                    if (requestCode == 987)
                    {
                        bool updated = data.GetBooleanExtra("attributesUpdated", false);
                        if (updated == true)
                        {
                            // The direct cast yields null when there is no parent fragment, and
                            // the check skips that case. A parent of another type throws into the
                            // catch.
                            var assetDetailFragment = (AssetDetailFragment)ParentFragment;
                            if (assetDetailFragment != null)
                            {
                                var progress = ProgressBarLoader.show(Activity, "Please wait...");
                                // The parent reloads the asset detail while the progress bar
                                // covers the wait.
                                await assetDetailFragment.LoadAssetDetail();
                                ProgressBarLoader.Dismiss(progress);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

    }
}
