/*
 * Shows the detail screen for one asset inventory record. The asset ID comes from the fragment
 * arguments. InItViewsAsync finds the views and wires the toolbar and floating buttons. Once the
 * activity exists, LoadAssetDetail fetches the asset, fills the header and builds the tabbed
 * pager. When online, it also looks up the asset's GIS source and checks it for attachments before
 * the pages are built. A floating button opens a small menu leading to attachments and comments.
 * The options menu offers child asset, meter readings, delete, new work order, inspection,
 * condition assessment and map actions, most of them shown or hidden by permission checks. Results
 * from the add screens come back through OnActivityResult, which either refreshes the shown asset
 * or opens the new record's detail fragment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.CustomValidator;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.GIS;
using WelveVo.Models.Inspection;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Newtonsoft.Json;

namespace WelveVo.Droid
{
    /// <summary>
    /// Also acts as the click listener for its own floating buttons and overlay, so OnClick
    /// dispatches on the clicked view's ID.
    /// </summary>
    public class AssetDetailFragment: Android.Support.V4.App.Fragment, View.IOnClickListener
    {
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private LookupService lookupService;
        private AssetInventoryService assetInventoryService;
        /// <summary>
        /// Set by the one-argument constructor and read back from Arguments in OnCreate, so it
        /// still holds the right ID when Android recreates the fragment with the parameterless
        /// constructor.
        /// </summary>
        int assetID;
        IMenuItem woiteminfo;
        IMenuItem assetMap;
        TabLayout tabLayout;

        /// <summary>
        /// Stays false in offline mode or when no GIS source definition is returned; it is handed
        /// to the pager adapter on every load and refresh.
        /// </summary>
        bool HasAttachments = false;
        /// <summary>
        /// Filled in InItViewsAsync from the modify permission before LoadAssetDetail reads it to
        /// build or update the pager adapter.
        /// </summary>
        bool isUserAllowed = false;
        ViewPager assetPager;
        AssetPagesAdapter assetPagesAdapter;
        QuarevikValidator<AssetVM> assetValidator;
        /// <summary>
        /// Shared by the load in OnActivityCreated and the delete confirmation, and dismissed on
        /// both success and failure paths.
        /// </summary>
        ProgressDialog progress;
        /// <summary>
        /// Stays null until LoadAssetDetail gets a record with a positive ID. It is replaced
        /// wholesale when an edit screen returns an updated model.
        /// </summary>
        public AssetVM asset = null;
        public List<EntityCaptionVM> entityCaptions = new List<EntityCaptionVM>();
     

 

        private Android.Support.V7.Widget.Toolbar toolbar;
        private TextView tVAttachment;
        private TextView tVComments;
        private LinearLayout lLAttachment;
        private LinearLayout lLComments;
        private View bgFabMenu;
        /// <summary>
        /// Static, so one value is shared by every instance of this fragment. This also lets the
        /// nested FabAnimatorListener read it without holding a reference to the fragment.
        /// </summary>
        private static bool isFabOpen = false;
        private FloatingActionButton fabMain, fabComment, fabAttachment;

        private TextView txt_assetname;
        private TextView txt_department;
        private TextView txt_class;
        private TextView txt_corrective;
        private TextView txt_useful_life;
        private TextView txt_ari;
        private TextView txt_aci;

        /// <summary>
        /// Used when Android recreates the fragment. It only takes the service singletons, so the
        /// asset ID must come from Arguments in OnCreate.
        /// </summary>
        public AssetDetailFragment()
        {
            lookupService = LookupService.Instance;
            assetInventoryService = AssetInventoryService.Instance;
        }
        /// <summary>
        /// Stores the ID both in the field and in the Arguments bundle. The bundle copy survives
        /// recreation and is read back in OnCreate.
        /// </summary>
        public AssetDetailFragment(int assetID) : this()
        {
            this.assetID = assetID;
            var args = new Bundle();
            args.PutInt("assetID", assetID);
            Arguments = args;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
            {
                // The current field value is the default, so a bundle without the key leaves the
                // constructor's ID unchanged.
                assetID = Arguments.GetInt("assetID", assetID);
            }
            // Without this flag OnCreateOptionsMenu and OnPrepareOptionsMenu are not called for
            // this fragment.
            HasOptionsMenu = true;
        }
        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.AssetDetailFragment, container, false);
            try
            {
                // Runs synchronously despite its name, so every view reference is in place before
                // OnActivityCreated starts loading data into them.
                InItViewsAsync(view);
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }
        /// <summary>
        /// An async void lifecycle override: base.OnActivityCreated runs at once, and the awaited
        /// load finishes later on the UI context.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // The dialog is kept in the shared field so the catch branch can dismiss it when
                // the load throws.
                progress= ProgressBarLoader.show(Activity, "Please wait...");
                await LoadAssetDetail();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        public async Task LoadAssetDetail()
        {
            try
            {
                // LoadAssetDetail fetches the record, and when online also checks GIS attachments.
                // It then fills the header, builds or refreshes the pager, and rebuilds the
                // options menu. A missing record is handed to the activity's not-found handling.
                asset= await assetInventoryService.GetAsset(assetID);
                // The null-conditional makes a null asset compare as false. So both a null result
                // and an ID of 0 or less go to RecordNotFound.
                if (asset?.AssetID > 0)
                {
                    // The GIS lookup and the attachment check are skipped entirely offline,
                    // leaving HasAttachments at its last value.
                    if(!Config.IS_OFFLINE)
                    {
                        var assetShapeFileVM = await assetInventoryService.GetAssetGISVariables(assetID);
                        if (assetShapeFileVM != null && !string.IsNullOrEmpty(assetShapeFileVM.DataSourceDefinition))
                        {
                            // Appends a trailing slash only when missing: a definition ending in
                            // "layer/0" becomes "layer/0/", while one already ending in "/" is
                            // kept as is.
                            assetShapeFileVM.DataSourceDefinition = assetShapeFileVM.DataSourceDefinition.Substring(assetShapeFileVM.DataSourceDefinition.Length - 1)
                                                                                .Equals("/") ? assetShapeFileVM.DataSourceDefinition : assetShapeFileVM.DataSourceDefinition + "/";
                            HasAttachments = await EsriAttachmentHelper.HasAttachment(assetShapeFileVM);
                        }
                    }
                    // The header is filled before the pager is bound, and relies on the views
                    // found in InItViewsAsync.
                    UpdateViewAsync();
                    if (assetPagesAdapter == null)
                    {
                        // The first load creates the adapter with 7 pages. Editing is allowed only
                        // when the user has modify permission and the app is online.
                        assetPagesAdapter = new AssetPagesAdapter(ChildFragmentManager, 7, asset, isUserAllowed && !Config.IS_OFFLINE, HasAttachments);
                    }
                    else
                    {
                        // On a later load the existing adapter is given the new asset and flags
                        // instead of being rebuilt.
                        assetPagesAdapter.UpdateAsset(asset, isUserAllowed, HasAttachments);
                    }
                    assetPager.Adapter = assetPagesAdapter;
                    // Bound after the adapter is assigned, so the tabs are created from the
                    // adapter's pages.
                    tabLayout.SetupWithViewPager(assetPager);
                    ((AppCompatActivity)Activity).InvalidateOptionsMenu();
                }
                else
                {
                    // Reached when the service returns nothing usable.
                    RecordNotFound();

                }
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                // A QuarevikAMException is matched by its full type name and taken to mean the
                // record is not found; any other exception shows the error dialog.
                if (ex.GetType().ToString() == "WelveVo.Helpers.QuarevikAMException")
                {
                    RecordNotFound();
                }
                else { DialogAlert.Show(Activity, serviceMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null); }
            }

        }
        /// <summary>
        /// Passes not-found handling to the host MainActivity. A different host type makes the cast
        /// throw, which is caught and shown as an error dialog; a null host is skipped.
        /// </summary>
        private void RecordNotFound()
        {
            try
            {
                MainActivity activity = (MainActivity)Activity;
                if (activity != null)
                {
                    activity.RecordNotFound();
                }
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Looks up every view used later, installs the fragment's toolbar as the activity's action
        /// bar, and wires the floating buttons. It also records the modify permission that
        /// LoadAssetDetail later passes to the pager.
        /// </summary>
        private void InItViewsAsync(View view)
        {
            try
            {
                
              
                var mainActivityContext = (AppCompatActivity)Activity;
                 isUserAllowed = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_MODIFY);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appbar);

                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.ExpandedAppbar);

                tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabs);

                lLAttachment = view.FindViewById<LinearLayout>(Resource.Id.layout_attachment);
                lLComments = view.FindViewById<LinearLayout>(Resource.Id.layout_comment);

                txt_assetname = view.FindViewById<TextView>(Resource.Id.txt_assetname);
                txt_department = view.FindViewById<TextView>(Resource.Id.txt_department);
                txt_class = view.FindViewById<TextView>(Resource.Id.txt_class);
                txt_corrective = view.FindViewById<TextView>(Resource.Id.txt_corrective);
                txt_useful_life = view.FindViewById<TextView>(Resource.Id.txt_useful_life);
                txt_ari = view.FindViewById<TextView>(Resource.Id.txt_ari);
                txt_aci = view.FindViewById<TextView>(Resource.Id.txt_aci);
                tVAttachment = view.FindViewById<TextView>(Resource.Id.tv_attachment);
                tVComments = view.FindViewById<TextView>(Resource.Id.tv_comment);

                toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.toolbar);

                // Replaces the host activity's action bar with this fragment's toolbar, so the up
                // arrow and options menu appear on it.
                mainActivityContext.SetSupportActionBar(toolbar);
                if (mainActivityContext.SupportActionBar!=null)
                {
                    mainActivityContext.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    mainActivityContext.SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // The up arrow leaves the detail screen through MainActivity.ReplaceView. Other
                // host types ignore the tap.
                toolbar.NavigationClick += (sender, e) =>
                   {
                       try
                       {
                           if(Activity is MainActivity activity)
                           {
                               activity.ReplaceView();
                           }
                       }
                       catch (Exception ex)
                       {
                           var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                           DialogAlert.Show(Activity, serviceMessage,
                               QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                       }
                   };

                CustomColor.SetToolbarBgColor(Activity, Resource.Color.colorPrimary, toolbar);

                fabComment = view.FindViewById<FloatingActionButton>(Resource.Id.fabComment);
                fabAttachment = view.FindViewById<FloatingActionButton>(Resource.Id.fabAttachment);
                // Disabled without upload permission. OnClick checks the same permission again
                // before opening the attachments screen.
                fabAttachment.Enabled = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_UPLOAD);
                fabMain = view.FindViewById<FloatingActionButton>(Resource.Id.fabAdd);
                bgFabMenu = view.FindViewById<View>(Resource.Id.background_transparent);

                FontIcons.SetFabImageDrawable(Activity, fabMain, Resource.String.mi_fab_add, Resource.Color.colorPrimary, 20);
                FontIcons.SetFabImageDrawable(Activity, fabComment, Resource.String.mi_comments, Resource.Color.colorPrimary, 16);
                FontIcons.SetFabImageDrawable(Activity, fabAttachment, Resource.String.mi_attachment, Resource.Color.colorPrimary, 16);

                // All four views share this fragment as listener, and OnClick tells them apart by
                // view ID.
                fabMain.SetOnClickListener(this);
                bgFabMenu.SetOnClickListener(this);
                fabComment.SetOnClickListener(this);
                fabAttachment.SetOnClickListener(this);

                assetPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }

        }
        /// <summary>
        /// Copies the current asset into the collapsing title and header text views. It needs asset
        /// to be non-null and the views to have been found.
        /// </summary>
        private void UpdateViewAsync()
        {
            try
            {
                collapsingToolbarLayout.TitleEnabled = true;
                // Empty asset numbers, names and classes show a single space instead of an empty
                // string.
                collapsingToolbarLayout.Title = string.IsNullOrEmpty(asset.AssetNumber) ? " " : asset.AssetNumber;
                txt_assetname.Text = string.IsNullOrEmpty(asset.AssetName) ? " " : asset.AssetName;
                FontIcons.SetDrawableLeftIcon(Activity, txt_department,
                    Resource.String.mi_department, Resource.Color.colorPrimary, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txt_class,
                   Resource.String.mi_class, Resource.Color.colorPrimary, 16, "quarevik.ttf");
                txt_class.Text = string.IsNullOrEmpty(asset.AMClass) ? " " : asset.AMClass;
                
                // With both values, ParentDivision "Water" and Division "Pumps" give "Water ->
                // Pumps". Without a division only the parent is shown, and the view is hidden when
                // the parent is empty too.
                if (!string.IsNullOrEmpty(asset.Division))
                {
                   txt_department.Text = asset.ParentDivision + " -> "  + asset.Division ;
                }
                else
                {
                    txt_department.Text = asset.ParentDivision;
                    if (string.IsNullOrEmpty(asset.ParentDivision))
                    {
                        txt_department.Visibility = ViewStates.Gone;
                    }
                }
                // A count of 5 shows "5"; zero or negative counts show "00".
                txt_corrective.Text = asset.CorrectiveCount > 0 ? asset.CorrectiveCount.ToString() : "00";
                // Null and zero are both treated as "no value" and shown as "  --".
                txt_useful_life.Text = asset.UsefulLife != null && asset.UsefulLife != 0 ? asset.UsefulLife.Value.ToString() : "  --";
                // Formatted with N2, so 3.456 shows as "3.46" and 1234.5 as "1,234.50" in an
                // English culture. Null or zero shows "  --".
                txt_ari.Text = asset.AssetRiskIndex != null && asset.AssetRiskIndex != 0 ? asset.AssetRiskIndex.Value.ToString("N2") : "  --";
                txt_aci.Text = asset.AssetConditionIndex != null && asset.AssetConditionIndex != 0 ? asset.AssetConditionIndex.Value.ToString("N2") : "  --";

                

            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Dispatches clicks from the main button, the dimmed background, and the attachment and
        /// comment buttons. The main button toggles the menu, and tapping the background closes it.
        /// </summary>
        public void OnClick(View v)
        {
            try
            {
                switch (v.Id)
                {
                    case Resource.Id.fabAdd:
                        if (!isFabOpen)
                        {
                            ShowFabMenu();
                        }
                        else
                        {
                            HideFabMenu();
                        }
                        break;
                    case Resource.Id.background_transparent:
                        HideFabMenu();
                        break;
                    case Resource.Id.fabAttachment:
                        // Re-checks upload permission at click time, so a disabled button or a
                        // changed permission still blocks the attachments screen.
                        if (QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_UPLOAD))
                        {
                            var tImage = new Intent(Activity, typeof(AttachmentsActivity));
                            tImage.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                            // The attachments screen receives the asset ID and the module name
                            // "AssetInventory".
                            tImage.PutExtra("entityId", asset.AssetID);
                            tImage.PutExtra("moduleName", "AssetInventory");
                            StartActivity(tImage);
                        }
                        break;
                    case Resource.Id.fabComment:
                        var intentComment = new Intent(Activity, typeof(CommentActivity));
                        intentComment.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        intentComment.PutExtra("Id", asset.AssetID);
                        intentComment.PutExtra("Module", "AssetInventory");
                        // The comment screen uses the extra keys "Id" and "Module" rather than the
                        // attachment screen's "entityId" and "moduleName".
                        Context.StartActivity(intentComment);

                        break;
                    case Resource.Id.fabEditAsset:

                        break;
                    case Resource.Id.fabEditAddress:

                        break;
                }
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }

        }
           /// <summary>
           /// Clears the flag first, so FabAnimatorListener sees the menu as closed when the
           /// slide-back finishes and hides the rows.
           /// </summary>
           private void HideFabMenu()
        {
            try
            {
                isFabOpen = false;
                // Turns the main button back from its 135-degree open angle and fades the
                // background overlay.
                fabMain.Animate().Rotation(0f);
                bgFabMenu.Animate().Alpha(0f);

                bgFabMenu.Visibility = ViewStates.Gone;

                CloseAnimation(lLAttachment);
                CloseAnimation(lLComments);

                // Attaches the listener to the attachment row's animation. When it ends, both rows
                // are set to Gone, but only if the menu was not reopened in the meantime.
                lLAttachment.Animate().TranslationY(0f).SetListener(new FabAnimatorListener(lLAttachment, lLComments));
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Moves a row back to its resting position and angle, undoing the offset set by
        /// ShowFabMenu.
        /// </summary>
        private void CloseAnimation(View fab)
        {
            try
            {
                fab.Animate().TranslationY(0f).Rotation(0);
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Makes the rows and buttons visible before animating them, since HideFabMenu leaves the
        /// rows Gone.
        /// </summary>
        private void ShowFabMenu()
        {
            try
            {
                // Set before the animations so that a pending hide listener, finishing after a
                // quick reopen, sees the menu as open and leaves the rows visible.
                isFabOpen = true;
                lLAttachment.Visibility = ViewStates.Visible;
                lLComments.Visibility = ViewStates.Visible;

                fabComment.SetVisibility(ViewStates.Visible);
                fabAttachment.SetVisibility(ViewStates.Visible);

                bgFabMenu.Visibility = ViewStates.Visible;

                // Rotates the add icon by 135 degrees and fades the overlay in. HideFabMenu
                // reverses both.
                fabMain.Animate().Rotation(135f);
                bgFabMenu.Animate().Alpha(1f);

                // Negative Y moves up the screen. The attachment row goes up by the standard_60
                // dimension and the comment row by standard_50, so the two rows sit at different
                // heights.
                lLAttachment.Animate().TranslationY(-(Resources.GetDimension(Resource.Dimension.standard_60))).Rotation(0);
                lLComments.Animate().TranslationY(-(Resources.GetDimension(Resource.Dimension.standard_50))).Rotation(0);
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Handles only OK results that carry data. An "Assetmodel" extra is checked first for any
        /// request code and refreshes the shown asset. Otherwise, request code 101 opens the new
        /// work order or inspection, and 103 opens the new condition assessment.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (data != null && resultCode == (int)Result.Ok)
                {
                    if (!string.IsNullOrWhiteSpace(data.GetStringExtra("Assetmodel")))
                    {
                        // The returned JSON replaces the whole asset, and the header and pager are
                        // refreshed from it without a new service call.
                        asset = JsonConvert.DeserializeObject<AssetVM>(data.GetStringExtra("Assetmodel"));
                        UpdateViewAsync();
                        if (assetPagesAdapter != null)
                        {
                            assetPagesAdapter.UpdateAsset(asset, isUserAllowed, HasAttachments);
                        }
                    }
                    else if (requestCode == 101)
                    {
                        if (!string.IsNullOrWhiteSpace(data.GetStringExtra("workorder")))
                        {
                            var WorkOrderVM = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workorder"));
                            DetailNavigation(WorkOrderVM.WOID, "WorkOrderDetailFragment");
                        }
                        else if (!string.IsNullOrWhiteSpace(data.GetStringExtra("inspection")))
                        {
                            var InspectionVM = JsonConvert.DeserializeObject<InspectionVM>(data.GetStringExtra("inspection"));
                            DetailNavigation(InspectionVM.InspectionID, "InspectionDetailFragment");
                        }
                    }
                    else if (requestCode == 103)
                    {
                        if (!string.IsNullOrWhiteSpace(data.GetStringExtra("conditionAssessment")))
                        {
                            var ConditionAssessmentVM = JsonConvert.DeserializeObject<ConditionAssessmentVM>(data.GetStringExtra("conditionAssessment"));
                            DetailNavigation(ConditionAssessmentVM.AssesmentID, "CADetailFragment");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }

        }
        /// <summary>
        /// Maps the tag to a detail fragment for the given ID; an unknown tag leaves fragment null
        /// and nothing happens.
        /// </summary>
        private void DetailNavigation(int id,string tag)
        {
            try
            {
                Android.Support.V4.App.Fragment fragment = null;
                switch (tag)
                {
                    case "WorkOrderDetailFragment":
                        fragment = new WODetailFragment(id);
                        break;
                    case "InspectionDetailFragment":
                        fragment = new InspectionDetailFragment(id);
                        break;

                    case "CADetailFragment":
                        fragment = new CADetailFragment(id);
                        break;
                }
                if (fragment != null)
                {

                    // Adds the replace to the back stack under "AssetDetailFragment", so pressing
                    // back returns to this asset.
                    Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("AssetDetailFragment").Replace(Resource.Id.frameContainer, fragment, tag).Commit();
                }
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// True only when the map view is enabled for the module and the asset has a GIS link or an
        /// address with coordinates. A GIS link means a ShapeFileId plus a non-empty UniqueValue;
        /// an address counts only with both latitude and longitude.
        /// </summary>
        bool AssetMapVisibility()
        {
            try
            {
                if(ViewHelper.IsMapViewEnabled(lookupService, "AssetInventory"))
                {
                    if (asset != null)
                    {
                        // A ShapeFileId with an empty UniqueValue does not count, and the check
                        // falls through to the address test.
                        if (asset.ShapeFileId != null)
                        {
                            if (asset.UniqueValue != null && asset.UniqueValue != "")
                            {
                                return true;
                            }
                        }

                    }
                    if (asset != null)
                    {
                        if (asset.AddressID != null && asset.Address != null)
                        {
                            if (asset.Address.Latitude != null)
                            {
                                if (asset.Address.Longitude != null)
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    // Also reached while asset is still null, which is why LoadAssetDetail
                    // rebuilds the menu after loading.
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }

        /// <summary>
        /// Hands the current asset to MainActivity through its assetVM field and asks it to show
        /// the map, naming this fragment as the caller.
        /// </summary>
        void OpenAssetOnMap()
        {
            try
            {
                if (Activity is MainActivity activity)
                {
                    activity.assetVM = asset;
                    activity.DisplayMap(nameof(AssetDetailFragment));
                }
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// In offline mode only the info item is hidden, and the permission-based items keep
        /// whatever visibility the menu resource gives them. Online, each action item is shown
        /// according to its module permission, and the map item according to AssetMapVisibility.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
              
                inflater.Inflate(Resource.Menu.Detail, menu);
                //Enable and disable
                woiteminfo = menu.FindItem(Resource.Id.menu_note_infomation);
                assetMap = menu.FindItem(Resource.Id.menu_aesset_map);

                menu.FindItem(Resource.Id.menu_note_infomation).SetVisible(true);
                menu.FindItem(Resource.Id.menu_meter_information).SetVisible(true);
                menu.FindItem(Resource.Id.menu_pm_schedule).SetVisible(false);
                if(Config.IS_OFFLINE)
                {
                    woiteminfo.SetVisible(false);
                }
                else
                {
                    menu.FindItem(Resource.Id.menu_child_asset).SetTitle(QuarevikAMCaption.Get("AssetInventory", "BtnNewChildAsset"));
                    menu.FindItem(Resource.Id.menu_asset_delete).SetTitle(QuarevikAMCaption.Get("Common", "BtnDelete"));

                    menu.FindItem(Resource.Id.menu_asset_delete).SetVisible(QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_DELETE));
                    menu.FindItem(Resource.Id.menu_child_asset).SetVisible(QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD));
                    menu.FindItem(Resource.Id.menu_asset_wo).SetVisible(QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_ADD));
                    menu.FindItem(Resource.Id.menu_asset_inspection).SetVisible(QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_ADD));
                    menu.FindItem(Resource.Id.menu_asset_condition_assessment).SetVisible(QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_ADD));
                    // Evaluated when the menu is built. Before the asset is loaded this returns
                    // false, and the InvalidateOptionsMenu call after loading makes it run again.
                    assetMap.SetVisible(AssetMapVisibility());
                    FontIcons.SetMenuIcon(Context, assetMap, Resource.String.mi_map, Resource.Color.colorPrimary, 24);
                }
             
              
                // Runs in both online and offline modes, even though the info item is hidden
                // offline.
                FontIcons.SetMenuIcon(Context, woiteminfo, Resource.String.mi_information, Resource.Color.colorPrimary, 24);
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }
        /// <summary>
        /// Runs every time the menu is shown and hides the edit-mode items, so this read-only
        /// screen never offers save, discard, done, edit or sync.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                menu.FindItem(Resource.Id.menu_asset_save).SetVisible(false);
                menu.FindItem(Resource.Id.menu_asset_discard).SetVisible(false);
                menu.FindItem(Resource.Id.menu_asset_done).SetVisible(false);
                menu.FindItem(Resource.Id.menu_asset_edit).SetVisible(false);
                var menuSync = menu.FindItem(Resource.Id.menu_sync);
                menuSync.SetVisible(false);
                FontIcons.SetMenuIcon(Context, menuSync, Resource.String.mi_map, Resource.Color.colorPrimary, 24);
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            base.OnPrepareOptionsMenu(menu);
        }
        /// <summary>
        /// Each case handles its own item. The base implementation is always called afterwards and
        /// its result returned, including after a caught error.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.menu_child_asset:
                        try
                        {
                            // Flags the add screen for a new child asset. The model only carries
                            // the parent's ID and category, so the child starts under this asset
                            // with the same category.
                            Bundle bundle = new Bundle();
                            bundle.PutBoolean("addNew", true);
                            bundle.PutBoolean("addNewChild", true);
                            bundle.PutBoolean("showUpdateAddressCells", true);
                            AssetVM assetVM = new AssetVM();
                            assetVM.ParentAssetID = asset.AssetID;
                            assetVM.CategoryID = asset.CategoryID;
                            assetVM.Category = asset.Category;

                            bundle.PutString("model",JsonConvert.SerializeObject(assetVM));
                            Intent intent = new Intent(Activity, typeof(AddAssetActivity));
                            intent.PutExtra("data", bundle);
                            ((Activity)Activity).StartActivityForResult(intent, 210);

                        }
                        catch (Exception ex)
                        {
                            ProgressBarLoader.Dismiss(progress);
                            var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, serviceMessage,
                                QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                        }
                        break;
                    case Resource.Id.menu_meter_information:
                        try
                        {
                            var intent = new Intent(Activity, typeof(AssetMeterReadingActivity));
                            // The meter reading screen receives only the asset ID; no permission
                            // check guards this item.
                            intent.PutExtra("AssetId", asset.AssetID);
                            StartActivity(intent);
                            
                        }
                        catch (Exception ex)
                        {
                            var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, serviceMessage,
                                QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                        }
                        break;
                    case Resource.Id.menu_asset_delete:
                        // Only opens a confirmation dialog; the delete itself runs when the user
                        // confirms.
                        OnDeleteAssetAsync();
                        break;
                    case Resource.Id.menu_asset_wo:
                        OnAddNewWorkOrder();
                        break;
                    case Resource.Id.menu_asset_inspection:
                        OnAddNewInspection();
                        break;
                    case Resource.Id.menu_asset_condition_assessment:
                        OnAddNewCA();
                        break;
                    case Resource.Id.menu_aesset_map:
                        OpenAssetOnMap();
                        break;
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// Prefills a new work order with status "New", the current time, priority "Medium" and
        /// this asset as its asset entry. It has no try block, so failures reach the catch in
        /// OnOptionsItemSelected.
        /// </summary>
        private void OnAddNewWorkOrder()
        {
            var intent = new Intent(Activity,typeof(WorkOrderAddActivity));
            WorkOrderVM viewModel = new WorkOrderVM()
            {
                WOStatus = "New",
                WODate = DateTime.Now,
                WOPriority = "Medium"
            };
            viewModel.WorkOrderAssets.Add(new WorkOrderAssetVM()
            {
                AssetID = asset.AssetID,
                AssetNumber = asset.AssetNumber,
                AssetName = asset.AssetName,
                AMClass = asset.AMClass,
                AMCategory = asset.Category
            });
            intent.PutExtra("workOrder", JsonConvert.SerializeObject(viewModel));
            // Started from the fragment with 101, so the result arrives in this fragment's
            // OnActivityResult and is read through the "workorder" extra.
            StartActivityForResult(intent, 101);
        }
        private void OnAddNewInspection()
        {
            try
            {
                // Builds a new inspection tied to this asset, with ID 0, status "New" and the
                // current time.
                InspectionVM viewModel = new InspectionVM()
                {
                    InspectionID = 0,
                    InspectionStatus = "New",
                    InspectionDate = DateTime.Now,
                    AssetID = asset.AssetID,
                    Asset = new CommonAssetVM()
                    {
                        AssetID = asset.AssetID,
                        AssetNumber = asset.AssetNumber,
                        AssetName = asset.AssetName,
                        AMClass = asset.AMClass,
                        Category = asset.Category
                    }
                };

                var intent = new Intent(Activity, typeof(InspectionAddEditActivity));
                intent.PutExtra("inspection", JsonConvert.SerializeObject(viewModel));
                // Sent as false, together with the prefilled asset.
                intent.PutExtra("isAssetEditable", false);
                StartActivityForResult(intent,101); // add new
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        private void OnAddNewCA()
        {
            try
            { 
                // Builds a new assessment for this asset with ID 0, status "New" and the current
                // time. Request code 103 routes the returned "conditionAssessment" extra to the CA
                // detail screen.
                ConditionAssessmentVM viewModel = new ConditionAssessmentVM()
                {
                    ID = 0,
                    CAStatus = "New",
                    AssesmentDate = DateTime.Now,
                    AssetID = asset.AssetID,
                    AssetName = asset.AssetName,
                    Asset = new CAAssetVM()
                    {
                        AssetID = asset.AssetID,
                        AssetNumber = asset.AssetNumber,
                        AssetName = asset.AssetName,
                        AMClass = asset.AMClass,
                        Category = asset.Category
                    }
                };



                Intent intent1 = new Intent(Activity, typeof(ConditionAssessmentAddActivity));
                intent1.PutExtra("conditionAssessment", JsonConvert.SerializeObject(viewModel));
                intent1.PutExtra("isAssetEditable", false);
                StartActivityForResult(intent1, 103);
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Returns right after showing the dialog; the async work happens in the OK handler. On OK
        /// it asks CanDeleteAsset first, deletes only when allowed, and leaves the screen through
        /// MainActivity.ReplaceView. Otherwise it shows a warning.
        /// </summary>
        public void OnDeleteAssetAsync()
        {
            try
            {
                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                builder.SetMessage(QuarevikAMCaption.Get("AssetInventory", "MsgDeleteAssetInventory"));
                builder.SetTitle(QuarevikAMCaption.Get("AssetInventory", "TitleAssetDelete"));
                builder.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async delegate
                {
                    
                    progress = ProgressBarLoader.show(Activity, "Please wait...");
                    try
                    {
                        var assets =await assetInventoryService.CanDeleteAsset(asset.AssetID);
                        if(assets)
                        {
                            await assetInventoryService.DeleteAsset(asset.AssetID);
                            if (Activity is MainActivity activity)
                            {
                                activity.ReplaceView();
                            }
                        }
                        else
                        {
                            DialogAlert.Show(Activity, QuarevikAMCaption.Get("AssetInventory", "MsgAssetDeleteUnable"), "Warning", null, null);
                        }
                       
                        // Dismissed after either branch. The catch below dismisses it when the
                        // check or the delete throws.
                        ProgressBarLoader.Dismiss(progress);
                    }
                    catch (Exception ex)
                    {
                        ProgressBarLoader.Dismiss(progress);
                        var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, serviceMessage,
                            QuarevikAMCaption.Get("Common", "TitleError"), null, null);

                    }
                });
                // Cancel does nothing beyond closing the dialog.
                builder.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), delegate
                {

                });

                var alert = builder.Create();
                // Rounded styling is applied after Create and before Show.
                CustomColor.SetRoundedDialog(Activity, alert, ShapeType.Rectangle, 30f, Resource.Color.colorPrimary, Resource.Color.colorAccent);
                alert.Show();
            }
            catch (Exception ex)
            {
                var serviceMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, serviceMessage,
                    QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        public override void OnDestroy()
        {
            // Clears the static state that EsriAttachmentHelper keeps.
            EsriAttachmentHelper.ClearStaticVariables();
            base.OnDestroy();
        }
        /// <summary>
        /// Hides the given views when a close animation ends, but only if the menu is still closed.
        /// This lets a quick reopen keep the rows visible.
        /// </summary>
        private class FabAnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
        {
            private View[] viewsToHide;

            public FabAnimatorListener(params View[] viewsToHide)
            {
                this.viewsToHide = viewsToHide;
            }

            public void OnAnimationCancel(Animator animation) { }

            public void OnAnimationEnd(Animator animation)
            {
                // Reads the fragment's static flag at the end of the animation, not when the
                // listener was created.
                if (!isFabOpen)
                {
                    foreach (View view in viewsToHide)
                    {
                        view.Visibility = Android.Views.ViewStates.Gone;
                    }
                }
            }

            public void OnAnimationRepeat(Animator animation) { }

            public void OnAnimationStart(Animator animation) { }

        }

        
    }
}
