/*
 * Shows an asset's condition assessments in a RecyclerView and lets the user narrow them to the
 * current month so far, the current year so far, or all of them, through a popup anchored on the
 * filter label. OnCreateView finds the views, sets up the RecyclerView and builds the menu before
 * loading data, because loading needs the RecyclerView and the menu needs the label. The asset's
 * assessments are mapped into allCAList, then filtered and sorted into caList, which the adapter
 * shows and the click handlers index by position. Data loads only when an asset is present and the
 * user may view assessments, and UpdateAsset repeats the load for a new asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.ConditionAssessment;

namespace WelveVo.Droid.Fragments.AssetInventory.AssetDetailPages
{
    public class AssetCAFragment : Android.Support.V4.App.Fragment
    {
        CAListAdapter caListAdapter;
        /// <summary>
        /// The filtered, date-sorted list the adapter shows; positions from adapter clicks index
        /// into it.
        /// </summary>
        List<CAListVM> caList = new List<CAListVM>();
        /// <summary>
        /// Every assessment of the current asset; SetAssetCAList rebuilds it, and filtering never
        /// changes it.
        /// </summary>
        List<CAListVM> allCAList = new List<CAListVM>();
        /// <summary>
        /// Stays false when no asset was given, so the list is then never loaded.
        /// </summary>
        bool isUserAllowedCA = false;
        AssetVM asset;

        TextView emptyView;
        ProgressBar progressBar;

        RecyclerView recyclerView;
        LinearLayoutManager mLayoutManager;
        TextView txt_Filter;

        /// <summary>
        /// The menu titles come from captions, and the handler below maps the picked title to its
        /// position here, in the order MTD, LTD, YTD.
        /// </summary>
        string[] historyFilterOptions = { QuarevikAMCaption.Get("AssetInventory","LblMTD"), QuarevikAMCaption.Get("AssetInventory", "LblLTD"), QuarevikAMCaption.Get("AssetInventory", "LblYTD") };

        /// <summary>
        /// Android uses this when it recreates the fragment; asset is then null and no assessments
        /// load.
        /// </summary>
        public AssetCAFragment()
        {
        }

        public AssetCAFragment(AssetVM asset)
        {
            this.asset = asset;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            try
            {
                // Use this to return your custom view for this Fragment
                var view = inflater.Inflate(Resource.Layout.CAListTab, container, false);
                // These three calls must come before SetAssetCAList: the popup anchors on
                // txt_Filter from InItViews, and loading reads recyclerView from SetRecyclerView.
                InItViews(view);
                SetRecyclerView(view);
                PopupMenu(view);
                if (asset != null)
                {
                    isUserAllowedCA = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_VIEW);
                }
                if (isUserAllowedCA)
                {
                    SetAssetCAList();
                }
                return view;
            }
            catch (System.Exception ex)
            {
                // On failure the error is shown and null is returned, so the fragment has no view.
                var _error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, _error, QuarevikAMCaption.Get("Common", "TitleError"));
                return null;
            }
        }
        private void PopupMenu(View view)
        {
            try
            {
              
                Android.Support.V7.Widget.PopupMenu popup = new Android.Support.V7.Widget.PopupMenu(this.Activity, txt_Filter);
                foreach (var item in historyFilterOptions)
                {
                    popup.Menu.Add(item);
                }
                popup.MenuItemClick += (sender1, arg1) =>
                {
                    // A title that matches no option gives -1 and falls to default, which leaves
                    // the list unchanged.
                    switch (Array.IndexOf(historyFilterOptions, arg1.Item.TitleFormatted.ToString()))
                    {

                        case 0:
                            LoadAssetCA("MTD");
                            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblMTD");
                            break;
                        case 1:
                            LoadAssetCA("LTD");
                            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblLTD");
                            break;
                        case 2:
                            LoadAssetCA("YTD");
                            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblYTD");
                            break;
                        default:
                            break;

                    }
                };

                // Each tap on the filter label reopens the popup built once here.
                txt_Filter.Click += (s, a) =>
                {
                    popup.Show();
                };
            }
            catch (Exception ex)
            {
                var _error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, _error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetAssetCAList()
        {
            // When the asset has no assessments, allCAList is cleared.
            if (asset != null && asset.ConditionAssessments.ToList().Count() > 0)
            {
                allCAList = asset.ConditionAssessments.ToList().Select(a => Mappers.ConditionAssessmentMapper.Map_CAListVM_AssetCAVM(a)).ToList();
            }
            else
            {
                allCAList = new List<CAListVM>();
            }
            // Every reload resets the filter to the current month, even if another option was
            // picked before.
            txt_Filter.Text = QuarevikAMCaption.Get("AssetInventory", "LblMTD");
            LoadAssetCA("MTD");

            // The adapter exists only after LoadAssetCA has run, so the handlers are attached
            // after it; removing each handler first stops repeated calls from attaching it twice.
            caListAdapter.caClick -= CaListAdapter_caClick;
            caListAdapter.caClick += CaListAdapter_caClick;

            caListAdapter.ItemClick -= CaListAdapter_ItemClick;
            caListAdapter.ItemClick += CaListAdapter_ItemClick;
        }

        /// <summary>
        /// e is the tapped row's position in caList.
        /// </summary>
        private void CaListAdapter_caClick(object sender, int e)
        {
            CADetailNavigation(e);
        }

        private void CaListAdapter_ItemClick(object sender, int e)
        {
            // Toggles the assessment id in the adapter's viewIds and rebinds only that row, so a
            // second tap on the same row undoes the first.
            if (caListAdapter.viewIds.Contains(caList[e].AssesmentID))
                caListAdapter.viewIds.Remove(caList[e].AssesmentID);
            else
                caListAdapter.viewIds.Add(caList[e].AssesmentID);
            caListAdapter.NotifyItemChanged(e);
        }

        internal void UpdateAsset(AssetVM asset)
        {
            try
            {
                // Before the view exists, the new asset is ignored and not stored.
                if (View != null)
                {
                    this.asset = asset;
                    // Skips the reload until a first load has created the adapter.
                    if (recyclerView.GetAdapter() != null && isUserAllowedCA)
                    {
                        SetAssetCAList();
                    }
                }
            }
            catch (System.Exception ex)
            {
                var _error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, _error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void CADetailNavigation(int position)
        {
            try
            {
                // position indexes caList as it is currently filtered, so it must come from the
                // adapter that shows that list.
                var _fragment = new CADetailFragment(caList[position].AssesmentID);
                // Replacing frame_container with the detail page and adding a back-stack entry
                // lets Back return here.
                Activity.SupportFragmentManager.BeginTransaction()
                    .AddToBackStack(nameof(AssetDetailFragment))
                    .Replace(Resource.Id.frame_container, _fragment, nameof(CADetailFragment))
                    .Commit();
            }
            catch (System.Exception ex)
            {
                var _error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, _error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InItViews(View view)
        {
            try
            {
                txt_Filter = view.FindViewById<TextView>(Resource.Id.txt_Filter);

                emptyView = view.FindViewById<TextView>(Resource.Id.emptyCAMessage);
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.CAprogress);
            }
            catch (System.Exception ex)
            {
                var _error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, _error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetRecyclerView(View view)
        {
            try
            {
                recyclerView = view.FindViewById<RecyclerView>(Resource.Id.CAlistRecyclerView);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                recyclerView.HasFixedSize = true;

                mLayoutManager = new LinearLayoutManager(Activity);

                recyclerView.SetLayoutManager(mLayoutManager);
                DividerItemDecoration itemDecorator = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                itemDecorator.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.defaultdivider));
                recyclerView.AddItemDecoration(itemDecorator);
            }
            catch (System.Exception ex)
            {
                var _error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, _error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// duration is matched against literal codes. Any unmatched value falls to the default
        /// and shows every assessment.
        /// </summary>
        private void LoadAssetCA(string duration)
        {
            try
            {

                // This local time serves as today; both ends of each range are compared by date
                // only, so the time of day does not matter.
                var date = Config.LocalTime;
                switch (duration)
                {
                    case "MTD":
                        var currentMonth = new DateTime(date.Year, date.Month, 1);
                        // Partway through a month, the range runs from day 1 of that month through
                        // today, both inclusive; assessments with no date or dated after today are
                        // left out.
                        caList = allCAList.Where(e => e.AssesmentDate.HasValue && (e.AssesmentDate.Value.Date >= currentMonth.Date) && (e.AssesmentDate.Value.Date <= date.Date)).ToList();
                        break;
                    case "YTD":
                        var currentYear = new DateTime(date.Year, 1, 1);
                        caList = allCAList.Where(e => e.AssesmentDate.HasValue && (e.AssesmentDate.Value.Date >= currentYear.Date) && (e.AssesmentDate.Value.Date <= date.Date)).ToList();
                        break;
                    case "LTD":
                        // Keeps every assessment, including undated ones and ones dated after
                        // today.
                        caList = allCAList.ToList();
                        break;
                    default:
                        caList = allCAList.ToList();
                        break;
                }

                // Sorting a nullable date in descending order puts undated assessments last.
                caList = caList.OrderByDescending(i => i.AssesmentDate).ToList();
                // The first call creates the adapter and attaches it; later calls only replace its
                // list.
                if (recyclerView.GetAdapter() != null)
                {
                    caListAdapter.UpdateList(caList);
                }
                else
                {
                    caListAdapter = new CAListAdapter(Activity, caList, false);
                    recyclerView.SetAdapter(caListAdapter);
                    caListAdapter.caFromAsset = true;
                }
                // An empty result hides the list and shows the empty message instead.
                if (caList.Count > 0)
                {
                    recyclerView.Visibility = ViewStates.Visible;
                    emptyView.Visibility = ViewStates.Gone;
                }
                else
                {
                    recyclerView.Visibility = ViewStates.Gone;
                    emptyView.Visibility = ViewStates.Visible;
                }
            }
            catch (System.Exception ex)
            {
                var _error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, _error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }

}
