/*
 * A screen for choosing non-stock parts. It loads the part list through LookupService and shows it
 * in a RecyclerView, where a tap toggles the part's ID in the adapter's selectedId. A search box
 * filters the parts by name. OnCreate builds the views first and then awaits GetData, which
 * creates the adapter on the first load and reuses it on later loads. The Done button sends the
 * chosen IDs as JSON to SelectedNonStockActivity with ForwardResult and then closes this screen.
 * The add button opens AddNonStockPartActivity, and a successful return from it reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Portrait orientation is fixed. Listing Orientation in ConfigurationChanges means an
    /// orientation change does not recreate the activity, so the loaded list and the selection are
    /// kept.
    /// </summary>
    [Activity(Label = "NonStockListActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class NonStockListActivity : AppCompatActivity
    {
        #region Variables
        private Android.Support.V7.Widget.SearchView searchView;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private TextView btnDone;

        LookupService lookupService;
        /// <summary>
        /// The full list from the last load. nonStockPartsDisplayList is what the adapter shows:
        /// either this same list or a filtered copy from the search.
        /// </summary>
        public List<NonStockPartVM> nonStockPartsList = new List<NonStockPartVM>();
        List<NonStockPartVM> nonStockPartsDisplayList = new List<NonStockPartVM>();
        NonStockPartsAdapter adapter;
        RecyclerView recyclerView;
        LinearLayoutManager mLayoutManager;
        Android.Support.Design.Widget.FloatingActionButton fabNSPartAdd;
        /// <summary>
        /// Read from the starting intent, with 0 when absent, and only passed on to
        /// SelectedNonStockActivity.
        /// </summary>
        int entityId;
        #endregion

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // The dark action bar theme is applied only on API 21 and above. It is set before
                // SetContentView, so the layout is inflated with it.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                {
                    SetTheme(Resource.Style.AppTheme_DarkActionBar);
                }

                SetContentView(Resource.Layout.activity_NonStockList);
                lookupService = LookupService.Instance;
                entityId = Intent.GetIntExtra("entityId", 0);
                InitViews();
                // InitViews has to run first, because GetData builds the adapter on the
                // recyclerView that InitViews looks up.
                await GetData();
            }
            catch (Exception ex)
            {
                var statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"),null,null);
            }
        }

        private void InitViews()
        {
            try
            {
                searchView = FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.nonstock_list_search);
                searchView.DispatchSetActivated(true);
                // Expanding the search view keeps its text field open without a tap on the icon.
                // Clearing focus stops the keyboard from opening when the screen starts.
                searchView.OnActionViewExpanded();
                searchView.ClearFocus();
                searchView.QueryHint = QuarevikAMCaption.Get("WarehouseInventory", "LblSearchParts");


                searchView.QueryTextSubmit += async (s, e) =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(e.Query))
                        {
                            // Matching ignores case and can hit any part of the name, so "bolt"
                            // finds "Hex Bolt M8". Filtering happens only on submit, and an empty
                            // submit changes nothing.
                            nonStockPartsDisplayList = nonStockPartsList.Where(q => { return q.PartName.ToLower().Contains(e.Query.ToLower()); }).ToList();
                            if (nonStockPartsDisplayList != null)
                            {
                                adapter.UpdateList(nonStockPartsDisplayList);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                searchView.QueryTextChange += (s, e) =>
                {
                    // Clearing the query restores the full list, while other typed text waits for
                    // submit. The adapter check covers text changes that arrive before GetData has
                    // created the adapter.
                    if (string.IsNullOrEmpty(e.NewText) && adapter != null)
                    {
                        nonStockPartsDisplayList = nonStockPartsList;
                        adapter.UpdateList(nonStockPartsDisplayList);
                    }
                };

                collapsingToolbarLayout = FindViewById<CollapsingToolbarLayout>(Resource.Id.toolbar_layout);
                appBarLayout = FindViewById<AppBarLayout>(Resource.Id.appbar);
                Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.nonstocklist_toolbar);
                toolbar.Title = string.Empty;
                CustomColor.SetToolbarBgColor(this, Resource.Color.fab1, toolbar);
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.Title = QuarevikAMCaption.Get("Common", "TitleAddNSParts");
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.ExpandedAppbar);


                SetSupportActionBar(toolbar);

                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }

                toolbar.NavigationClick += (object sender, Android.Support.V7.Widget.Toolbar.NavigationClickEventArgs e) =>
                {
                    // The up arrow closes the screen without passing on any selection.
                    this.Finish();
                };

                recyclerView = FindViewById<RecyclerView>(Resource.Id.NonstockRecyclerview);
                (recyclerView.GetItemAnimator() as SimpleItemAnimator).SupportsChangeAnimations = true;

                fabNSPartAdd = FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.NSPartAdd);
                fabNSPartAdd.SetImageDrawable(new FontDrawable(this, QuarevikFont.Quarevik_Plus, Android.Graphics.Color.White, 15));
                // Adding a part is hidden while the app is offline.
                fabNSPartAdd.Visibility = Config.IS_OFFLINE? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
                fabNSPartAdd.Click += (object sender, EventArgs e) =>
                {
                    Android.Content.Intent i = new Android.Content.Intent(this, typeof(AddNonStockPartActivity));
                    // Request code 304 is matched in OnActivityResult to reload the list after a
                    // part is added.
                    StartActivityForResult(i, 304);
                };

                btnDone = FindViewById<TextView>(Resource.Id.tvNonStockDone);
                btnDone.Click += (object sender, EventArgs e) =>
                {
                    // At least one part must be selected. Otherwise a short toast asks for an item
                    // and the screen stays open.
                    if (adapter != null && adapter.selectedId.Count > 0)
                    {
                        Android.Content.Intent i = new Android.Content.Intent(this, typeof(SelectedNonStockActivity));
                        i.PutExtra("selectedIDs", Newtonsoft.Json.JsonConvert.SerializeObject(adapter.selectedId));
                        i.PutExtra("entityId", entityId);
                        // ForwardResult hands this activity's result target to
                        // SelectedNonStockActivity, so its result reaches the activity that opened
                        // this list. That is why this screen finishes straight after starting it.
                        i.AddFlags(Android.Content.ActivityFlags.ForwardResult);
                        StartActivity(i);
                        this.Finish();
                    }
                    else
                        Toast.MakeText(this, QuarevikAMCaption.Get("WarehouseInventory", "MsgItemRequired"), ToastLength.Short).Show();
                };

                SetCollapsingToolbarTitle();
            }
            catch (Exception ex)
            {
                var statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"),null,null);
            }
        }

        public async Task GetData()
        {
            try
            {
                // The dialog is dismissed with its own handle on success, and through
                // ProgressBarLoader.progress on failure, so it closes whether or not the load
                // throws.
                var progress = ProgressBarLoader.show(this, "Please wait...");
                await lookupService.FetchMasterLookups(false, new string[] { "NSParts" });
                var nsParts = await lookupService.GetNSPartsList();
                // Both fields point to the same new list, so a reload also drops any search filter
                // that was active.
                nonStockPartsDisplayList = nonStockPartsList = nsParts;
                SetListViewData();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception exceptionHandle)
            {
                ProgressBarLoader.Dismiss(ProgressBarLoader.progress);
                var statusMessage = QuarevikAMExceptionHelper.Handle(exceptionHandle);
                DialogAlert.Show(this, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"),null,null);
            }
        }

        private void SetListViewData()
        {
            try
            {
                // Setup runs once, on the first load. Later loads only hand the new list to the
                // existing adapter, which keeps the ItemClick handler from being attached twice.
                if (adapter == null)
                {
                    // HasFixedSize tells RecyclerView that changes to its items do not change its
                    // own size, so it can skip a full relayout.
                    recyclerView.HasFixedSize = true;
                    mLayoutManager = new LinearLayoutManager(this);
                    recyclerView.SetLayoutManager(mLayoutManager);
                    DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical);
                    dividerItemDecoration.SetDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.list_divider));
                    recyclerView.AddItemDecoration(dividerItemDecoration);
                    adapter = new NonStockPartsAdapter(this, nonStockPartsDisplayList);
                    recyclerView.SetAdapter(adapter);
                    // A tap toggles the part's ID in selectedId and redraws only that row. The
                    // position indexes nonStockPartsDisplayList, which must be the list the
                    // adapter shows; search and GetData always update both together. For example,
                    // with a filter showing 3 parts, tapping row 1 toggles the ID of the second
                    // filtered part.
                    adapter.ItemClick += (s, e) =>
                    {
                        var part = nonStockPartsDisplayList[e];
                        if (!adapter.selectedId.Contains(part.PartID))
                        {
                            adapter.selectedId.Add(part.PartID);
                        }
                        else
                            adapter.selectedId.Remove(part.PartID);
                        adapter.NotifyItemChanged(e);
                    };
                }
                else
                {
                    adapter.UpdateList(nonStockPartsDisplayList);
                }
            }
            catch (Exception ex)
            {
                var statusMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"),null,null);
            }
        }

        private void SetCollapsingToolbarTitle()
        {
            int scrollRange = -1;
            appBarLayout.OffsetChanged += (object sender, Android.Support.Design.Widget.AppBarLayout.OffsetChangedEventArgs args) =>
            {
                if (scrollRange == -1)
                {
                    scrollRange = appBarLayout.TotalScrollRange;
                }
                int actVerticalOffset = Math.Abs(args.VerticalOffset);

                var totalScrollRange = appBarLayout.TotalScrollRange;

                // The search box is shown only when the app bar is fully expanded, at offset 0.
                // Any collapse, even by one pixel, makes it Invisible, which keeps its space in
                // the layout.
                if (Math.Abs(args.VerticalOffset) == 0)
                {
                    searchView.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    searchView.Visibility = Android.Views.ViewStates.Invisible;
                }
            };
        }
        protected async override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Only a successful return with request code 304, from the add-part screen, is
                // handled. The cached NSParts lookup in Config is cleared and GetData runs again,
                // which swaps the new list into the existing adapter.
                if (resultCode == Result.Ok)
                {
                    switch (requestCode)
                    {
                        case 304:
                            Config.MasterLookups.NSParts = null;
                            await GetData();
                            break;
                    }
                }
            }
            catch (Exception exceptionHandle)
            {
                var statusMessage = QuarevikAMExceptionHelper.Handle(exceptionHandle);
                DialogAlert.Show(this, statusMessage, QuarevikAMCaption.Get("Common", "TitleError"),null,null);
            }
        }
    }

}
