/*
 * Shows and edits one inspection. OnCreate recovers the id from the arguments, OnCreateView finds
 * the views, and OnActivityCreated loads the model through InspectionService. The load then fills
 * the header, the status spinner and the tab pager. The inspectionVM field is the shared state: a
 * status confirmed in the spinner, the Reopen menu item, an inspection sent back by a child
 * activity, or a work order attached after WorkOrderAddActivity returns each replaces that field
 * and refreshes the header, status controls and pager adapter from it. The options menu is rebuilt
 * from the same field and the user's permissions each time a load or status refresh invalidates
 * it. A floating button opens a small menu whose rows start the attachment and comment screens.
 */
namespace WelveVo.Droid
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.Animation;
    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Graphics.Drawables.Shapes;
    using Android.OS;
    using Android.Preferences;
    using Android.Runtime;
    using Android.Support.Design.Widget;
    using Android.Support.V7.App;
    using Android.Support.V7.Widget;
    using Android.Text;
    using Android.Text.Style;
    using Android.Views;
    using Android.Widget;
    using Newtonsoft.Json;
    using WelveVo.Droid.AndroidHelper;
    using WelveVo.Helpers;
    using WelveVo.Models.Common;
    using WelveVo.Models.Inspection;
    using WelveVo.Models.WorkOrder;
    using WelveVo.Services;
    using static Android.Support.Design.Widget.TabLayout;

    /// <summary>
    /// Detail screen for one inspection; the id is kept in the arguments, so the system can
    /// re-create the fragment through the parameterless constructor.
    /// </summary>
    public class InspectionDetailFragment : Android.Support.V4.App.Fragment, View.IOnClickListener
    {
        /// <summary>
        /// Counts every ItemSelected event from the status spinner over the fragment's lifetime.
        /// Spinner_ItemSelected acts only once the count passes 1, so the first event, which
        /// Android raises when the spinner gets its initial selection, never opens the confirm
        /// dialog.
        /// </summary>
        private int statusTouch = 0;
        /// <summary>
        /// Holds a single pending result handler set by StartActivity(intent, callback, code).
        /// OnActivityResult calls it once and clears it. A second call made before a result arrives
        /// overwrites the first handler.
        /// </summary>
        private Action<int, int, Intent> _resultCallback;
        /// <summary>
        /// Inspection modify permission, read once in InItViews. It gates the status arrow, the
        /// edit button and the spinner's enabled state, and it is also passed to the pages adapter.
        /// </summary>
        private bool isUserAllowed = false;

        CollapsingToolbarLayout collapsingToolbarLayout;
        Android.Support.Design.Widget.AppBarLayout appBarLayout;
        Spinner spnInspectionStatus;
        TabLayout tabLayout;
        IMenuItem mapItem;
        IMenuItem inspectionItemInfo;
        IMenuItem insReopen;
        IMenuItem inspectionMap;
        Android.Support.V7.Widget.Toolbar inspectionToolbar;
        TextView txtDate, txtType, txtAssetNumber, txtStatusColor, txtArrow;
        /// <summary>
        /// Shared by the initial load, the add-work-order step and status updates. Each show
        /// replaces the reference, so a Dismiss in any catch closes the most recently shown dialog.
        /// </summary>
        ProgressDialog progress;
        Android.Support.V4.View.ViewPager pager;

        private InspectionPagesAdapter inspectionPagesAdapter;

        LinearLayout viewAttachment, viewComments;

        View bgFabMenu;
        /// <summary>
        /// Static, so its value is shared by every instance of this fragment. The nested
        /// FabAnimatorListener reads it directly because that listener holds no reference to a
        /// fragment.
        /// </summary>
        private static bool isFabOpen = false;
        FloatingActionButton fabMain, fabComments, fabAttachment;

        /// <summary>
        /// Set by the id constructor and again in OnCreate from the arguments. LoadInspection
        /// fetches by this value, and the attachment and comment screens receive it as their entity
        /// id.
        /// </summary>
        private int inspectionID;
        /// <summary>
        /// Current model. It is replaced by LoadInspection, UpdateInspectionStatus,
        /// OnActivityResult and AttachWOToInspection, and most other members read from it.
        /// </summary>
        private InspectionVM inspectionVM;
        private LookupService lookupService;
        private InspectionService inspectionService;
        /// <summary>
        /// Written by InitInspectionStatus: false for close and cancel statuses, true otherwise.
        /// </summary>
        private bool isEnable = true;
        /// <summary>
        /// Status options for the spinner, refilled by InitInspectionStatus. ResetInspectionStatus
        /// and UpdateInspectionAsync look up the current status by exact Text match, so before the
        /// first fill any lookup yields -1.
        /// </summary>
        private List<LookupVM> INSPECTIONStatus = new List<LookupVM>();

        public InspectionDetailFragment()
        {
            // Both services are taken as shared instances, so this constructor also serves the
            // system when it re-creates the fragment.
            inspectionService = InspectionService.Instance;
            lookupService = LookupService.Instance;
        }

        public InspectionDetailFragment(int _INSPECTIONID) : this()
        {
            inspectionID = _INSPECTIONID;
            var args = new Bundle();
            args.PutInt("inspectionID", _INSPECTIONID);
            Arguments = args;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
            {
                // The stored argument wins. If the key is absent, the value already in the field
                // is kept as the default.
                inspectionID = Arguments.GetInt("inspectionID", inspectionID);
            }
            // Without this flag the fragment's OnCreateOptionsMenu and OnOptionsItemSelected are
            // never called.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            var view = inflater.Inflate(Resource.Layout.inspectionDetailview, container, false);

            // Failures while finding or styling views are reported in a dialog, and the view is
            // still returned, so the fragment shows with whatever was set up.
            try
            {
                InItViews(view);
                SetDrawableLeftIcon();
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// Runs after OnCreateView, so LoadInspection can write into the views InItViews found. As
        /// async void, the lifecycle continues while the inspection is being fetched.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // The dialog stays up across the whole fetch and is closed whether the load
                // succeeds or fails.
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                await LoadInspection();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception exception)
            {
                // LoadInspection catches its own errors and closes the dialog itself, so this
                // catch mostly sees failures from showing the dialog.
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InItViews(View view)
        {
            try
            {
                // The cast assumes an AppCompat host; SetSupportActionBar and SupportActionBar
                // below need it.
                var _parentActivity = (AppCompatActivity)Activity;
                // Cached here and not re-read later, so a permission change takes effect only when
                // the view is created again.
                isUserAllowed = QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_MODIFY);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.inspectionLayout);
                appBarLayout = view.FindViewById<Android.Support.Design.Widget.AppBarLayout>(Resource.Id.app_bar);

                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.CollapsedAppbar);
                viewAttachment = view.FindViewById<LinearLayout>(Resource.Id.viewAttachment);
                viewComments = view.FindViewById<LinearLayout>(Resource.Id.viewComment);

                txtStatusColor = view.FindViewById<TextView>(Resource.Id.in_txtStatusColor);
                tabLayout = view.FindViewById<TabLayout>(Resource.Id.inspectiondetail_sliding_tabs);

                txtDate = view.FindViewById<TextView>(Resource.Id.txtinspectionDate);
                txtType = view.FindViewById<TextView>(Resource.Id.txtinspectionDescription);
                txtAssetNumber = view.FindViewById<TextView>(Resource.Id.txtassetnumber);
                txtArrow = view.FindViewById<TextView>(Resource.Id.in_txt_arrow);

                spnInspectionStatus = view.FindViewById<Spinner>(Resource.Id.inspectionstatus);
                // Subscribed before the spinner has any items. The counter in the handler skips
                // the selection event that filling it causes.
                spnInspectionStatus.ItemSelected += Spinner_ItemSelected;

                pager = view.FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.inspectiondetailpager);
                inspectionToolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.inspection_toolbar);
                // The toolbar must be made the action bar first; otherwise SupportActionBar below
                // would not refer to it and the up arrow would not appear on it.
                _parentActivity.SetSupportActionBar(inspectionToolbar);

                // The up arrow returns to the previous view through MainActivity.ReplaceView;
                // under any other host a tap does nothing.
                inspectionToolbar.NavigationClick += delegate
                {
                    try
                    {
                        if (Activity is MainActivity)
                        {
                            MainActivity mainActivity = (MainActivity)Activity;
                            mainActivity.ReplaceView();
                        }
                    }
                    catch (Exception exception)
                    {
                        var message = QuarevikAMExceptionHelper.Handle(exception);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                if (_parentActivity.SupportActionBar != null)
                {
                    _parentActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    _parentActivity.SupportActionBar.SetDisplayShowHomeEnabled(true);
                }

                CustomColor.SetToolbarBgColor(Activity, Resource.Color.colorWhite, inspectionToolbar);

                FontIcons.SetDrawableLeftIcon(Activity, txtArrow, Resource.String.md_keyboard_arrow_down, Resource.Color.black, 16, "quarevik.ttf");

                ((View)txtArrow).Click += ((sender, e) =>
                {
                    try
                    {
                        // Without modify permission a tap on the arrow does nothing, so the status
                        // list cannot be opened from here.
                        if (isUserAllowed)
                        {
                            spnInspectionStatus.PerformClick();
                        }
                    }
                    catch (Exception exception)
                    {
                        var message = QuarevikAMExceptionHelper.Handle(exception);
                        DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                });

                fabComments = view.FindViewById<FloatingActionButton>(Resource.Id.fab_comments);
                fabAttachment = view.FindViewById<FloatingActionButton>(Resource.Id.fab_attachment);

                fabMain = view.FindViewById<FloatingActionButton>(Resource.Id.fab_main);
                bgFabMenu = view.FindViewById<View>(Resource.Id.bg_fab_menu);

                FontIcons.SetFabImageDrawable(Activity, fabMain, Resource.String.md_edit, Resource.Color.colorWhite, 18);
                FontIcons.SetFabImageDrawable(Activity, fabComments, Resource.String.md_comments, Resource.Color.colorWhite, 14);
                FontIcons.SetFabImageDrawable(Activity, fabAttachment, Resource.String.md_attach_file, Resource.Color.colorWhite, 14);

                // All four clickable views share this fragment as their listener; OnClick tells
                // them apart by view id.
                fabMain.SetOnClickListener(this);
                bgFabMenu.SetOnClickListener(this);
                fabAttachment.SetOnClickListener(this);
                fabComments.SetOnClickListener(this);

            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Puts font icons left of the type, asset number and date labels. UpdateView sets the
        /// asset number icon again after changing that text.
        /// </summary>
        private void SetDrawableLeftIcon()
        {
            try
            {
                FontIcons.SetDrawableLeftIcon(Activity, txtType, Resource.String.md_type, Resource.Color.iconTintGrey, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txtAssetNumber, Resource.String.md_asset_number, Resource.Color.iconTintGrey, 16, "quarevik.ttf");
                FontIcons.SetDrawableLeftIcon(Activity, txtDate, Resource.String.md_date, Resource.Color.iconTintGrey, 16, "quarevik.ttf");
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// True only when map view is enabled for the Inspection module and the asset can be
        /// located. Either it has a shape file id plus a non-empty UniqueValue, or its address has
        /// both a latitude and a longitude. For example, an asset with no shape file but latitude
        /// 12.5 and longitude 77.1 gives true; latitude alone gives false. On error it reports and
        /// returns false, so the map item stays hidden.
        /// </summary>
        public bool InspectionMapVisibility()
        {
            try
            {
                if (ViewHelper.IsMapViewEnabled(this.lookupService, "Inspection"))
                {
                    if (inspectionVM != null && inspectionVM.Asset != null)
                    {
                        if (inspectionVM.Asset.ShapeFileId.HasValue)
                        {
                            if (inspectionVM.Asset.UniqueValue != null && inspectionVM.Asset.UniqueValue != "")
                            {
                                return true;
                            }
                        }
                    }
                    // Reached when the shape-file test fails, so an address with coordinates is
                    // enough on its own.
                    if (inspectionVM != null && inspectionVM.Asset != null && inspectionVM.Asset.Address != null)
                    {
                        if (inspectionVM.Asset.Address.Latitude.HasValue)
                        {
                            if (inspectionVM.Asset.Address.Longitude.HasValue)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
                return false;
            }
        }

        /// <summary>
        /// Hides items belonging to other screens that appear in the same menu. All lookups share
        /// one try, so an exception from any FindItem skips the remaining lines, including the map
        /// item's icon.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                menu.FindItem(Resource.Id.props_btnUnarchived).SetVisible(false);
                menu.FindItem(Resource.Id.btnFilter).SetVisible(false);
                menu.FindItem(Resource.Id.menu_more).SetVisible(false);
                menu.FindItem(Resource.Id.wo_btn_reopen).SetVisible(false);
                // The share-map item is kept in a field but always hidden here; this screen uses
                // action_wmap from InspectionMenu instead.
                mapItem = menu.FindItem(Resource.Id.wmap_sharemap);
                mapItem.SetVisible(false);

                FontIcons.SetMenuIcon(Context, mapItem, Resource.String.md_pin_drop1, Resource.Color.colorWhite, 24);
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            base.OnPrepareOptionsMenu(menu);
        }
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                // Called again each time InvalidateOptionsMenu runs, which LoadInspection and
                // InitInspectionStatus do after filling inspectionVM. The visibility rules below
                // therefore see the loaded model, not the empty state of the first call.
                inflater.Inflate(Resource.Menu.InspectionMenu, menu);
                inspectionItemInfo = menu.FindItem(Resource.Id.action_inspectioninfo);
                inspectionMap = menu.FindItem(Resource.Id.action_wmap);
                insReopen = menu.FindItem(Resource.Id.action_reopeninspection);
                // Reopen starts hidden and is shown only by the closed branch below.
                insReopen.SetVisible(false);
                // Delete is shown only online, to users with delete rights.
                menu.FindItem(Resource.Id.action_deleteinspection).SetVisible(!Config.IS_OFFLINE && QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_DELETE));
                // Offline, or before the inspection has loaded, only the info item is hidden. The
                // map and add-work-order items keep the visibility the menu resource gives them.
                if (!Config.IS_OFFLINE && inspectionVM != null)
                {
                    // Comparison is lower-cased, so "Close" and "CLOSE" both count as closed; a
                    // closed inspection offers Reopen instead of info and add work order.
                    if (inspectionVM.InspectionStatus.ToLower().Equals("close"))
                    {
                        inspectionItemInfo.SetVisible(false);
                        // Reopen needs both the modify and the reopen permission.
                        insReopen.SetVisible(QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_MODIFY) && QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_REOPEN));
                        SpannableString sString = new SpannableString("Reopen");
                        // The span colours the whole title, index 0 to its length. The title is
                        // set as a spanned string so the colour replaces the menu's default text
                        // colour.
                        sString.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.ParseColor("#191919")), 0, sString.Length(), 0);
                        insReopen.SetTitle(sString);
                    }
                    else
                    {
                        inspectionItemInfo.SetVisible(true);
                        // Adding a work order needs add rights on WorkOrder and modify rights on
                        // Inspection. Only this open-status branch sets the item's visibility.
                        menu.FindItem(Resource.Id.action_addworkorder)
                        .SetVisible(
                        QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_ADD) &&
                        QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_MODIFY));
                        // The same delete permission as above.
                        menu.FindItem(Resource.Id.action_deleteinspection).SetVisible(QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_DELETE));
                        FontIcons.SetMenuIcon(Context, inspectionItemInfo, Resource.String.md_info_outline, Resource.Color.colorPrimary, 24);
                    }

                    FontIcons.SetMenuIcon(Context, inspectionMap, Resource.String.md_pin_drop1, Resource.Color.colorPrimary, 24);
                    // InspectionMapVisibility reads inspectionVM, so the map item follows the
                    // loaded asset's location data.
                    inspectionMap.SetVisible(InspectionMapVisibility());
                }
                else
                {
                    inspectionItemInfo.SetVisible(false);
                }
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }
        /// <summary>
        /// OnOptionsItemSelectedAsync is started without awaiting, so this catch sees only
        /// exceptions thrown before its first await. The method returns true for every item,
        /// including ones it does not handle.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                OnOptionsItemSelectedAsync(item);
            }
            catch (Exception exception)
            {
                ProgressBarLoader.Dismiss(this.progress);
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return true;
        }
        private async Task OnOptionsItemSelectedAsync(IMenuItem item)
        {
            try
            {
                // Items not listed here fall through to the base handler alone.
                switch (item.ItemId)
                {
                    case Resource.Id.action_addworkorder:
                        // AddNewWOToInspection only launches an activity and returns, so the
                        // dialog closes almost as soon as it opens.
                        progress = ProgressBarLoader.show(Activity, "Please wait...");
                        AddNewWOToInspection();
                        ProgressBarLoader.Dismiss(progress);
                        break;
                    case Resource.Id.action_deleteinspection:
                        DeleteInspection();
                        break;
                    case Resource.Id.action_reopeninspection:
                        // Reopen sets the status text to "Open" and saves through the same path as
                        // a spinner change, but without a confirm dialog.
                        await UpdateInspectionStatus("Open");
                        break;
                    case Resource.Id.action_wmap:
                        OpenInspectionOnMap();
                        break;
                }
                base.OnOptionsItemSelected(item);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void OpenInspectionOnMap()
        {
            try
            {
                if (Activity is MainActivity)
                {
                    MainActivity mainActivity = (MainActivity)Activity;
                    // The model is handed to the host before DisplayMap so the map screen can read
                    // it; the string names the screen to return to.
                    mainActivity.inspectionVM = inspectionVM;
                    mainActivity.DisplayMap("InspectionDetailFragment");
                }
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        private void AddNewWOToInspection()
        {
            try
            {
                Intent intent = new Intent(Activity, typeof(WorkOrderAddActivity));
                intent.PutExtra("ModuleName", "Inspection");
                // The asset goes across as JSON because an Intent extra cannot carry the object
                // itself.
                intent.PutExtra("asset", JsonConvert.SerializeObject(inspectionVM.Asset, Formatting.Indented));
                // Request code 201 is the value OnActivityResultAsync checks before attaching the
                // returned work order.
                StartActivity(intent, OnActivityResultAsync, 201);
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Pairs a launch with its own result handler: the callback is stored and then run by
        /// OnActivityResult when a matching result arrives, using the code passed here. The default
        /// code 0 has no handler branch in OnActivityResultAsync.
        /// </summary>
        public void StartActivity(Intent intent, Action<int, int, Intent> resultCallback, int requestCode = 0)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        private void DeleteInspection()
        {
            try
            {
                // set dialog message
                Android.Support.V7.App.AlertDialog.Builder alertDialog = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                alertDialog.SetMessage(QuarevikAMCaption.Get("Inspection", "MsgDeleteInspection"));
                alertDialog.SetTitle(QuarevikAMCaption.Get("Inspection", "TitleInspectionConfirmDelete"));
                // The delete runs only after OK. The dialog's own buttons dismiss it, so neither
                // handler closes it.
                alertDialog.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async (sender, e) =>
                {
                    ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");
                    try
                    {
                        // The service answers with a bool: true leads to a success toast and a
                        // return to the previous view, false to a failure toast. Both paths keep
                        // the progress dialog until the end.
                        if (await inspectionService.DeleteInspection(inspectionVM.InspectionID))
                        {
                            if (Activity is MainActivity)
                            {
                                MainActivity mainActivity = (MainActivity)Activity;
                                Toast.MakeText(mainActivity, QuarevikAMExceptionHelper.Success("Delete", "Inspection"), ToastLength.Short).Show();
                                mainActivity.ReplaceView();
                            }
                        }
                        else
                        {
                            Toast.MakeText(Activity, QuarevikAMCaption.Get("Inspection", "InsDeleteFailMsg"), ToastLength.Short).Show();
                        }

                        ProgressBarLoader.Dismiss(progressBar);
                    }
                    catch
                    {
                        // An exception from the delete only closes the progress dialog; no message
                        // is shown.
                        ProgressBarLoader.Dismiss(progressBar);
                    }
                });
                // Cancel has no action of its own; the button simply dismisses the dialog.
                alertDialog.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), (sender, e) =>
                {

                });

                Dialog dialog = alertDialog.Create();
                // Rounded white background with a 30f corner radius, styled before Show so it is
                // drawn that way from the start.
                CustomColor.SetRoundedDialog(Activity, dialog, ShapeType.Rectangle, 30f, Resource.Color.colorWhite, Resource.Color.descriptionColor, 0);
                dialog.Show();
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Fetches the inspection by id. An InspectionID above 0 means it was found. In that case
        /// the header is filled, the pager is bound to a single adapter kept across loads, and the
        /// menu is rebuilt. Otherwise the host is told the record was not found.
        /// </summary>
        private async Task LoadInspection()
        {
            try
            {
                inspectionVM = await inspectionService.GetInspection(inspectionID);

                if (inspectionVM.InspectionID > 0)
                {
                    UpdateView();

                    // ViewPager treats a limit below 1 as its default of 1, so adjacent pages are
                    // still kept alive.
                    pager.OffscreenPageLimit = 0;
                    if (this.inspectionPagesAdapter == null && inspectionVM != null)
                    {
                        // The adapter is created only on the first successful load. It gets the
                        // child fragment manager because its pages are nested inside this
                        // fragment.
                        this.inspectionPagesAdapter = new InspectionPagesAdapter(ChildFragmentManager, inspectionVM, 3, isUserAllowed);

                    }
                    else if (inspectionVM != null)
                    {
                        // Later loads push the new model into the existing adapter rather than
                        // building a new one.
                        inspectionPagesAdapter.UpdateInspection(inspectionVM);
                    }
                    pager.Adapter = inspectionPagesAdapter;

                    // Builds the tabs from the adapter's pages. The following
                    // InvalidateOptionsMenu makes OnCreateOptionsMenu run again with the loaded
                    // status.
                    tabLayout.SetupWithViewPager(pager);
                    ((AppCompatActivity)Activity).InvalidateOptionsMenu();
                }
                else
                {
                    // The ?. guards only a null Activity. The cast itself assumes a MainActivity
                    // host, and any other host ends in the catch below.
                    MainActivity mainActivity = (MainActivity)Activity;
                    mainActivity?.RecordNotFound();
                }

            }
            catch (Exception exception)
            {
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                statusTouch++;
                // For example, the first event (count 1) is ignored, and a user pick afterwards
                // (count 2) goes on to SetInspectionStatus. Resets made through SetSelection raise
                // events too and are counted the same way.
                if (statusTouch > 1)
                {
                    var spinner = (Spinner)sender;
                    SetInspectionStatus(e.Position);
                }
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetInspectionStatus(int position)
        {
            // The option's text is read outside the try, but the try only rethrows, so errors
            // reach Spinner_ItemSelected either way.
            var inspectionStatus = spnInspectionStatus.GetItemAtPosition(position).ToString();
            try
            {


                // The per-status permission check gets the chosen status text. A refusal snaps the
                // spinner back to the saved status.
                if (ViewHelper.IsUserAllowed(Activity, "Inspection", inspectionStatus))
                {
                    // Contains is a substring test on the saved status. Choosing the status
                    // already saved does nothing, and so does any option whose text appears inside
                    // it; for instance, a saved "In Progress" would treat "Progress" as unchanged.
                    if (!inspectionVM.InspectionStatus.Contains(inspectionStatus))
                    {
                        Android.Support.V7.App.AlertDialog.Builder alertDialog = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                        alertDialog.SetMessage(QuarevikAMCaption.Get("WorkOrder", "MsgWOStatusCOnfirm"));
                        alertDialog.SetTitle(QuarevikAMCaption.Get("WorkOrder", "TitleWorkOrderConfirm"));
                        // The new status is saved only after OK; UpdateInspectionStatus then
                        // refreshes the view from the service's answer.
                        alertDialog.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async (sender, e) =>
                        {
                            await UpdateInspectionStatus(inspectionStatus);
                        });
                        alertDialog.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), (sender, e) =>
                        {
                            // Cancel puts the spinner back on the saved status, so it never shows
                            // an unsaved choice.
                            ResetInspectionStatus();
                        });
                        //dialog
                        Dialog dialog = alertDialog.Create();
                        CustomColor.SetRoundedDialog(Activity, dialog, ShapeType.Rectangle, 30f, Resource.Color.colorWhite, Resource.Color.descriptionColor, 0);
                        dialog.Show();
                    }
                }
                else
                {
                    ResetInspectionStatus();
                }

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Selects the option whose Text equals the saved status exactly. Matching is
        /// case-sensitive, unlike the lower-cased checks elsewhere.
        /// </summary>
        private void ResetInspectionStatus()
        {
            try
            {
                int index = -1;
                index = this.INSPECTIONStatus.FindIndex(r => r.Text == inspectionVM.InspectionStatus);
                spnInspectionStatus.SetSelection(index);
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async Task UpdateInspectionStatus(string status)
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                // The status is written into the current model before saving because
                // UpdateInspection sends the whole model. The returned model then replaces the
                // field.
                inspectionVM.InspectionStatus = status;
                inspectionVM = await inspectionService.UpdateInspection(inspectionVM);
                UpdateView();
                // The pager adapter is refreshed only when the service returned a model.
                if (inspectionVM != null)
                {
                    inspectionPagesAdapter.UpdateInspection(inspectionVM);
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception exception)
            {
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Copies the model into the header and then starts InitInspectionStatus for the status
        /// controls. Errors here also close the shared progress dialog, since
        /// UpdateInspectionStatus calls this while it is shown.
        /// </summary>
        private void UpdateView()
        {
            try
            {
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.Title = inspectionVM.InspectionNumber;

                // Falls back to a caption when no type name is set.
                txtType.Text = string.IsNullOrEmpty(inspectionVM.InspectionTypeName) ? QuarevikAMCaption.Get("Common", "LblNoTypeMapped") : inspectionVM.InspectionTypeName;

                // Without a date, the "No" and "Date" captions are joined with one space, so the
                // label reads them as one phrase.
                txtDate.Text = inspectionVM.InspectionDate.HasValue ? inspectionVM.InspectionDate.Value.ToShortDateString() : string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblDate"));
                // Without an asset the field keeps whatever text it had before.
                if (inspectionVM.Asset != null)
                {
                    txtAssetNumber.Text = inspectionVM.Asset.AssetNumber;
                }

                FontIcons.SetDrawableLeftIcon(Activity, txtAssetNumber, Resource.String.md_asset_number, Resource.Color.iconTintGrey, 16, "quarevik.ttf");

                InitInspectionStatus();
            }
            catch (Exception exception)
            {
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// async void: callers such as UpdateView return before the lookups are fetched and the
        /// spinner is filled, so its own handler shows any error.
        /// </summary>
        private async void InitInspectionStatus()
        {
            try
            {
                // The InspectionStatus lookup is fetched before its options are read. The false
                // argument is passed through as is to FetchMasterLookups.
                await this.lookupService.FetchMasterLookups(false, new string[] { "InspectionStatus" });
                // Detached while the lookups were fetched: nothing is left to draw on.
                if (Activity == null) return;
                // A closed inspection locks the spinner and hides its arrow. Any other status
                // enables the spinner only when the modify permission was granted.
                if (new string[] { "close" }.Contains(inspectionVM.InspectionStatus.ToLower()))
                {
                    INSPECTIONStatus = this.lookupService.GetOptions("InspectionStatus").ToList();
                    spnInspectionStatus.Enabled = false;
                    txtArrow.Visibility = ViewStates.Gone;
                }
                else
                {
                    INSPECTIONStatus = this.lookupService.GetOptions("InspectionStatus").ToList();
                    spnInspectionStatus.Enabled = true;
                    txtArrow.Visibility = ViewStates.Visible;

                    // Without modify permission the edit button is hidden and the spinner
                    // disabled, even for open inspections.
                    if (!isUserAllowed)
                    {
                        fabMain.Visibility = ViewStates.Gone;
                        spnInspectionStatus.Enabled = false;
                    }
                    else
                    {
                        fabMain.Visibility = ViewStates.Visible;
                        spnInspectionStatus.Enabled = true;
                    }
                }
                // Close and cancel hide the edit button; any other status leaves it to the modify
                // permission, as in the branch above.
                if (new string[] { "close", "cancel" }.Contains(inspectionVM.InspectionStatus.ToLower()))
                {
                    // For example, a "Cancel" status passes the branch above with the spinner
                    // enabled for permitted users, and is then caught here: the edit button is
                    // hidden while the status can still be changed.
                    isEnable = false;
                    fabMain.Visibility = ViewStates.Gone;
                }
                else
                {
                    isEnable = true;
                    fabMain.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                }

                // Fills the spinner with the options and selects the saved status. That selection
                // raises an ItemSelected event, which the counter in Spinner_ItemSelected must
                // absorb.
                new AndroidPickerView(Activity)
                    .SetStatusPicker(spnInspectionStatus, INSPECTIONStatus, inspectionVM.InspectionStatus);

                // The badge colour comes from the model's InspectionStatusColor, so it changes
                // with each status refresh.
                CustomColor.SetRoundedTextView(Activity, txtStatusColor, ShapeType.Rectangle, 20f, inspectionVM.InspectionStatusColor, Resource.Color.colorWhite, 0);
                // Styles the spinner's dropdown; the following InvalidateOptionsMenu rebuilds the
                // menu for the new status.
                CustomColor.SpinnerPopupBg(Activity, spnInspectionStatus, ShapeType.Rectangle, 20f, Resource.Color.colorWhite, Resource.Color.colorPrimary, 0);

                ((AppCompatActivity)Activity).InvalidateOptionsMenu();
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        public void OnClick(View v)
        {
            try
            {
                switch (v.Id)
                {
                    // The main button toggles the small menu according to the static flag.
                    case Resource.Id.fab_main:
                        if (!isFabOpen)
                        {
                            ShowFabMenu();
                        }
                        else
                        {
                            HideFabMenu();
                        }
                        break;
                    case Resource.Id.bg_fab_menu:
                        HideFabMenu();
                        break;
                    case Resource.Id.fab_attachment:
                        // Without upload permission a tap does nothing. ShowFabMenu already
                        // disables this button in that case.
                        if (QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_UPLOAD))
                        {
                            var intent = new Intent(Activity, typeof(AttachmentsActivity));
                            intent.PutExtra("entityId", inspectionID);
                            intent.PutExtra("moduleName", "Inspection");
                            // This is the Fragment's own single-argument StartActivity, not the
                            // callback overload above, so no result handler is stored.
                            StartActivity(intent);
                        }
                        break;
                    case Resource.Id.fab_comments:
                        var cmtIntent = new Intent(Activity, typeof(CommentActivity));
                        cmtIntent.PutExtra("Id", inspectionID);
                        cmtIntent.PutExtra("Module", "Inspection");
                        // Started through the host activity, so any result goes to the activity
                        // and not to this fragment.
                        Activity.StartActivity(cmtIntent);
                        break;
                }
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void HideFabMenu()
        {
            try
            {
                // The flag is cleared before the animations so FabAnimatorListener sees it at
                // their end and hides the rows. If ShowFabMenu runs first, the flag is true again
                // and the rows stay visible.
                isFabOpen = false;
                fabMain.Animate().Rotation(0f);
                bgFabMenu.Animate().Alpha(0f);
                // Set to Gone right after the fade starts, so the background disappears without
                // waiting for the alpha animation to finish.
                bgFabMenu.Visibility = ViewStates.Gone;

                CloseAnimation(viewAttachment);
                CloseAnimation(viewComments);

                // viewAttachment.Animate() returns the same animator CloseAnimation just started,
                // so this adds the listener to that slide-back. When it ends, the listener hides
                // both rows.
                viewAttachment.Animate().TranslationY(0f).SetListener(new FabAnimatorListener(viewAttachment, viewComments));

            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Slides a row back to its resting position and clears any rotation.
        /// </summary>
        private void CloseAnimation(View fab)
        {
            try
            {
                fab.Animate().TranslationY(0f).Rotation(0f);
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The rows are made visible before they slide up; HideFabMenu's listener hides them again
        /// once they slide back.
        /// </summary>
        private void ShowFabMenu()
        {
            try
            {
                isFabOpen = true;

                viewAttachment.Visibility = ViewStates.Visible;
                viewComments.Visibility = ViewStates.Visible;
                fabComments.Visibility = ViewStates.Visible;
                // The attachment button stays visible but is disabled without upload permission.
                fabAttachment.Enabled = QuarevikAMPermission.IsUserAllowed("Inspection", Config.ACTION_UPLOAD);

                bgFabMenu.Visibility = ViewStates.Visible;
                // Turns the main button to 135 degrees while open; HideFabMenu turns it back to 0.
                fabMain.Animate().Rotation(135.0f);
                bgFabMenu.Animate().Alpha(1f);

                // Negative Y moves each row upward by its own dimension resource, so the two rows
                // stop at different heights above the main button.
                viewAttachment.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.assetMenuTranslationAttachment)).Rotation(0f);
                viewComments.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.assetMenuTranslationComment)).Rotation(0f);
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }


        /// <summary>
        /// Hides the given views when an animation ends, but only while the static isFabOpen flag
        /// says the menu is closed. The other callbacks do nothing.
        /// </summary>
        class FabAnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
        {
            private View[] viewsToHide;

            public FabAnimatorListener(params View[] viewsToHide)
            {
                this.viewsToHide = viewsToHide;
            }


            public void OnAnimationCancel(Animator animation)
            {

            }

            public void OnAnimationEnd(Animator animation)
            {
                // The flag is read when the animation ends, not when the listener was made, so
                // reopening mid-animation keeps the rows.
                if (!isFabOpen)
                {
                    foreach (var view in viewsToHide)
                    {
                        view.Visibility = ViewStates.Gone;
                    }
                }
            }

            public void OnAnimationRepeat(Animator animation)
            {
            }

            public void OnAnimationStart(Animator animation)
            {
            }
        }

        /// <summary>
        /// Runs synchronously and reads the inspectionVM field, not its parameter; its callers
        /// assign the field first. It reselects the saved status and refreshes the header.
        /// </summary>
        public void UpdateInspectionAsync(InspectionVM insp)
        {
            try
            {
                int index = -1;
                index = this.INSPECTIONStatus.FindIndex(r => r.Text == inspectionVM.InspectionStatus);
                spnInspectionStatus.SetSelection(index);

                // UpdateView leads to InitInspectionStatus, which refills the spinner and selects
                // the status again once the lookups arrive.
                UpdateView();
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Handles results for activities started from this fragment. Results without data or not
        /// OK are ignored, and any stored callback stays in place.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (data != null)
                {
                    if (resultCode == (int)Result.Ok)
                    {
                        // An "inspection" extra takes precedence. The returned JSON replaces the
                        // model and refreshes the header and pages, and the stored callback is not
                        // run.
                        if (!string.IsNullOrEmpty(data.GetStringExtra("inspection")))
                        {
                            inspectionVM = JsonConvert.DeserializeObject<InspectionVM>(data.GetStringExtra("inspection"));
                            UpdateInspectionAsync(inspectionVM);
                            // The adapter exists only after a successful load, hence the null
                            // check.
                            if (inspectionPagesAdapter != null)
                            {
                                inspectionPagesAdapter.UpdateInspection(inspectionVM);
                            }
                        }
                        else
                        {
                            if (_resultCallback != null)
                            {
                                _resultCallback(requestCode, resultCode, data);
                                // Cleared after one call, so a later result cannot run the same
                                // handler twice.
                                _resultCallback = null;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Stored callback for the add-work-order launch. OnActivityResult has already checked that
        /// data is non-null and the result is OK.
        /// </summary>
        private async void OnActivityResultAsync(int requestCode, int resultCode, Intent data)
        {
            try
            {
                // 201 is the code AddNewWOToInspection passes; other codes are ignored.
                if (requestCode == 201)
                {
                    if (!string.IsNullOrWhiteSpace(data.GetStringExtra("workorder")))
                    {
                        var wo = JsonConvert.DeserializeObject<WorkOrderListVM>(data.GetStringExtra("workorder"));
                        List<int> woIds = new List<int>();
                        // The new work order's id is wrapped in a one-element list because
                        // AttachWOToInspection takes a list.
                        woIds.Add(wo.WOID);
                        await AttachWOToInspection(woIds);
                    }
                }
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async Task AttachWOToInspection(List<int> woIds)
        {
            try
            {
                // An empty list does nothing, so no request is sent.
                if (woIds.Any())
                {
                    // Links the work orders to this inspection: the inspection id goes in as
                    // TestId, together with its asset and the module name.
                    WorkOrderTestVM testVM = new WorkOrderTestVM()
                    {
                        AssetID = inspectionVM.AssetID,
                        ModuleName = "Inspection",
                        TestId = inspectionVM.InspectionID,
                        WOIds = woIds
                    };
                    // The service answers with the updated inspection, which replaces the field
                    // before the header and pages are refreshed.
                    inspectionVM = await inspectionService.AddWOToInspection(testVM);
                    UpdateInspectionAsync(inspectionVM);
                    if (inspectionPagesAdapter != null)
                    {
                        inspectionPagesAdapter.UpdateInspection(inspectionVM);
                    }
                }
            }
            catch (Exception exception)
            {
                var message = QuarevikAMExceptionHelper.Handle(exception);
                // The error dialog is given the exception's type name and a retry action that
                // calls this method again with the same ids.
                DialogAlert.Show(Activity, message, QuarevikAMCaption.Get("Common", "TitleError"

                    ), exception.GetType().ToString(), async () => { await AttachWOToInspection(woIds); });
            }

        }

    }
}
