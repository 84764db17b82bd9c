using System;
using System.Linq;
using Android.Support.V4.App;
using Java.Lang;
using WelveVo.Helpers;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Droid
{
    /// <summary>
    /// Pager for the work order tabs: details, assets, resources, parts, miscellaneous costs and
    /// custom fields, in that order. The tasks have a screen of their own (WOTaskActivity), so
    /// they are not a page here. nOfTabs decides how many of the pages are shown.
    /// </summary>
    public class WOPagesAdapter : FragmentStatePagerAdapter
    {
        int nOfTabs;
        public WorkOrderVM workOrderVM;
        /// <summary>
        /// Statuses compared in lower case; a work order whose status is "close" or "cancel" opens
        /// read-only in every tab, the same rule WODetailFragment uses to lock the order.
        /// </summary>
        string[] disableStatusList = new string[] { "close", "cancel" };
        bool canEdit = true, isUserAllowed;

        public WOPagesAdapter(FragmentManager fm, int nOfTabs, WorkOrderVM _workOrderVM, bool isUserAllowed) : base(fm)
        {
            this.nOfTabs = nOfTabs;
            this.isUserAllowed = isUserAllowed;
            workOrderVM = _workOrderVM;
            canEdit = CanEdit(workOrderVM);
        }

        public override int Count => nOfTabs;

        bool CanEdit(WorkOrderVM wo) => !disableStatusList.Contains((wo?.WOStatus ?? string.Empty).ToLower());

        /// <summary>
        /// Called for each live page after NotifyDataSetChanged. Known pages take the current work
        /// order and edit flag in place and keep their position; anything else returns
        /// PositionNone so the pager rebuilds it.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object @object)
        {
            try
            {
                if (@object is WOInfoFragment info) info.UpdateWO(workOrderVM, canEdit);
                else if (@object is WOAssetFragment asset) asset.UpdateWO(workOrderVM, canEdit);
                else if (@object is WOResourceFragment resource) resource.UpdateWOResource(workOrderVM, canEdit);
                else if (@object is WOPartFragment part) part.UpdateWO(workOrderVM, canEdit);
                else if (@object is WOMiscellaneousFragment misc) misc.UpdateWO(workOrderVM, canEdit);
                else if (@object is WOUDFFragment udf) udf.UpdateWO(workOrderVM, canEdit);
                else return PositionNone;
            }
            catch (System.Exception ex)
            {
                // A page that fails to refresh is recreated from GetItem rather than left stale.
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
                    return new WOInfoFragment(workOrderVM, canEdit, isUserAllowed);
                case 1:
                    return new WOAssetFragment(workOrderVM, canEdit, isUserAllowed);
                case 2:
                    return new WOResourceFragment(workOrderVM, canEdit, isUserAllowed);
                case 3:
                    return new WOPartFragment(workOrderVM, canEdit, isUserAllowed);
                case 4:
                    return new WOMiscellaneousFragment(workOrderVM, canEdit, isUserAllowed);
                case 5:
                    return new WOUDFFragment(workOrderVM, canEdit, isUserAllowed);
                // Positions past the last page fall back to the details page.
                default:
                    return new WOInfoFragment(workOrderVM, canEdit, isUserAllowed);
            }
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "BtnDetails"));
                case 1:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "TitleAssets"));
                case 2:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "TitleResources"));
                case 3:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "TitleParts"));
                case 4:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "TitleMiscellaneous"));
                case 5:
                    return new Java.Lang.String(QuarevikAMCaption.Get("Common", "TtleUDF"));
                default:
                    return new Java.Lang.String("");
            }
        }

        /// <summary>
        /// Replaces the work order and works out the edit flag again before notifying, so
        /// GetItemPosition pushes both into the live pages.
        /// </summary>
        internal void UpdateWO(WorkOrderVM wo)
        {
            workOrderVM = wo;
            canEdit = CanEdit(workOrderVM);
            NotifyDataSetChanged();
        }
    }
}
