using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Esri.ArcGISRuntime.Data;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;

namespace WelveVo.Droid
{
    /// <summary>
    /// Edit attributes with more than one hit: the same list of the features found at the tapped
    /// point (GisFragment.OnDrawHybrid fills the static features and gisFragment before starting
    /// it). A row makes that feature the map's feature to edit (GisFragment.newFeature) and hands it
    /// to GisFragment.ProcessFeature, which checks the layer's Edit permission and opens
    /// GisFeatureAttributeActivity, as a single hit does.
    /// </summary>
    [Activity(Label = "SelectLayerAttributesActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class SelectLayerAttributesActivity : AttributesSelectionActivity
    {
        protected override string ScreenTitle => QuarevikAMCaption.Get("GIS", "TitleSelectEditFeature").ToLabel("TitleSelectEditFeature", GetString(Resource.String.map_title_select_edit_feature));
        protected override string CloseText => QuarevikAMCaption.Get("Common", "BtnCancel").ToLabel("BtnCancel", GetString(Resource.String.map_btn_cancel));

        protected override void OnRowTapped(int position)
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
