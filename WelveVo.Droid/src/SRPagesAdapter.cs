/*
 * Supplies the tab pages of a service request screen to a ViewPager, creating one fragment per
 * position from a shared ServiceRequestVM. Editing is allowed unless the request's status is
 * "close" or "cancel", checked without regard to case. UpdateModel swaps in a new model and calls
 * NotifyDataSetChanged. The pager then calls GetItemPosition for each live fragment, and the
 * adapter pushes the new model into that fragment in place instead of recreating it.
 */
using System.Linq;
using Android.Support.V4.App;
using Android.Support.V4.View;
using WelveVo.Helpers;
using WelveVo.Models.ServiceRequest;
using DroidFragment = Android.Support.V4.App.Fragment;
using DroidFragmentManager = Android.Support.V4.App.FragmentManager;
using DroidFragmentStatePagerAdapter = Android.Support.V4.App.FragmentStatePagerAdapter;
using Java.Lang;

namespace WelveVo.Droid
{
	public class SRPagesAdapter : DroidFragmentStatePagerAdapter
    {
        /// <summary>
        /// Page count reported to the pager. GetItem only has distinct pages for 0 to 5, so any
        /// higher positions repeat the UDF page.
        /// </summary>
        int nOfTabs;
        public ServiceRequestVM serviceRequestVM;
        /// <summary>
        /// Matched against the whole lowercased status, so "Close" disables editing but "Closed"
        /// does not.
        /// </summary>
        string[] disableStatusList = new string[] { "close", "cancel" };
        bool canEdit = true, isUserAllowed;

        public SRPagesAdapter(DroidFragmentManager fm, ServiceRequestVM _serviceRequestVM, int nOfTabs, bool isUserAllowed) : base(fm)
        {
            this.isUserAllowed = isUserAllowed;
            this.nOfTabs = nOfTabs;
            this.serviceRequestVM = _serviceRequestVM;
            // SRStatus must be non-null here, as calling ToLower on null throws.
            canEdit = !disableStatusList.Contains(serviceRequestVM.SRStatus.ToLower());
        }

        public override int Count
        {
            get
            {
                return nOfTabs;
            }
        }

        /// <summary>
        /// Known fragment types receive the current model and editability and keep their position,
        /// because the base implementation reports the page unchanged. Any other object returns
        /// PositionNone, so the pager destroys it and asks GetItem for a new page.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object @object)
        {
            if (@object is SRUDFFragment)
            {
                var fragment = @object as SRUDFFragment;
                fragment?.UpdateSR(serviceRequestVM, canEdit);
            }
            else if(@object is SRWOInfoFragment)
            {
                var fragment = @object as SRWOInfoFragment;
                // This fragment's UpdateSR takes only the model, matching its constructor, which
                // has no edit flags.
                fragment?.UpdateSR(serviceRequestVM);
            }
            else if (@object is SRCustomerFragment)
            {
                var fragment = @object as SRCustomerFragment;
                fragment?.UpdateSR(serviceRequestVM, canEdit);
            }
            else if (@object is SRResourceFragment)
            {
                var fragment = @object as SRResourceFragment;
                fragment?.UpdateSR(serviceRequestVM, canEdit);
            }
            else if (@object is SRLinkedSRFragment)
            {
                var fragment = @object as SRLinkedSRFragment;
                fragment?.UpdateSR(serviceRequestVM, canEdit);
            }
            else if (@object is SRInfoFragment)
            {
                var fragment = @object as SRInfoFragment;
                fragment?.UpdateSR(serviceRequestVM, canEdit);
            }
            else return PagerAdapter.PositionNone;

            return base.GetItemPosition(@object);
        }

        /// <summary>
        /// Each call builds a new fragment; the order here must match the titles in
        /// GetPageTitleFormatted.
        /// </summary>
        public override DroidFragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new SRInfoFragment(serviceRequestVM, canEdit, isUserAllowed);
                case 1:
                    return new SRWOInfoFragment(serviceRequestVM);
                case 2:
                    return new SRCustomerFragment(serviceRequestVM, canEdit, isUserAllowed);
                case 3:
                    return new SRResourceFragment(serviceRequestVM, canEdit, isUserAllowed);
                case 4:
                    return new SRLinkedSRFragment(serviceRequestVM, canEdit, isUserAllowed);
                case 5:
                    return new SRUDFFragment(serviceRequestVM, canEdit, isUserAllowed);
                default:
                    return new SRUDFFragment(serviceRequestVM, canEdit, isUserAllowed);
            }
        }


        /// <summary>
        /// Titles are Java.Lang.String values, since this file imports Java.Lang and not System.
        /// Most come from QuarevikAMCaption by module and key.
        /// </summary>
        public override ICharSequence GetPageTitleFormatted(int position)
        {
            switch (position)
            {
                case 0:
                    return new String(QuarevikAMCaption.Get("Common", "BtnDetails"));
                case 1:
                    return new String(QuarevikAMCaption.Get("Common", "LblWorkOrder"));
                case 2:
                    return new String(QuarevikAMCaption.Get("ServiceRequest", "TitleSRWCustomer"));
                case 3:
                    return new String(QuarevikAMCaption.Get("Common", "TitleResources"));
                case 4:
                    return new String("Linked SRs");
                case 5:
                    return new String(QuarevikAMCaption.Get("Common", "TtleUDF"));
                default:
                    return new String("");
            }
        }

        /// <summary>
        /// Recomputes canEdit from the new status before notifying, so the GetItemPosition pass
        /// that follows hands fragments the updated flag.
        /// </summary>
        internal void UpdateModel(ServiceRequestVM serviceRequest)
        {
            serviceRequestVM = serviceRequest;
            canEdit = !disableStatusList.Contains(serviceRequestVM.SRStatus.ToLower());
            this.NotifyDataSetChanged();
        }
    }
}
