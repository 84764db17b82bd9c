/*
 * Lists the inspections recorded for one asset and lets the user filter them by period. When the
 * view is created, the views and RecyclerView are set up and a popup with three period captions is
 * attached to the filter label. If an asset was given and the user may view inspections, the
 * asset's inspections are then mapped into allInspectionList. LoadAssetInspections filters that
 * full list into inspectionList by period, sorts it newest first and hands it to a single adapter,
 * which is created on the first load and updated afterwards. Tapping a row opens
 * InspectionDetailFragment for that inspection, and UpdateAsset reruns the whole load with a new
 * asset.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Inspection;
using Android.Support.V4.Content;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    public class AssetInspectionFragment : Android.Support.V4.App.Fragment
    {
        #region Objects and Variable Declaration
        /// <summary>
        /// The adapter attached to the RecyclerView. It is created once by the first
        /// LoadAssetInspections call and reused afterwards.
        /// </summary>
        InspectionListAdapter inspectionListAdapter;
        /// <summary>
        /// Remembers which adapter already has the row-click handler; the check in
        /// SetAssetInspectionList compares against it.
        /// </summary>
        InspectionListAdapter subscribedAdapter;
        TextView emptyView;
        ProgressBar progressBar;
        RecyclerView recyclerView;
        RecyclerView.LayoutManager mLayoutManager;
        TextView txt_Filter;
        /// <summary>
        /// Set only when an asset was supplied and the user has the Inspection view right. While it
        /// is false nothing is loaded, and later UpdateAsset calls load nothing either.
        /// </summary>
        bool isUserAllowedWO;
        /// <summary>
        /// The filtered, sorted list currently shown. Row positions from the adapter index into
        /// this list, not into allInspectionList.
        /// </summary>
        List<InspectionListVM> inspectionList = new List<InspectionListVM>();
        /// <summary>
        /// Every inspection of the asset, unfiltered; each period filter starts again from this
        /// list.
        /// </summary>
        List<InspectionListVM> allInspectionList = new List<InspectionListVM>();
        private AssetVM asset;
        /// <summary>
        /// Captions are looked up once, when the fragment is constructed. Their order (MTD, LTD,
        /// YTD) is the order of the popup items.
        /// </summary>
        string[] historyFilterOptions =
        {
            QuarevikAMCaption.Get("AssetInventory", "LblMTD"),
            QuarevikAMCaption.Get("AssetInventory", "LblLTD") ,
            QuarevikAMCaption.Get("AssetInventory", "LblYTD"),
        };
        #endregion

        #region Constructor
        /// <summary>
        /// As with the GIS fragment, the system restores it through the parameterless constructor,
        /// without the asset, so nothing is loaded then.
        /// </summary>
        public AssetInspectionFragment()
        {
        }

        public AssetInspectionFragment(AssetVM asset)
        {
            this.asset = asset;
        }
        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                View view = inflater.Inflate(Resource.Layout.fragment_asset_inspection_list, container, false);
                // The views are found first because PopupMenu and the load both use txt_Filter,
                // the RecyclerView and the empty view.
                InItViews(view);
                SetRecyclerView(view);
                PopupMenu(view);
                if (asset != null)
                {
                    isUserAllowedWO = QuarevikAMPermission.IsUserAllowed("Inspection",Config.ACTION_VIEW);
                }
                if (isUserAllowedWO)
                {
                    SetAssetInspectionList();
                }
                return view;

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                // On any failure the fragment returns no view after showing the error.
                return null;
            }
        }


        private void PopupMenu(View view)
        {
            try
            {
                var popup = new Android.Support.V7.Widget.PopupMenu(Activity, txt_Filter);
                foreach (string item in historyFilterOptions)
                {
                    popup.Menu.Add(item);
                }
                // The tapped item's title text selects the case. A title matching none of the
                // three leaves both the list and the label unchanged.
                popup.MenuItemClick += (sender, e) =>
                {
                    var type = e.Item.TitleFormatted.ToString();
                    switch (type)
                    {
                        case "MTD":
                            LoadAssetInspections(QuarevikAMCaption.Get("AssetInventory", "LblMTD"));
                            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblMTD");
                            break;
                        case "LTD":
                            // LoadAssetInspections keeps every inspection for "LTD" and also for
                            // any duration value it does not recognise.
                            LoadAssetInspections("LTD");
                            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblLTD");
                            break;
                        case "YTD":
                            LoadAssetInspections(QuarevikAMCaption.Get("AssetInventory", "LblYTD"));
                            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblYTD");
                            break;
                    }
                };

                // The popup is built once per view and only shown on tap, so its items and handler
                // are set up a single time.
                txt_Filter.Click += (sender, e) =>
                {
                    popup.Show();
                };
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message,QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }

        }

        private void SetAssetInspectionList()
        {
            if (asset != null)
            {
                // Rebuilt from the asset on each call, so a later UpdateAsset replaces the list
                // instead of adding to it.
                allInspectionList = asset.Inspections.ToList().Select(a => InspectionMapper.Map_InspectionListVM_AssetInspectionVM(a)).ToList();
            }
            // Every load resets the label to the MTD caption and shows that period, whatever was
            // chosen before.
            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblMTD");
            LoadAssetInspections(QuarevikAMCaption.Get("AssetInventory", "LblMTD"));

            // Subscribes once per adapter instance, so repeated calls such as UpdateAsset do not
            // add further handlers.
            if (inspectionListAdapter != subscribedAdapter)
            {
                inspectionListAdapter.ItemClick += (sender, e) =>
                {
                    InspectionDetailNavigation(e);
                };
                subscribedAdapter = inspectionListAdapter;
            }

        }

        internal void UpdateAsset(AssetVM asset)
        {
            try{
                if (View != null)
                {
                    this.asset = asset;
                    if (isUserAllowedWO)
                    {
                        SetAssetInspectionList();
                    }
                }

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void InspectionDetailNavigation(int e)
        {
            try
            {
                // e is the tapped row's position in the filtered inspectionList.
                var fragment = new InspectionDetailFragment(inspectionList[e].InspectionID);

                // The transaction goes on the back stack, so pressing back restores the previous
                // content of fragment_mainContainer.
                Activity.SupportFragmentManager
                .BeginTransaction()
                .AddToBackStack("AssetDetailFragment")
                .Replace(Resource.Id.fragment_mainContainer, fragment, "InspectionDetailFragment")
                .Commit();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void InItViews(View view)
        {
            try
            {
                txt_Filter = view.FindViewById<TextView>(Resource.Id.txt_Filter);
                emptyView = view.FindViewById<TextView>(Resource.Id.empty_view);
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void SetRecyclerView(View view)
        {
            try
            {

                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
                // The cast relies on the RecyclerView's item animator being a SimpleItemAnimator,
                // which the default animator is.
                var animator = recyclerView.GetItemAnimator();
                ((SimpleItemAnimator)animator).SupportsChangeAnimations = true;
                // Tells the RecyclerView that its own size does not change with the number of
                // rows, so list changes need no relayout of the view itself.
                recyclerView.HasFixedSize = true;
                mLayoutManager = new LinearLayoutManager(Activity);
                recyclerView.SetLayoutManager(mLayoutManager);
                //DividerItemDecoration
                DividerItemDecoration col_divider = new DividerItemDecoration(recyclerView.Context, LinearLayoutManager.Vertical);
                col_divider.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.item_divider));
                recyclerView.AddItemDecoration(col_divider);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void LoadAssetInspections(string duration)
        {
            try
            {
                // Config.LocalTime is the reference "now", and both period bounds are compared on
                // the date part only.
                DateTime _date = Config.LocalTime;
                switch (duration)
                {
                    case "MTD":
                        DateTime currentMonth = new DateTime(_date.Year, _date.Month, 1);
                        // Example: with a local time of 15 March, MTD keeps inspections dated 1 to
                        // 15 March inclusive; later or undated ones are dropped.
                        inspectionList = allInspectionList.Where(e => e.InspectionDate != null
                                                        && e.InspectionDate.Value.Date >= currentMonth.Date
                                                        && e.InspectionDate.Value.Date <= _date.Date).ToList();
                        break;
                    case "YTD":
                        // YTD runs from 1 January of the current year to today and likewise drops
                        // undated and future-dated inspections.
                        DateTime currentYear = new DateTime(_date.Year, 1, 1);
                        inspectionList = allInspectionList.Where(e => e.InspectionDate != null
                                                              && e.InspectionDate.Value.Date >= currentYear.Date
                                                                  && e.InspectionDate.Value.Date <= _date.Date).ToList();
                        break;
                    // LTD keeps everything, including inspections without a date.
                    case "LTD":
                        inspectionList = allInspectionList.ToList();
                        break;
                    default:
                        inspectionList = allInspectionList.ToList();
                        break;
                }
                // Descending order puts the newest first; inspections with no date compare lowest
                // and so come last.
                inspectionList = inspectionList
                     .OrderByDescending(i => i.InspectionDate).ToList();


                // Only the first load creates and attaches an adapter; later loads pass the new
                // list to the existing one.
                if (recyclerView.GetAdapter() != null)
                {
                    inspectionListAdapter.UpdateList(inspectionList);
                }
                else
                {
                    inspectionListAdapter = new InspectionListAdapter(Activity, inspectionList, false);
                    recyclerView.SetAdapter(inspectionListAdapter);
                    // Set only when the adapter is created, so it stays set through every later
                    // update.
                    inspectionListAdapter.inspectionFromAsset = true;
                }

                // An empty result hides the list and shows the empty view; otherwise the reverse.
                if (inspectionList.Count > 0)
                {
                    recyclerView.Visibility = Android.Views.ViewStates.Visible;
                    emptyView.Visibility = Android.Views.ViewStates.Gone;
                }
                else
                {
                    recyclerView.Visibility = Android.Views.ViewStates.Gone;
                    emptyView.Visibility = Android.Views.ViewStates.Visible;
                }

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message,QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
