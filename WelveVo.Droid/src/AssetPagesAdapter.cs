using System;
using Android.Support.V4.App;
using Java.Lang;
using WelveVo.Droid.Fragments.AssetInventory.AssetDetailPages;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;

namespace WelveVo.Droid
{
    /// <summary>
    /// Pager for the asset tabs: details, custom attributes, child assets, work orders,
    /// inspections, condition assessments and GIS attributes, in that order. nOfTabs decides how
    /// many of them are shown.
    /// </summary>
    public class AssetPagesAdapter : FragmentStatePagerAdapter
    {
        int nOfTabs;
        public AssetVM assetVM;
        bool isUserAllowed, hasAttachments;
        /// <summary>
        /// Set only while UpdateAsset notifies with a changed permission or attachment flag. The
        /// pages take those flags in their constructors, so every page is then rebuilt instead of
        /// updated in place.
        /// </summary>
        bool rebuildPages;

        public AssetPagesAdapter(FragmentManager fm, int nOfTabs, AssetVM _assetVM, bool isUserAllowed, bool hasAttachments) : base(fm)
        {
            this.nOfTabs = nOfTabs;
            assetVM = _assetVM;
            this.isUserAllowed = isUserAllowed;
            this.hasAttachments = hasAttachments;
        }

        public override int Count => nOfTabs;

        /// <summary>
        /// Called for each live page after NotifyDataSetChanged. Known pages take the current asset
        /// in place and keep their position; anything else returns PositionNone so the pager
        /// rebuilds it.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object @object)
        {
            if (rebuildPages) return PositionNone;
            try
            {
                if (@object is AssetInfoFragment info) info.UpdateAsset(assetVM);
                else if (@object is AssetUDFFragment udf) udf.UpdateAssetAsync(assetVM);
                else if (@object is AssetChildFragment child) child.UpdateAsset(assetVM);
                else if (@object is AssetWOFragment wo) wo.UpdateAsset(assetVM);
                else if (@object is AssetInspectionFragment inspection) inspection.UpdateAsset(assetVM);
                else if (@object is AssetCAFragment ca) ca.UpdateAsset(assetVM);
                else if (@object is AssetGISAttributesFragment gis) gis.UpdateAsset(assetVM);
                else return PositionNone;
            }
            catch (System.Exception ex)
            {
                QuarevikAMExceptionHelper.Handle(ex);
                return PositionNone;
            }
            return base.GetItemPosition(@object);
        }

        public override Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new AssetInfoFragment(assetVM, isUserAllowed);
                case 1:
                    // Assets have no closed state, so the attributes are editable whenever the
                    // user may modify assets.
                    return new AssetUDFFragment(assetVM, isUserAllowed, isUserAllowed);
                case 2:
                    return new AssetChildFragment(assetVM);
                case 3:
                    return new AssetWOFragment(assetVM, "AssetDetailFragment", null, null, isUserAllowed);
                case 4:
                    return new AssetInspectionFragment(assetVM);
                case 5:
                    return new AssetCAFragment(assetVM);
                case 6:
                    return new AssetGISAttributesFragment(assetVM, hasAttachments);
                default:
                    return new AssetInfoFragment(assetVM, isUserAllowed);
            }
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "BtnDetails"));
                case 1:
                    return new Java.Lang.String(QuarevikAMCaption.Get("AssetInventory", "TitleAssetAttribute"));
                case 2:
                    return new Java.Lang.String(QuarevikAMCaption.Get("AssetInventory", "TitleChildAssets"));
                case 3:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "LblWorkOrder"));
                case 4:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Inspection", "TitleInspection"));
                case 5:
                    return new Java.Lang.String(QuarevikAMCaption.Get("ConditionAssessment", "TitleConditionAssessment"));
                case 6:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "TitleGIS"));
                default:
                    return new Java.Lang.String("");
            }
        }

        /// <summary>
        /// Replaces the asset and notifies, so GetItemPosition pushes it into the live pages. When
        /// the permission or attachment flag differs from the one the pages were built with, the
        /// pages are rebuilt with the new flags instead.
        /// </summary>
        internal void UpdateAsset(AssetVM asset, bool isUserAllowed, bool hasAttachments)
        {
            rebuildPages = this.isUserAllowed != isUserAllowed || this.hasAttachments != hasAttachments;
            assetVM = asset;
            this.isUserAllowed = isUserAllowed;
            this.hasAttachments = hasAttachments;
            try
            {
                NotifyDataSetChanged();
            }
            finally
            {
                rebuildPages = false;
            }
        }
    }
}
