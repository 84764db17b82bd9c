/*
 * Shows one assessment record in a fragment, with a collapsing toolbar, header text views, a
 * status spinner and a tabbed pager. The record ID comes from the constructor or the fragment
 * arguments, and OnActivityCreated loads the record through ConditionAssessmentService. UpdateView
 * then fills the header and starts InitAssessmentStatus, which fills the spinner and rebuilds the
 * options menu from the record's status and the user's permissions. Status changes from the
 * spinner or the reopen item go through UpdateCAStatus, which saves the record and reloads it.
 * Results from started activities return through OnActivityResult, either as an updated record or
 * through a stored one-shot callback.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Mapping;
using Newtonsoft.Json;
using WelveVo.Droid.Adapters.ConditionAssessment.WelveVo.Droid;
using WelveVo.Helpers;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace WelveVo.Droid
{
    public class CADetailFragment : Android.Support.V4.App.Fragment, View.IOnClickListener
    {
        /// <summary>
        /// Counts ItemSelected events from the status spinner. Spinner_ItemSelected acts only from
        /// the second event on, so the first event does not start a status change. The count is
        /// never reset, so after the first event every selection reaches SetAssessmentStatus.
        /// </summary>
        int statusTouch = 0;
        /// <summary>
        /// One-shot callback stored by StartActivity and called, then cleared, by OnActivityResult
        /// when an OK result has no "conditionAssessment" extra. Only one is held, so a second
        /// StartActivity before the first result replaces it.
        /// </summary>
        private Action<int, Result, Intent> _resultCallback;

        #region Private Variables
        /// <summary>
        /// Modify permission, read once in InItViews. It gates the status arrow, the spinner and
        /// the floating menu, and is passed to CAPagesAdapter.
        /// </summary>
        bool isUserAllowed;
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private Spinner spnCAStatus;
        private TabLayout tabLayout;
        /// <summary>
        /// Status options filled in InitAssessmentStatus and searched by Text to find spinner
        /// positions. Until they are filled the list is empty, so every FindIndex on it returns -1.
        /// </summary>
        private List<Models.Common.LookupVM> CAStatus = new List<Models.Common.LookupVM>();

        #region Menus
        IMenuItem mapItem;
        IMenuItem caItemInfo;
        IMenuItem caReopen;
        IMenuItem caMap;
        #endregion

        #region ViewItems
        private Toolbar caToolbar;
        private TextView txtDate;
        private TextView txtType;
        private TextView txtAssetNumber;
        private TextView txtStatusColor;
        private TextView txtArrow;
        ProgressDialog progress;
        private ViewPager pager;
        CAPagesAdapter caPagesAdapter;
        LinearLayout viewAttachment;
        LinearLayout viewComments;
        View bgFabMenu;
        /// <summary>
        /// Static, so the open state is shared by every instance of this fragment, and the nested
        /// FabAnimatorListener can read it without a reference to the fragment.
        /// </summary>
        private static bool isFabOpen = false;
        private FloatingActionButton fabMain;
        private FloatingActionButton fabComments;
        private FloatingActionButton fabAttachment;
        #endregion

        /// <summary>
        /// Set by the ID constructor and restored from the fragment arguments in OnCreate, so it
        /// survives when Android recreates the fragment.
        /// </summary>
        private int assessmentID;

        /// <summary>
        /// The loaded record. It is null until LoadConditionAssessment finishes and is replaced by
        /// UpdateCAStatus, OnActivityResult, OnActivityResultAsync and RefreshFragment.
        /// </summary>
        private Models.ConditionAssessment.ConditionAssessmentVM assessmentVM;
        private LookupService lookupService;
        private ConditionAssessmentService assessmentService;

        #endregion

        /// <summary>
        /// Set in InitAssessmentStatus: false for the close and cancel statuses, otherwise the
        /// modify permission.
        /// </summary>
        private bool isEnable = true;

        #region Constructors
        /// <summary>
        /// Android recreates this fragment through the parameterless constructor; the ID is kept
        /// in its arguments.
        /// </summary>
        public CADetailFragment()
        {
            assessmentService = ConditionAssessmentService.Instance;
            lookupService = LookupService.Instance;
        }
        /// <summary>
        /// Writes the ID both to the field and to the arguments under "assessmentID", the same key
        /// that OnCreate reads back.
        /// </summary>
        public CADetailFragment(int _AssessmentID) : this()
        {
            assessmentID = _AssessmentID;
            var args = new Bundle();
            args.PutInt("assessmentID", _AssessmentID);
            Arguments = args;
        }
        #endregion

        #region Fragment LifeCycle
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
            {
                // The field's current value is passed as the default, so a missing key leaves the
                // constructor value in place.
                assessmentID = Arguments.GetInt("assessmentID", assessmentID);
            }
            // Without this the fragment's OnCreateOptionsMenu and OnPrepareOptionsMenu would not
            // be called.
            HasOptionsMenu = true;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the container adds the returned view itself.
            var view = inflater.Inflate(Resource.Layout.fragment_condition_assessment_detail, container, false);
            // A failure during setup is shown in a dialog and the view is still returned, so any
            // view not found before the failure stays null.
            try
            {
                InItViews(view);
                SetDrawableLeftIcon();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return view;
        }

        /// <summary>
        /// async void lifecycle override: the base call runs at once and the load continues after
        /// the await. The progress dialog is closed on both the success path and the error path.
        /// </summary>
        public async override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // Kept in the progress field, because LoadConditionAssessment's error path
                // dismisses the same dialog.
                progress = ProgressBarLoader.show(this.Activity, "Please wait...");
                await LoadConditionAssessment();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        #endregion

        #region Init Methods

        /// <summary>
        /// Finds the views, wires their handlers and makes the fragment's toolbar the activity's
        /// support action bar. The host must be an AppCompatActivity; with any other host the cast
        /// throws and the catch shows the error.
        /// </summary>
        private void InItViews(View view)
        {
            try
            {
                AppCompatActivity appCompact = (AppCompatActivity)Activity;
                // Read only here, so a permission change takes effect only when the view is
                // created again.
                isUserAllowed = WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_MODIFY);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar_layout);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.app_bar);
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.ExpandedAppBarTitle);
                viewAttachment = view.FindViewById<LinearLayout>(Resource.Id.viewAttachment);
                viewComments = view.FindViewById<LinearLayout>(Resource.Id.viewComments);
                txtStatusColor = view.FindViewById<TextView>(Resource.Id.txt_status_color);
                tabLayout = view.FindViewById<TabLayout>(Resource.Id.tab_layout);
                txtDate = view.FindViewById<TextView>(Resource.Id.txtDate);
                txtType = view.FindViewById<TextView>(Resource.Id.txtType);
                txtAssetNumber = view.FindViewById<TextView>(Resource.Id.txtAssetNumber);
                txtArrow = view.FindViewById<TextView>(Resource.Id.txtArrow);
                spnCAStatus = view.FindViewById<Spinner>(Resource.Id.spn_ca_status);
                // Subscribed before the spinner has any items. statusTouch keeps the first
                // resulting event from starting a status change.
                spnCAStatus.ItemSelected += Spinner_ItemSelected;

                pager = (ViewPager)view.FindViewById(Resource.Id.pager);
                caToolbar = (Toolbar)view.FindViewById(Resource.Id.ca_toolbar);
                // From here on the activity's options menu, including the items this fragment
                // adds, lives on this toolbar.
                appCompact.SetSupportActionBar(caToolbar);

                // Only a MainActivity host reacts to the navigation icon, by calling ReplaceView.
                // Any other host does nothing.
                caToolbar.NavigationClick += (sender, e) =>
                {
                    if (Activity is MainActivity)
                    {
                        ((MainActivity)Activity).ReplaceView();
                    }
                };

                if (appCompact.SupportActionBar != null)
                {
                    appCompact.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    appCompact.SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                CustomColor.SetToolbarBgColor(this.Activity, Resource.Color.theme_accent, caToolbar);

                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(this.Activity, txtArrow, Resource.String.font_icon_arrow_down, Resource.Color.payneGrayFaded, 16, "quarevik.ttf");
                // The arrow opens the spinner drop-down only for users with the modify permission.
                txtArrow.Click += (a, c) =>
                {
                    if (isUserAllowed)
                    {
                        spnCAStatus.PerformClick();
                    }
                };

                fabComments = view.FindViewById<FloatingActionButton>(Resource.Id.fabComments);
                fabAttachment = view.FindViewById<FloatingActionButton>(Resource.Id.fabAttachment);
                fabMain = view.FindViewById<FloatingActionButton>(Resource.Id.fabMain);
                bgFabMenu = view.FindViewById<View>(Resource.Id.bg_fab_menu);

                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(this.Activity, fabMain, Resource.String.font_icon_relatedAssets, Resource.Color.theme_accent, 18);

                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(this.Activity, fabComments, Resource.String.font_icon_comments, Resource.Color.theme_accent, 14);

                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(this.Activity, fabAttachment, Resource.String.font_icon_attachment, Resource.Color.theme_accent, 14);
                // All four views share this fragment as their click listener, and OnClick tells
                // them apart by view Id.
                fabMain.SetOnClickListener(this);
                bgFabMenu.SetOnClickListener(this);
                fabAttachment.SetOnClickListener(this);
                fabComments.SetOnClickListener(this);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Puts font icons at the left of the header text views. UpdateView sets the asset number
        /// icon again after it changes that text.
        /// </summary>
        private void SetDrawableLeftIcon()
        {
            try
            {
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(this.Activity, txtType, Resource.String.font_icon_treefell, Resource.Color.payneGray, 16, "quarevik.ttf");
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(this.Activity, txtAssetNumber, Resource.String.font_icon_barcode, Resource.Color.payneGray, 16, "quarevik.ttf");
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(this.Activity, txtDate, Resource.String.font_icon_calendar, Resource.Color.payneGray, 16, "quarevik.ttf");
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        #endregion

        #region Menu Options

        /// <summary>
        /// Runs each time the menu is shown and hides these host items. The action_map item is
        /// hidden as well, so the map is reached through the action_camap item that
        /// OnCreateOptionsMenu sets up.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                // FindItem returns null when an ID is not in the menu. The call on it would then
                // throw, and the catch shows the error.
                menu.FindItem(Resource.Id.action_select).SetVisible(false);
                menu.FindItem(Resource.Id.action_quick_find).SetVisible(false);
                menu.FindItem(Resource.Id.action_new).SetVisible(false);
                menu.FindItem(Resource.Id.action_sync).SetVisible(false);

                mapItem = menu.FindItem(Resource.Id.action_map);

                mapItem.SetVisible(false);
                WelveVo.Droid.AndroidHelper.FontIcons.SetMenuIcon(this.Context, mapItem, Resource.String.font_icon_map, Resource.Color.accent, 24);
                base.OnPrepareOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Runs when the menu is first built and again after each InvalidateOptionsMenu.
        /// LoadConditionAssessment and InitAssessmentStatus call that once the record is loaded, so
        /// the status branch here sees the current assessmentVM. Before the load, assessmentVM is
        /// null and the not-closed branch runs.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                inflater.Inflate(Resource.Menu.ca_detail_menu, menu);

                caMap = menu.FindItem(Resource.Id.action_camap);
                caItemInfo = menu.FindItem(Resource.Id.action_ca_details);
                caReopen = menu.FindItem(Resource.Id.action_reopen);

                #region MenuItemCustom
                // Hidden by default; only the closed-status branch below can show it again.
                caReopen.SetVisible(false);

                // The delete item is shown only when online and the user may delete.
                menu.FindItem(Resource.Id.action_delete).SetVisible(!Config.IS_OFFLINE && WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_DELETE));
                // When offline, only the info item is changed here. The delete item is already
                // hidden by the line above.
                if (!Config.IS_OFFLINE)
                {
                    // The comparison is done in lower case, so "Close" and "CLOSE" both match. A
                    // null assessmentVM goes to the else branch, while a null CAStatus throws into
                    // the catch.
                    if (assessmentVM != null && assessmentVM.CAStatus.ToLower().Equals("close"))
                    {
                        caItemInfo.SetVisible(false);
                        // Reopen needs both the modify and the reopen permission.
                        caReopen.SetVisible(WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_MODIFY) && WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_REOPEN));
                        // The title is set as a span so that it carries its own text color.
                        SpannableString title = new SpannableString("Reopen");
                        title.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.ParseColor("#191919")), 0, title.Length(), 0);
                        caReopen.SetTitle(title);
                    }
                    else
                    {
                        caItemInfo.SetVisible(true);
                        menu.FindItem(Resource.Id.action_add_workorder).SetVisible(WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_ADD));
                        // This branch runs only online, so the value matches the one set above
                        // from the delete permission alone.
                        menu.FindItem(Resource.Id.action_delete).SetVisible(WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_DELETE));
                        WelveVo.Droid.AndroidHelper.FontIcons.SetMenuIcon(this.Context, caItemInfo, Resource.String.font_icon_informationcircle, Resource.Color.accent, 24);
                    }

                    WelveVo.Droid.AndroidHelper.FontIcons.SetMenuIcon(this.Context, caMap, Resource.String.font_icon_map, Resource.Color.accent, 24);
                    // CAMapVisibility depends on the loaded record, so this item only becomes
                    // visible after the menu is rebuilt with assessmentVM set.
                    caMap.SetVisible(CAMapVisibility());
                }
                else
                {
                    caItemInfo.SetVisible(false);
                }
                #endregion

            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }
        /// <summary>
        /// Returns true only when the map view is enabled for the module and the asset has either
        /// both Latitude and Longitude, or a ShapeFileId and a non-empty UniqueValue. For example,
        /// Latitude set, Longitude null, ShapeFileId 5 and UniqueValue "A1" passes through the
        /// second test. Any exception returns false after the error dialog.
        /// </summary>
        private bool CAMapVisibility()
        {
            try
            {
                if (ViewHelper.IsMapViewEnabled(lookupService, "ConditionAssessment"))
                {
                    if ((assessmentVM != null && assessmentVM.Asset != null && assessmentVM.Asset.Address != null && (assessmentVM.Asset.Address.Latitude.HasValue && assessmentVM.Asset.Address.Longitude.HasValue)) ||
                        (assessmentVM != null && assessmentVM.Asset != null && (assessmentVM.Asset.ShapeFileId.HasValue && !string.IsNullOrEmpty(assessmentVM.Asset.UniqueValue))))
                    {
                        return true;
                    }
                    return false;
                }

                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }
        /// <summary>
        /// The record is set on MainActivity before DisplayMap is called, so it is already in place
        /// when the map is shown. Any other host does nothing.
        /// </summary>
        private void OpenCAOnMap()
        {
            try
            {
                if (Activity is MainActivity)
                {
                    var activity = (MainActivity)Activity;
                    activity.assessmentVM = assessmentVM;
                    activity.DisplayMap("CADetailFragment");
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// The returned task is not awaited, so this method returns true at once, marking every
        /// item as handled, while a reopen may still be running. This try only sees what the
        /// handler throws before its first await.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                OnOptionsItemSelectedAsync(item);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return true;
        }
        /// <summary>
        /// Dispatches on the menu item ID. The catch rethrows unchanged, and each status update
        /// catches its own errors inside UpdateCAStatus.
        /// </summary>
        private async Task OnOptionsItemSelectedAsync(IMenuItem item)
        {

            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.action_add_workorder:
                        progress = ProgressBarLoader.show(this.Activity, "Please wait...");
                        // AddNewWOToCA only starts the activity and returns, so the dialog is
                        // dismissed as soon as the intent is sent. The result arrives later
                        // through OnActivityResult.
                        AddNewWOToCA();
                        ProgressBarLoader.Dismiss(progress);
                        break;
                    case Resource.Id.action_delete:
                        DeleteConditionAssessment();
                        break;
                    case Resource.Id.action_reopen:
                        // Reopen passes "Open" straight to UpdateCAStatus, without the spinner's
                        // confirmation dialog.
                        await UpdateCAStatus("Open");
                        break;
                    case Resource.Id.action_camap:
                        OpenCAOnMap();
                        break;
                    default:
                        break;
                }
                base.OnOptionsItemSelected(item);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Load Methods

        /// <summary>
        /// Fills the toolbar title and the header from assessmentVM, then starts
        /// InitAssessmentStatus for the spinner. It is called after each load, status update,
        /// activity result and RefreshFragment.
        /// </summary>
        private void UpdateView()
        {
            try
            {
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.Title = assessmentVM?.AssesmentNumber;

                txtType.Text = string.IsNullOrEmpty(assessmentVM?.AssesmentTypeName) ? WelveVo.Helpers.QuarevikAMCaption.Get("Common", "LblNoTypeMapped") : assessmentVM?.AssesmentTypeName;

                // The test is true when assessmentVM or its date is null. In that case the two
                // captions are joined with a space. Otherwise the date is formatted in the current
                // culture's short date form.
                txtDate.Text = assessmentVM?.AssesmentDate == null ? string.Join(" ", WelveVo.Helpers.QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblDate")) : assessmentVM?.AssesmentDate.ToShortDateString();

                // With no asset the text view keeps whatever it showed before.
                if (assessmentVM?.Asset != null)
                {
                    txtAssetNumber.Text = assessmentVM?.Asset?.AssetNumber;
                }
                if (Activity is AppCompatActivity)
                {
                    WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(this.Activity, txtAssetNumber, Resource.String.font_icon_barcode, Resource.Color.payneGray, 16, "quarevik.ttf");
                }
                // async void, so UpdateView returns before the lookups are fetched and the spinner
                // is filled.
                InitAssessmentStatus();

            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// async void: UpdateView does not wait for this method, so its own handler shows any
        /// error. The lookups must be fetched before GetOptions returns the status list.
        /// </summary>
        private async void InitAssessmentStatus()
        {
            try
            {
                // Only the "CAStatus" lookup is requested. GetOptions below reads from these
                // lookups, so it must come after this await.
                await lookupService.FetchMasterLookups(false, new[] { "CAStatus" });
                // Detached while the lookups were fetched: nothing is left to draw on.
                if (Activity == null) return;
                // Only "close" locks the spinner and hides the arrow. Both branches load the same
                // option list.
                var listCompleted = new string[] { "close" };

                // A null assessmentVM or CAStatus throws here, and the catch shows the error.
                if (listCompleted.Contains(assessmentVM.CAStatus.ToLower()))
                {
                    CAStatus = lookupService.GetOptions("CAStatus").ToList();
                    spnCAStatus.Enabled = false;
                    txtArrow.Visibility = ViewStates.Gone;
                }
                else
                {
                    CAStatus = lookupService.GetOptions("CAStatus").ToList();
                    spnCAStatus.Enabled = true;
                    txtArrow.Visibility = ViewStates.Visible;
                    // For statuses that are not closed, the spinner and the floating button follow
                    // the modify permission.
                    if (!isUserAllowed)
                    {
                        fabMain.Visibility = ViewStates.Gone;
                        spnCAStatus.Enabled = false;
                    }
                    else
                    {
                        fabMain.Visibility = ViewStates.Visible;
                        spnCAStatus.Enabled = true;
                    }
                }


                // Close and cancel both hide the floating menu and clear isEnable, so comments and
                // attachments cannot be added in either state. Otherwise both follow the modify
                // permission, as in the block above.
                var testCompleted = new string[] { "close", "cancel" };

                // This check overrides the floating button visibility set above. For example,
                // status "Cancel" with modify permission leaves the spinner enabled and the arrow
                // visible, but hides the floating button and sets isEnable to false.
                if (testCompleted.Contains(assessmentVM.CAStatus.ToLower()))
                {
                    isEnable = false;
                    fabMain.Visibility = ViewStates.Gone;
                }
                else
                {
                    isEnable = isUserAllowed;
                    fabMain.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;
                }
                // Fills the spinner from CAStatus with the record's current status selected. See
                // statusTouch for how the selection events that follow are counted.
                new AndroidPickerView(Activity).SetStatusPicker(spnCAStatus, CAStatus, assessmentVM.CAStatus);

                // The status badge is drawn from the record's CAStatusColor.
                CustomColor.SetRoundedTextView(this.Activity, txtStatusColor, Android.Graphics.Drawables.ShapeType.Rectangle, 20, assessmentVM.CAStatusColor, Resource.Color.theme_accent, 0);
                CustomColor.SpinnerPopupBg(this.Activity, spnCAStatus, Android.Graphics.Drawables.ShapeType.Rectangle, 20, Resource.Color.theme_accent, Resource.Color.text_color_primary, 0);
                // Rebuilds the options menu so that the reopen, info and map items match the
                // status just shown.
                Activity.InvalidateOptionsMenu();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Sends the asset as indented JSON under "asset", with the module name. Request code 201
        /// and OnActivityResultAsync form the pair that OnActivityResult passes the result to.
        /// assessmentVM must already be loaded.
        /// </summary>
        private void AddNewWOToCA()
        {
            var intent = new Intent(Activity, typeof(WorkOrderAddActivity));
            intent.PutExtra("ModuleName", "ConditionAssessment");
            intent.PutExtra("asset", JsonConvert.SerializeObject(assessmentVM.Asset, Formatting.Indented));
            StartActivity(intent, OnActivityResultAsync, 201);
        }
        /// <summary>
        /// Stores the callback, then starts the activity through the fragment, so the result comes
        /// back to this fragment's OnActivityResult. The one-argument call in OnClick binds to the
        /// base StartActivity, because resultCallback has no default value.
        /// </summary>
        public void StartActivity(Intent intent, Action<int, Result, Intent> resultCallback, int requestCode = 0)
        {
            _resultCallback = resultCallback;
            this.StartActivityForResult(intent, requestCode);
        }
        /// <summary>
        /// Asks for confirmation, then on OK checks CanDeleteConditionAssesment before
        /// DeleteConditionAssesment. After a successful delete a MainActivity host leaves this view
        /// through ReplaceView. A refused delete shows a toast, and a false result from the delete
        /// itself shows nothing. Errors inside the OK handler only close its progress dialog.
        /// </summary>
        private void DeleteConditionAssessment()
        {
            try
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
                builder.SetMessage(QuarevikAMCaption.Get("ConditionAssessment", "LblDelConfirmMessage"));
                builder.SetTitle(QuarevikAMCaption.Get("ConditionAssessment", "LblConfirmDelete"));

                builder.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async (sender, e) =>
                {
                    var progressBar = ProgressBarLoader.show(this.Activity, "Please wait...");
                    try
                    {
                        if (await assessmentService.CanDeleteConditionAssesment(assessmentID))
                        {
                            if (await assessmentService.DeleteConditionAssesment(assessmentID))
                            {
                                if (Activity is MainActivity)
                                {
                                    ((MainActivity)Activity).ReplaceView();
                                }
                            }
                        }
                        else
                        {
                            Toast.MakeText(this.Activity, QuarevikAMCaption.Get("ConditionAssessment", "CADeleteFailMsg"), ToastLength.Short)
                                .Show();
                        }
                        ProgressBarLoader.Dismiss(progressBar);
                    }
                    catch
                    {
                        ProgressBarLoader.Dismiss(progressBar);
                    }
                });

                // Cancel only closes the dialog.
                builder.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), (sender, e) => { });
                Dialog dialog = builder.Create();
                CustomColor.SetRoundedDialog(Activity, dialog, Android.Graphics.Drawables.ShapeType.Rectangle, 30, Resource.Color.theme_accent, Resource.Color.red, 0);
                dialog.Show();
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }



        }
        /// <summary>
        /// Needs InItViews to have run, because it uses pager and tabLayout. A null record or an ID
        /// of 0 goes to RecordNotFound. Otherwise the adapter is built once and refreshed on later
        /// loads, unless UpdateCAStatus cleared it first so that a new adapter is built.
        /// </summary>
        private async Task LoadConditionAssessment()
        {
            try
            {
                assessmentVM = await assessmentService.GetAssessmentForID(assessmentID);
                if (assessmentVM == null || assessmentVM?.AssesmentID == 0)
                {
                    // Any host other than MainActivity makes this cast throw into the catch. A
                    // detached fragment, where Activity is null, does nothing.
                    MainActivity activity = (MainActivity)Activity;
                    if (activity != null)
                    {
                        activity.RecordNotFound();
                        return;
                    }
                }
                else
                {
                    UpdateView();

                    // ViewPager raises limits below 1 to its default of 1, so neighbouring pages
                    // are still kept.
                    pager.OffscreenPageLimit = 0;

                    if (caPagesAdapter == null)
                    {
                        caPagesAdapter = new CAPagesAdapter(ChildFragmentManager, assessmentVM, 4, isUserAllowed);
                    }
                    else if (assessmentVM != null)
                    {
                        caPagesAdapter.UpdateAssessment(assessmentVM);
                    }

                    pager.Adapter = caPagesAdapter;
                    // Builds the tabs from the adapter's pages and links tab selection to the
                    // pager.
                    tabLayout.SetupWithViewPager(pager);
                    Activity.InvalidateOptionsMenu();
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        #endregion

        #region Spinner events
        private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // The count is incremented before the test, so the first event is skipped and the
                // second and later events are handled. The spinner cast below is not used further.
                if (++statusTouch > 1)
                {
                    var spinner = (Spinner)sender;
                    SetAssessmentStatus(e.Position);

                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }

        }
        /// <summary>
        /// The position is read outside the try, so a failure there goes to Spinner_ItemSelected's
        /// catch. The change needs the per-status permission from ViewHelper.IsUserAllowed. The
        /// difference test is a substring match on the current status, so choosing the status
        /// already shown does nothing. A refused change moves the spinner back to the saved status.
        /// </summary>
        private void SetAssessmentStatus(int position)
        {
            string caStatus = spnCAStatus.GetItemAtPosition(position).ToString();

            try
            {
                if (ViewHelper.IsUserAllowed(Activity, "ConditionAssesment", caStatus))
                {
                    if (!assessmentVM.CAStatus.Contains(caStatus))
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);
                        builder.SetMessage(QuarevikAMCaption.Get("WorkOrder", "MsgWOStatusCOnfirm"));
                        builder.SetTitle(QuarevikAMCaption.Get("WorkOrder", "TitleWorkOrderConfirm"));

                        // UpdateCAStatus has its own catch, so an error while saving is shown
                        // there.
                        builder.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async (sender, e) =>
                        {
                            await UpdateCAStatus(caStatus);
                        });

                        // Cancel moves the spinner back to the position of the saved status.
                        builder.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), (sender, e) =>
                        {
                            int stsPos = -1;
                            stsPos = CAStatus.FindIndex(r => r.Text == assessmentVM.CAStatus);
                            spnCAStatus.SetSelection(stsPos);
                        });
                        Dialog dialog = builder.Create();
                        CustomColor.SetRoundedDialog(Activity, dialog, Android.Graphics.Drawables.ShapeType.Rectangle, 30, Resource.Color.theme_accent, Resource.Color.red, 0);
                        dialog.Show();
                    }
                }
                else
                {
                    int statusPos = -1;
                    statusPos = CAStatus.FindIndex(r => r.Text == assessmentVM.CAStatus);
                    spnCAStatus.SetSelection(statusPos);
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// A "Close" request with details is refused when the summed ACI is "0.00", or, through the
        /// second test, when any condition value is missing or not positive. These checks compare
        /// with "Close" exactly, case included. Any other status is saved directly. Whichever case
        /// runs, the header is redrawn and the record is reloaded, so the screen shows what is
        /// stored.
        /// </summary>
        private async Task UpdateCAStatus(string status)
        {
            try
            {
                progress = ProgressBarLoader.show(this.Activity, "Please wait...");
                // Example: two details with WeightedACI null and 0 sum to 0, so CalculateACI
                // returns "0.00" and only the warning dialog is shown. The dialog's callback just
                // returns, so nothing is saved.
                if (assessmentVM.CAAssessmentDetails != null && assessmentVM.CAAssessmentDetails.Count > 0 && status.Equals("Close") && CalculateACI() == "0.00")
                {

                    DialogAlert.ShowConfirmationPositiveClick(this.Activity, WelveVo.Helpers.QuarevikAMCaption.Get("ConditionAssessment", "MsgWeightedACIZero"),
                        WelveVo.Helpers.QuarevikAMCaption.Get("ConditionAssessment", "TtlConfirmStatusChange"), () =>
                        {
                            return;
                        });

                }
                else if ((status.Equals("Close") && HaveAllConditionalValue()) || !status.Equals("Close"))
                {
                    assessmentVM.CAStatus = status;
                    // The record returned by the service replaces assessmentVM, and the reload
                    // below fetches it again.
                    assessmentVM = await assessmentService.UpdateConditionAssessment(assessmentVM);

                }
                else
                {
                    DialogAlert.ShowConfirmationPositiveClick(this.Activity, WelveVo.Helpers.QuarevikAMCaption.Get("ConditionAssessment", "MsgACIZero"),
                        WelveVo.Helpers.QuarevikAMCaption.Get("ConditionAssessment", "TtlConfirmStatusChange"), () =>
                        {
                            return;
                        });
                    // Moves the spinner to the position of the requested status.
                    int statusPos = -1;
                    statusPos = CAStatus.FindIndex(r => r.Text == status);
                    spnCAStatus.SetSelection(statusPos);
                }

                UpdateView();
                // Clearing the adapter makes LoadConditionAssessment build a new CAPagesAdapter
                // rather than call UpdateAssessment.
                caPagesAdapter = null;

                await LoadConditionAssessment();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// True when every detail has a ConditionValue above 0. A null record, a null list or an
        /// empty list also gives true. For example, values 2 and null give false, and so do 2 and
        /// 0.
        /// </summary>
        public bool HaveAllConditionalValue()
        {
            if (assessmentVM != null && assessmentVM.CAAssessmentDetails != null)
            {
                foreach (var item in assessmentVM.CAAssessmentDetails)
                {
                    if (item.ConditionValue.HasValue)
                    {
                        if (item.ConditionValue.Value <= 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sums WeightedACI, taking null as 0, and rounds to two places after each addition. For
        /// example, 1.234 then 0.5 gives 1.23, then 1.73. A total of exactly 0 returns "0.00", and
        /// any other total uses double.ToString in the current culture, so 1.5 gives "1.5".
        /// UpdateCAStatus compares the result with the string "0.00".
        /// </summary>
        public string CalculateACI()
        {
            double aCI = 0;
            if (assessmentVM != null && assessmentVM.CAAssessmentDetails != null)
            {
                foreach (var item in assessmentVM.CAAssessmentDetails)
                {
                    var value = item.WeightedACI != null ? item.WeightedACI.Value : 0;
                    aCI = Math.Round(aCI + value, 2);
                }
            }
            if (aCI != 0)
            {
                return aCI.ToString();
            }
            return "0.00";
        }
        #endregion

        #region Onclick Events
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                // The main button toggles the menu on the static isFabOpen flag.
                case Resource.Id.fabMain:
                    if (!isFabOpen)
                    {
                        ShowFabMenu();
                    }
                    else
                    {
                        HideFabMenu();
                    }
                    break;
                // Tapping the dimmed background closes the menu.
                case Resource.Id.bg_fab_menu:
                    HideFabMenu();
                    break;
                case Resource.Id.fabAttachment:
                    // Without the upload permission nothing happens, and ShowFabMenu also disables
                    // this button.
                    if (WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_UPLOAD))
                    {
                        var intent = new Intent(this.Activity, typeof(AttachmentsActivity));
                        intent.PutExtra("entityId", assessmentID);
                        intent.PutExtra("moduleName", "ConditionAssesment");
                        StartActivity(intent);
                    }
                    break;
                case Resource.Id.fabComments:
                    Intent commentIntent = new Intent(Activity, typeof(CommentActivity));
                    commentIntent.PutExtra("Id", assessmentID);
                    commentIntent.PutExtra("Module", "ConditionAssesment");
                    // Started through the activity, so any result goes to the activity and not to
                    // this fragment's OnActivityResult.
                    Activity.StartActivity(commentIntent);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hides the given views when an animation ends, but only while isFabOpen is false, so
        /// reopening the menu during the closing animation leaves them visible.
        /// </summary>
        private class FabAnimatorListener : Java.Lang.Object, Android.Animation.Animator.IAnimatorListener
        {
            private View[] viewsToHide;

            public FabAnimatorListener(params View[] viewsToHide)
            {
                this.viewsToHide = viewsToHide;
            }

            public void OnAnimationCancel(Android.Animation.Animator animation)
            {
            }

            public void OnAnimationEnd(Android.Animation.Animator animation)
            {
                // isFabOpen is static, so the nested class reads it directly.
                if (!isFabOpen)
                {
                    foreach (View view in viewsToHide)
                    {
                        view.Visibility = ViewStates.Gone;
                    }
                }
            }

            public void OnAnimationRepeat(Android.Animation.Animator animation)
            {
            }

            public void OnAnimationStart(Android.Animation.Animator animation)
            {
            }
        }

        /// <summary>
        /// The flag is cleared first so that the listener sees the menu as closed. The background
        /// is hidden at once, without waiting for its fade. The listener is put on viewAttachment's
        /// animator and hides both containers when that animation ends.
        /// </summary>
        private void HideFabMenu()
        {
            isFabOpen = false;
            fabMain.Animate().Rotation(0);
            bgFabMenu.Animate().Alpha(0);
            bgFabMenu.Visibility = ViewStates.Gone;

            CloseAnimation(viewAttachment);
            CloseAnimation(viewComments);

            // A ViewPropertyAnimator keeps its listener for later animations, so the opening
            // animation in ShowFabMenu also reaches this listener. The isFabOpen test in
            // OnAnimationEnd keeps that from hiding the views.
            viewAttachment.Animate().TranslationY(0).SetListener(new FabAnimatorListener(viewAttachment, viewComments));


        }

        private void CloseAnimation(View fab)
        {
            fab.Animate().TranslationY(0).Rotation(0);
        }

        /// <summary>
        /// Makes the containers visible before they slide up by the standard_55 and standard_45
        /// dimensions. Negative TranslationY moves them upward. The main button rotates to 135
        /// degrees, and HideFabMenu turns it back to 0.
        /// </summary>
        private void ShowFabMenu()
        {
            isFabOpen = true;
            viewAttachment.Visibility = ViewStates.Visible;
            viewComments.Visibility = ViewStates.Visible;
            fabComments.SetVisibility(ViewStates.Visible);
            fabAttachment.Enabled = WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_UPLOAD);
            bgFabMenu.Visibility = ViewStates.Visible;
            fabMain.Animate().Rotation(135);

            bgFabMenu.Animate().Alpha(1);
            viewAttachment.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_55)).Rotation(0);
            viewComments.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_45)).Rotation(0);




        }
        /// <summary>
        /// Runs synchronously. The spinner position comes from the argument, while UpdateView then
        /// redraws from the assessmentVM field, which every caller shown here has just set to that
        /// same argument.
        /// </summary>
        public void UpdateCAAsync(ConditionAssessmentVM assessment)
        {
            int statusPos = -1;
            statusPos = CAStatus.FindIndex(r => r.Text == assessment.CAStatus);
            spnCAStatus.SetSelection(statusPos);
            UpdateView();
        }
        #endregion

        #region ActivityResult        
        /// <summary>
        /// Acts only on an OK result with data. A "conditionAssessment" extra takes priority and
        /// replaces the record, and the stored callback then stays in place. Otherwise the callback
        /// is called once and cleared.
        /// </summary>
        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (data != null && resultCode == Result.Ok)
                {
                    if (!string.IsNullOrEmpty(data.GetStringExtra("conditionAssessment")))
                    {
                        assessmentVM = JsonConvert.DeserializeObject<ConditionAssessmentVM>(data.GetStringExtra("conditionAssessment"));
                        UpdateCAAsync(assessmentVM);

                        if (caPagesAdapter != null)
                        {
                            caPagesAdapter.UpdateAssessment(assessmentVM);
                        }
                    }

                    else if (_resultCallback != null)
                    {
                        _resultCallback(requestCode, resultCode, data);
                        _resultCallback = null;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Handles only request code 201. data is not null here, because OnActivityResult checks it
        /// before calling. The work order's WOID is attached, then the record is fetched again and
        /// the spinner, header and pages are refreshed.
        /// </summary>
        private async void OnActivityResultAsync(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                if (requestCode == 201)
                {
                    if (!string.IsNullOrWhiteSpace(data.GetStringExtra("workorder")))
                    {
                        progress = ProgressBarLoader.show(this.Activity, "Please wait...");
                        var workOrder = JsonConvert.DeserializeObject<WorkOrderListVM>(data.GetStringExtra("workorder"));
                        List<int> woIds = new List<int>();
                        woIds.Add(workOrder.WOID);

                        await AttachWOToCA(woIds);
                        assessmentVM = await assessmentService.GetAssessmentForID(assessmentID);
                        UpdateCAAsync(assessmentVM);
                        if (caPagesAdapter != null)
                        {
                            caPagesAdapter.UpdateAssessment(assessmentVM);
                        }
                        ProgressBarLoader.Dismiss(progress);
                    }
                }
            }
            catch (Exception ex)
            {
                // The dialog opened above is the field progress, so the error path closes it.
                ProgressBarLoader.Dismiss(this.progress);
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
        /// <summary>
        /// Ignored until a load has created the adapter, and when the record is null. Otherwise the
        /// given record replaces assessmentVM and is pushed to the pages and the header.
        /// </summary>
        public void RefreshFragment(ConditionAssessmentVM _conditionAssessment)
        {
            try
            {
                if (caPagesAdapter != null && _conditionAssessment != null)
                {
                    assessmentVM = _conditionAssessment;
                    caPagesAdapter.UpdateAssessment(this.assessmentVM);
                    UpdateView();
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// An empty list makes no call. The request carries the asset ID, the module name and the
        /// assessment ID as TestId.
        /// </summary>
        private async Task AttachWOToCA(List<int> woIds)
        {
            try
            {
                if (woIds.Any())
                {
                    WorkOrderTestVM workOrderTestVM = new WorkOrderTestVM()
                    {
                        AssetID = assessmentVM.AssetID,
                        ModuleName = "ConditionAssessment",
                        TestId = assessmentVM.AssesmentID,
                        WOIds = woIds
                    };
                    var status = await assessmentService.AddWOToConditionAssessment(workOrderTestVM);
                }
            }
            catch (Exception ex)
            {
                string msg = QuarevikAMExceptionHelper.Handle(ex);
                // The callback passed to the dialog calls AttachWOToCA again with the same IDs, so
                // a failure can be retried from the dialog.
                DialogAlert.Show(Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), ex.GetType().ToString(),
                    async () =>
                    {
                        await AttachWOToCA(woIds);
                    });
            }
        }

        #endregion
    }
}
