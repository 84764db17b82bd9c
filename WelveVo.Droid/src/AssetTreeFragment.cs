/*
 * Shows the asset inventory's top level, either locations (loaded as categories) or classes as
 * picked by tab, and opens deeper screens from it. OnCreateView wires up the toolbar, search box,
 * tabs, list and add button. OnActivityCreated then loads the chosen level from
 * AssetInventoryService and builds the adapter, and later tab switches reload it through
 * ResetTreeFilters. Tapping a row opens AssetChildTreeFragment, a search opens AssetListFragment,
 * and a scanned code or a newly added asset opens AssetDetailFragment, each replacing frameContent
 * and going on the back stack. Scanning goes from the menu item to a camera permission request,
 * then the scanner, then a lookup by scan code.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelveVo.Services;
using WelveVo.Droid;
using System.Threading.Tasks;
using System;
using Android.Graphics.Drawables;
using Android.Content.PM;
using ZXing.Mobile;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using WelveVo.Models.Common;
using System.Collections.Generic;
using WelveVo.Helpers;
using WelveVo.Droid.AndroidHelper;
using static Android.Support.V7.Widget.SearchView;
using static WelveVo.Droid.NotificationActivity;
using AToolbar = Android.Support.V7.Widget.Toolbar;
using ASearchView = Android.Support.V7.Widget.SearchView;
using APopupMenu = Android.Support.V7.Widget.PopupMenu;
using ARecyclerView = Android.Support.V7.Widget.RecyclerView;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Android.Views.Animations;
using static Android.Support.V7.Widget.PopupMenu;
using System.Linq;
using WelveVo.Models.AssetInventory;
using Newtonsoft.Json;

namespace WelveVo.Droid
{
    /// <summary>
    /// Tree screen that lives in frameContent and hands off to other fragments by replacing itself
    /// there, so the back button returns to it.
    /// </summary>
    public class AssetTreeFragment : BaseListFragment
    {
        AToolbar toolbar;
        AppCompatActivity activity;
        /// <summary>
        /// Last asset returned by AddAssetActivity; its AssetID picks the detail screen to open.
        /// </summary>
        AssetVM newAsset;
        /// <summary>
        /// The one pending result handler set by StartActivity; starting a second activity before a
        /// result arrives overwrites it.
        /// </summary>
        private Action<int, int, Intent> _resultCallback;
        private ProgressBar progressBar;
        private ARecyclerView recyclerView;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private ASearchView searchView;
        private IMenuItem barCodeItem;
        private TabLayout tabLayout;
        /// <summary>
        /// Current top-level rows; ItemClick indexes into this list by position, so it must stay in
        /// step with what the adapter shows.
        /// </summary>
        private IList<TreeVM> items;
        private int filterId;
        private MobileBarcodeScanner scanner;
        private AssetTreeAdapter adapter;
        private AssetInventoryService assetInventoryService;
        private FloatingActionButton fab_add_asset;
        /// <summary>
        /// Either "Category" or "Class"; it drives which service call loads the rows, and the
        /// Location tab maps to "Category".
        /// </summary>
        public string selectedTab = "Category";
        private IList<TreeVM> parentItems = new List<TreeVM>();
        public AssetTreeFragment()
        {
            // The service comes from the shared Instance, so every screen using it works against
            // the same service object.
            assetInventoryService = AssetInventoryService.Instance;
        }
        /// <summary>
        /// OnCreate
        /// </summary>
        /// <param name="savedInstanceState"></param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this the fragment's OnPrepareOptionsMenu and OnOptionsItemSelected are never
            // called, and the barcode menu item stays out of reach.
            HasOptionsMenu = true;
        }
        /// <summary>
        /// OnCreateView
        /// </summary>
        /// <param name="inflater"></param>
        /// <param name="container"></param>
        /// <param name="savedInstanceState"></param>
        /// <returns></returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.asset_tree_fragment, container, false);
            try
            {
                progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsingToolbar);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.collapsableAppBar);
                recyclerView = view.FindViewById<ARecyclerView>(Resource.Id.recyclerView);
                // Turns on change animations so rows that UpdateList replaces animate instead of
                // redrawing all at once.
                recyclerView.GetItemAnimator().SupportsChangeAnimations = true;
                this.toolbar = (AToolbar)view.FindViewById(Resource.Id.toolbar);
                toolbar.Title = string.Empty;
                activity = (AppCompatActivity)Activity;
                // The fragment's toolbar becomes the host's action bar, so SetBackNavigation and
                // the options menu act on it.
                activity.SetSupportActionBar(toolbar);
                toolbar.NavigationClick += (sender, e) =>
                {
                    try
                    {
                        // Back navigation is delegated to the host's ReplaceView; only
                        // MainActivity and AttachAssetActivity hosts are handled, and under any
                        // other host the click does nothing.
                        if (Activity is MainActivity)
                        {
                            ((MainActivity)Activity).ReplaceView();
                        }
                        else if (Activity is AttachAssetActivity)
                        {
                            ((AttachAssetActivity)Activity).ReplaceView();
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                tabLayout = view.FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.tlTabLayouts);
                searchView = view.FindViewById<ASearchView>(Resource.Id.searchView);
                // Without search permission the collapsing title is off, the plain toolbar shows
                // the title and the search box is removed from the layout.
                if (!QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_SEARCH))
                {
                    collapsingToolbarLayout.TitleEnabled = false;
                    toolbar.Title = QuarevikAMCaption.Get("AssetInventory", "TitleAssetInventory");
                    searchView.Visibility = ViewStates.Gone;
                }
                else
                {
                    collapsingToolbarLayout.TitleEnabled = true;
                    collapsingToolbarLayout.Title = QuarevikAMCaption.Get("AssetInventory", "TitleAssetInventory");
                    collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.CollapsedAppBar);
                    // Hooks the app bar offset so the search box hides while the bar is
                    // collapsing.
                    SetCollapsingToolbarTitle();

                    searchView.QueryTextSubmit += async (s, e) =>
                   {
                       // An empty query is ignored; otherwise the trimmed text and treeFilters go
                       // to AssetListFragment, which replaces this screen on the back stack.
                       if (!string.IsNullOrEmpty(e.Query))
                       {
                           searchView.ClearFocus();
                           Android.Support.V4.App.Fragment fragment = new AssetListFragment(treeFilters, e.Query.Trim());
                           FragmentTransaction fragmentTransaction = Activity.SupportFragmentManager.BeginTransaction();
                           fragmentTransaction.AddToBackStack("AssetTreeFragment");
                           fragmentTransaction.Replace(Resource.Id.frameContent, fragment, "AssetListFragment");
                           fragmentTransaction.Commit();
                       }
                   };
                    searchView.DispatchSetActivated(true);
                    // Expands the search view so its field is shown, and the ClearFocus right
                    // after keeps it from holding focus when the screen opens.
                    searchView.OnActionViewExpanded();
                    searchView.ClearFocus();
                }
                // Tabs must be built before the list, because selecting a tab can call
                // ResetTreeFilters, and that only updates an adapter that already exists.
                SetTabView();
                SetRecyclerView();

                fab_add_asset = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add_asset);
                FontIcons.SetFabImageDrawable(Activity, fab_add_asset, Resource.String.quarevik_ic_add, Resource.Color.colorWhite, 20);
                // The add button shows only when adding is permitted and neither the work order
                // nor the inspection add flag is set; for example, with isWOAssetAdd true it is
                // Gone.
                fab_add_asset.Visibility = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD) && (!isWOAssetAdd && !isInspectionAssetAdd) ? ViewStates.Visible : ViewStates.Gone;
                fab_add_asset.Click += Fab_Add_Asset_Click;
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// Opens AddAssetActivity in new-asset mode with an empty AssetVM serialized to JSON under
        /// "model", all packed into the "data" extra. The result comes back under request 210 to
        /// OnActivityResults.
        /// </summary>
        private void Fab_Add_Asset_Click(object sender, EventArgs e)
        {
            try
            {
                Bundle bundle = new Bundle();
                bundle.PutBoolean("addNew", true);
                bundle.PutBoolean("addNewChild", false);
                bundle.PutBoolean("showUpdateAddressCells", true);
                AssetVM model = new AssetVM();
                bundle.PutString("model", JsonConvert.SerializeObject(model));
                Intent intent = new Intent(Activity, typeof(AddAssetActivity));
                intent.PutExtra("data", bundle);
                this.StartActivity(intent, OnActivityResults, 210);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// StartActivity
        /// </summary>
        /// <param name="intent"></param>
        /// <param name="resultCallback"></param>
        /// <param name="requestCode"></param>
        public void StartActivity(Intent intent, Action<int, int, Intent> resultCallback, int requestCode = 0)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// OnActivityResult
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="data"></param>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (_resultCallback != null)
            {
                _resultCallback(requestCode, resultCode, data);
                _resultCallback = null;
            }
        }
        /// <summary>
        /// OnActivityResults
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="resultCode"></param>
        /// <param name="data"></param>
        private void OnActivityResults(int requestCode, int resultCode, Intent data)
        {
            try
            {
                if (requestCode == 210 && resultCode == (int)Result.Ok && data != null)
                {
                    newAsset = JsonConvert.DeserializeObject<AssetVM>(data.GetStringExtra("Assetmodel"));
                    AssetDetailFragment assetDetail = new AssetDetailFragment(newAsset.AssetID);
                    FragmentTransaction ft = Activity.SupportFragmentManager.BeginTransaction();
                    ft.AddToBackStack("AssetListFragment");
                    ft.Replace(Resource.Id.frameContent, assetDetail, "AssetDetailFragment");
                    ft.Commit();
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// OnActivityCreated
        /// </summary>
        /// <param name="savedInstanceState"></param>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                if (QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW))
                {
                    progressBar.Visibility = ViewStates.Visible;
                    SetBackNavigation();
                    // Loads the level matching selectedTab into items before SetData, because the
                    // adapter is built from that list.
                    if (selectedTab.Equals("Category"))
                    {
                        await SetParentCategories();
                    }
                    else
                    {
                        await SetParentClasses();
                    }
                    SetData();

                    progressBar.Visibility = ViewStates.Gone;
                    // Set after SetData because SetData creates a new adapter, which would not
                    // carry an earlier setting.
                    adapter.isClass = selectedTab.Equals("Class");
                }
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void SetBackNavigation()
        {
            // In either add-for-work-order or add-for-inspection mode, the add button is hidden
            // again and the action bar shows the up arrow and a title.
            if ((isWOAssetAdd || isInspectionAssetAdd))
            {
                fab_add_asset.Visibility = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD) && (!isWOAssetAdd && !isInspectionAssetAdd) ? ViewStates.Visible : ViewStates.Gone;
                activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                activity.SupportActionBar.SetDisplayShowTitleEnabled(true);
            }
        }
        /// <summary>
        /// Adds the "Location" and "Class" tabs with font-icon custom views, then selects the tab
        /// that matches selectedTab.
        /// </summary>
        private void SetTabView()
        {
            try
            {
                tabLayout.AddTab(tabLayout.NewTab().SetText("Location"));
                tabLayout.AddTab(tabLayout.NewTab().SetText("Class"));

                var tabOne = (TextView)Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.tab_item, null);
                tabOne.Text = "Location";
                tabOne.SetCompoundDrawablesWithIntrinsicBounds(new FontDrawable(Activity, QuarevikFont.Quarevik_Location, 14, "quarevik.ttf"), null, null, null);
                tabOne.CompoundDrawablePadding = 10;
                tabLayout.GetTabAt(0).SetCustomView(tabOne);

                var tabTwo = (TextView)Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.tab_item, null);
                tabTwo.Text = "Class";
                tabTwo.SetCompoundDrawablesWithIntrinsicBounds(new FontDrawable(Activity, QuarevikFont.Quarevik_Ticket2, 14, "quarevik.ttf"), null, null, null);
                tabLayout.GetTabAt(1).SetCustomView(tabTwo);

                // Registered before the Select call below. Choosing "Location" sets "Category",
                // and any other tab sets "Class", after which the list reloads.
                tabLayout.TabSelected += async (sender, e) =>
                {
                    selectedTab = e.Tab.Text.Equals("Location") ? "Category" : "Class";
                    try
                    {
                        await ResetTreeFilters();
                    }
                    catch (Exception ex)
                    {
                        progressBar.Visibility = ViewStates.Gone;
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                // "Category" maps to tab 0 and "Class" to tab 1; if that tab is not already
                // selected, the handler above runs ResetTreeFilters.
                int position = selectedTab.Equals("Category") ? 0 : 1;
                tabLayout.GetTabAt(position).Select();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// OnOptionsItemSelected
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                if (item.ItemId == Resource.Id.itemAssetInventory_BarCodeSearch)
                {
                    // The scan starts only from OnRequestPermissionsResult under request code 5,
                    // and returning false here skips the base handler.
                    RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, 5);
                    return false;
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// OnPrepareOptionsMenu
        /// </summary>
        /// <param name="menu"></param>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                // Hides menu items shared with other screens and leaves only the barcode scan item
                // showing.
                menu.FindItem(Resource.Id.menu_search_new).SetVisible(false);
                menu.FindItem(Resource.Id.menu_sort).SetVisible(false);
                menu.FindItem(Resource.Id.itemWOList_Notifications).SetVisible(false);
                menu.FindItem(Resource.Id.refresh).SetVisible(false);
                menu.FindItem(Resource.Id.refreshscanner).SetVisible(false);
                menu.FindItem(Resource.Id.menu_add).SetVisible(false);
                barCodeItem = menu.FindItem(Resource.Id.itemAssetInventory_BarCodeSearch);
                barCodeItem.SetVisible(true);
                FontIcons.SetMenuIcon(Context, barCodeItem, Resource.String.quarevik_scan, Resource.Color.colorPrimary, 22);
                // When the fromHotSpotScanner flag is set, the scan action is started right away
                // and the flag is cleared, so later menu refreshes do not start it again.
                if (fromHotSpotScanner)
                {                    
                    menu.PerformIdentifierAction(Resource.Id.itemAssetInventory_BarCodeSearch, MenuPerformFlags.None);
                    fromHotSpotScanner = false;
                }
                base.OnPrepareOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// OnRequestPermissionsResult
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Only request code 5, the camera request from the barcode item, is handled. If the
            // first result is granted the scanner starts; an empty or denied result shows a toast.
            if (requestCode == 5)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    InitScanner();
                }
                else
                {
                    Toast.MakeText(Activity, QuarevikAMCaption.Get("Common", "MsgPermissionDenied"), ToastLength.Short).Show();
                }
            }
        }

        /// <summary>
        /// InitScanner
        /// </summary>
        private async void InitScanner()
        {
            try
            {
                MobileBarcodeScanner.Initialize(Activity.Application);
                this.scanner = new MobileBarcodeScanner();
                scanner.UseCustomOverlay = false;
                scanner.TopText = "Hold the camera up to the barcode\nAbout 6 inches away";
                scanner.BottomText = "Wait for the barcode to automatically scan!";
                //Start scanning
                var result = await scanner.Scan(new MobileBarcodeScanningOptions()
                {
                    AutoRotate = true,
                });
                HandleScanResult(result);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// HandleScanResult
        /// </summary>
        /// <param name="result"></param>
        private async void HandleScanResult(ZXing.Result result)
        {
            try
            {
                if (result != null && !string.IsNullOrEmpty(result.Text))
                {
                    progressBar.Visibility = ViewStates.Visible;
                    var assetVM = await assetInventoryService.GetAssetByScanCodeNumber(result.Text);
                    if (assetVM != null && assetVM.AssetID > 0)
                    {
                        AssetDetailFragment assetDetail = new AssetDetailFragment(assetVM.AssetID);
                        FragmentTransaction ft = Activity.SupportFragmentManager.BeginTransaction();
                        ft.AddToBackStack("AssetTreeFragment");
                        ft.Replace(Resource.Id.frameContent, assetDetail, "AssetDetailFragment");
                        ft.Commit();
                    }
                    else
                    {
                        DialogAlert.ShowConfirmationPositiveClick(Activity, QuarevikAMCaption.Get("Common", "LblNoAssetAvail"), "Quarevik AM", delegate ()
                        {
                            // The confirmation only closes the dialog; nothing else happens.
                            return;
                        });
                    }
                    progressBar.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                progressBar.Visibility = ViewStates.Gone;
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// SetRecyclerView
        /// </summary>
        private void SetRecyclerView()
        {
            try
            {
                // Sets the layout manager, vertical dividers drawn with the list selector
                // drawable, and a fixed size so item changes do not trigger a relayout of the
                // whole view.
                if (recyclerView != null)
                {
                    recyclerView.HasFixedSize = true;
                    Android.Support.V7.Widget.LinearLayoutManager layoutManager = new Android.Support.V7.Widget.LinearLayoutManager(Activity);
                    Android.Support.V7.Widget.DividerItemDecoration dividerItemDecoration = new Android.Support.V7.Widget.DividerItemDecoration(recyclerView.Context, Android.Support.V7.Widget.DividerItemDecoration.Vertical);
                    dividerItemDecoration.SetDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.abc_list_selector_holo_light));
                    recyclerView.AddItemDecoration(dividerItemDecoration);
                    recyclerView.SetLayoutManager(layoutManager);
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// SetParentCategories
        /// </summary>
        /// <returns></returns>
        private async Task SetParentCategories()
        {
            // Replaces items with the category list; errors are not caught here, so the caller's
            // handler shows them.
            var list = await assetInventoryService.GetCategories();
            items = list;
        }

        private async Task SetParentClasses()
        {
            var list = await assetInventoryService.GetClasses();
            items = list;
        }

        /// <summary>
        /// Reloads items for the current selectedTab with the progress bar showing. The adapter is
        /// refreshed only if SetData has already built it; a selectedTab other than the two known
        /// values leaves items unchanged.
        /// </summary>
        public async Task ResetTreeFilters()
        {
            progressBar.Visibility = ViewStates.Visible;
            parentItems = new List<TreeVM>();
            switch (selectedTab)
            {
                case "Category":
                    await SetParentCategories();
                    break;

                case "Class":
                    await SetParentClasses();
                    break;
            }

            if (adapter != null)
            {
                adapter.isClass = selectedTab.Equals("Class");
                // The adapter gets a copy of the new list, and items is replaced too, so ItemClick
                // positions still line up.
                adapter.UpdateList(items.ToList());
            }

            progressBar.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// SetData
        /// </summary>
        private void SetData()
        {
            try
            {
                adapter = new AssetTreeAdapter(Activity, items.ToList());
                recyclerView.SetAdapter(adapter);
                adapter.ItemClick += (sender, e) =>
                {
                    try
                    {
                        // The row is read from items by the clicked position, which matches the
                        // adapter because both come from the same load.
                        var item = items[e];
                        Android.Support.V4.App.Fragment fragment = new AssetChildTreeFragment(selectedTab, item);
                        FragmentTransaction fragmentTransaction = Activity.SupportFragmentManager.BeginTransaction();
                        fragmentTransaction.AddToBackStack("AssetTreeFragment");
                        fragmentTransaction.Replace(Resource.Id.frameContent, fragment, "AssetChildTreeFragment");
                        fragmentTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// SetCollapsingToolbarTitle
        /// </summary>
        private void SetCollapsingToolbarTitle()
        {
            // The search box is shown only when the app bar is fully expanded, at offset 0. Any
            // scroll hides it but keeps its space; for example, offset -40 gives 40, which is not
            // 0, so the box becomes Invisible.
            int scrollRange = -1;
            try
            {
                appBarLayout.OffsetChanged += (sender, args) =>
                {
                    if (scrollRange == -1)
                    {
                        scrollRange = appBarLayout.TotalScrollRange;
                    }
                    var height = Math.Abs(args.VerticalOffset);
                    var range = appBarLayout.TotalScrollRange;
                    if (Math.Abs(args.VerticalOffset) == 0)
                    {
                        searchView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        searchView.Visibility = ViewStates.Invisible;
                    }
                };
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
