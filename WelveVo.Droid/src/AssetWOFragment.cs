/*
 * Lists the work orders attached to an asset, an inspection or a condition assessment, and opens a
 * work order's detail screen when one is tapped. Only one source is used, checked in a fixed
 * order: asset first, then inspection, then assessment. OnCreateView checks the view permission
 * for that source once, then SetWorkOrderList builds woList. The first non-empty list creates the
 * adapter and wires its clicks, and later lists are pushed into the same adapter. The Update
 * methods swap in a new source object and rebuild the list, but only while a view exists and
 * permission was granted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Droid
{
    public class AssetWOFragment : Android.Support.V4.App.Fragment
    {
        private LinearLayoutManager mLayoutManager;
        AssetVM asset;
        InspectionVM inspection;
        ConditionAssessmentVM assessment;
        /// <summary>
        /// Used as the back-stack entry name when a work order detail screen is opened from here.
        /// </summary>
        string tag = string.Empty;
        RecyclerView recyclerView;
        List<WorkOrderListVM> woList = new List<WorkOrderListVM>();
        WorkOrderListAdapter workOrderListAdapter;
        /// <summary>
        /// Set only in OnCreateView. It stays false when none of the three sources is present, and
        /// no Update method checks it again.
        /// </summary>
        bool isUserAllowedWO;
        bool canEdit = true;
        TextView emptyView;
        ProgressBar progressBar;

        public AssetWOFragment()
        {
        }

        public AssetWOFragment(AssetVM asset, string tag, InspectionVM inspection, ConditionAssessmentVM assessment, bool canEdit)
        {
            this.tag = tag;
            this.canEdit = canEdit;
            this.asset = asset;
            this.inspection = inspection;
            this.assessment = assessment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.AssetWOFragment, container, false);
            try
            {
                emptyView = view.FindViewById<TextView>(Resource.Id.empty_view);
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressbar_woList);
                SetRecyclerView(view);
                // When an asset is present, only the "WorkOrder" permission is checked, even if an
                // inspection or assessment is also held.
                if (asset != null)
                {
                    isUserAllowedWO = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW);
                }
                else if (inspection != null)
                {
                    isUserAllowedWO = QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_VIEW);
                }
                else if (assessment != null)
                {
                    isUserAllowedWO = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW);
                }

                if (isUserAllowedWO)
                {
                    // SetWorkOrderList wires the clicks through InitClicks when it creates the adapter.
                    SetWorkOrderList();
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        void SetRecyclerView(View view)
        {
            this.recyclerView = view.FindViewById<RecyclerView>(Resource.Id.wolistrecyclerview);
            ((SimpleItemAnimator)this.recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
            // Lets RecyclerView skip a new layout pass when items change, because its own size
            // does not depend on its contents.
            this.recyclerView.HasFixedSize = true;
            mLayoutManager = new LinearLayoutManager(Activity);
            this.recyclerView.SetLayoutManager(mLayoutManager);
            DividerItemDecoration divider = new DividerItemDecoration(recyclerView.Context,
                       DividerItemDecoration.Vertical);
            divider.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.line_divider));
            recyclerView.AddItemDecoration(divider);
        }

        internal void UpdateInspection(InspectionVM inspectionVM, bool canEdit)
        {
            try
            {
                if (View != null)
                {
                    // The click handlers read canEdit when a tap happens, so the new value applies
                    // without wiring the clicks again.
                    this.canEdit = canEdit;
                    this.inspection = inspectionVM;
                    if (isUserAllowedWO) SetWorkOrderList();
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        internal void UpdateAssessment(ConditionAssessmentVM assessmentVM)
        {
            try
            {
                if (View != null)
                {
                    this.assessment = assessmentVM;
                    // Unlike the other Update methods, this one also checks recyclerView before
                    // rebuilding.
                    if (this.recyclerView != null && isUserAllowedWO) SetWorkOrderList();
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        internal void UpdateAsset(AssetVM asset)
        {
            try
            {
                if (View != null)
                {
                    this.asset = asset;
                    if (isUserAllowedWO) SetWorkOrderList();
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetWorkOrderList()
        {
            // Because the source order is fixed, a fragment that holds an asset ignores a new
            // inspection or assessment passed to UpdateInspection or UpdateAssessment for the list
            // it shows.
            if (asset != null)
            {
                // Asset work orders are mapped to list rows, while inspections and assessments
                // already hold WorkOrderListVM items. A null collection becomes an empty list,
                // which shows the empty view.
                woList = asset.WorkOrders != null ? asset.WorkOrders.ToList().Select(a => AssetMapper.Map_WorkOrderListVM_AssetWOVM(a)).ToList() : new List<WorkOrderListVM>();
            }
            else if (inspection != null)
            {
                woList = inspection.WorkOrders != null ? inspection.WorkOrders.ToList() : new List<WorkOrderListVM>();
            }
            else if (assessment != null)
            {
                woList = assessment.WorkOrders != null ? assessment.WorkOrders.ToList() : new List<WorkOrderListVM>();
            }

            if (woList.Count > 0)
            {
                // The adapter and its click handlers are created only once. Rewiring on each
                // refresh would add duplicate handlers, and each tap would then navigate more than
                // once.
                if (this.recyclerView.GetAdapter() == null)
                {
                    workOrderListAdapter = new WorkOrderListAdapter(Activity, woList, false);
                    workOrderListAdapter.woFromAsset = true;
                    this.recyclerView.SetAdapter(workOrderListAdapter);
                    InitClicks();
                }
                else
                {
                    // On an empty list this branch is skipped, so the adapter keeps its old rows
                    // while the list is hidden.
                    workOrderListAdapter.UpdateList(woList);
                }
                this.recyclerView.Visibility = ViewStates.Visible;
                emptyView.Visibility = ViewStates.Gone;
            }
            else
            {
                this.recyclerView.Visibility = ViewStates.Gone;
                emptyView.Visibility = ViewStates.Visible;
            }
        }

        void InitClicks()
        {
            try
            {
                if (workOrderListAdapter != null)
                {
                    // Both events pass the tapped position, and both lead to the same navigation
                    // when editing is allowed.
                    workOrderListAdapter.woClick += (sender, e) =>
                    {
                        if (canEdit == true)
                            WODetailNavigation(e);
                    };
                    workOrderListAdapter.ItemClick += (sender, e) =>
                    {
                        if (canEdit == true)
                            WODetailNavigation(e);
                    };
                }
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void WODetailNavigation(int position)
        {
            try
            {
                // The position indexes woList, which is replaced on every rebuild and is the same
                // list last given to the adapter, so positions match the rows on screen.
                Android.Support.V4.App.Fragment fragment = new WODetailFragment(woList[position].WOID);
                // Adding the entry to the back stack before replacing mainContent lets the back
                // button return to the screen that hosts this list.
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack(tag).Replace(Resource.Id.mainContent, fragment, "WorkOrderDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                var msgError = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msgError, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
