/*
 * Shows one service request in a detail screen: a collapsing header with its number, date, type,
 * priority and timing, an editable status spinner, tabbed pages, an options menu and a floating
 * action menu for comments and attachments. The SRID comes from the fragment arguments.
 * OnActivityCreated loads the request, and UpdateView fills the header and then runs InitSRStatus,
 * which fetches status lookups, applies status and permission rules, and invalidates the menu so
 * OnCreateOptionsMenu is rebuilt against the loaded status. A status change picked in the spinner
 * asks for confirmation and checks the mandatory custom fields for that status. It then either
 * saves through UpdateSRStatus or opens the custom-field editor and finishes in OnActivityResult.
 * The serviceRequest field is the shared model: every save or result replaces it, and the header
 * and pager adapter are then refreshed from it.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveVo.Droid
{
    /// <summary>
    /// Also serves as the click listener for the three floating buttons and the dimmed background
    /// behind the open FAB menu; OnClick tells them apart by view id.
    /// </summary>
    public class SRDetailFragment : Android.Support.V4.App.Fragment, View.IOnClickListener
    {
        // UI References
        #region UI REFERENCES
        private int statusTouch = 0;
        /// <summary>
        /// Status OptionID the user last confirmed in the status dialog;
        /// SetUDFMandatoryBasedOnStatus and CustomFieldContainsStatus match custom fields against
        /// it.
        /// </summary>
        private string srStatus;
        private bool isEnable = true;
        /// <summary>
        /// Result of the modify permission check made in InItViews; it gates the status spinner,
        /// the dropdown arrow and the custom-field editor.
        /// </summary>
        private bool isUserAllowed = false;
        // sr info
        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        /// <summary>
        /// Options currently bound to the status spinner. Spinner positions index into this list,
        /// so it has to be replaced together with the picker whenever InitSRStatus runs.
        /// </summary>
        private List<LookupVM> SRStatus = new List<LookupVM>();
        Spinner spnSRStatus;
        private TabLayout tabLayout;
        private IMenuItem mapItem;

        private IMenuItem srItemInfo;
        private IMenuItem srReopen;
        private IMenuItem srMap;
        Android.Support.V7.Widget.Toolbar srToolbar;

        /// <summary>
        /// Header views filled by UpdateView; txtArrow is the dropdown icon that opens the status
        /// spinner, and the lbl fields are the captions beside the response and days-active values.
        /// </summary>
        TextView txtDate, txtType, txtPriority, txtStatusColor, txtResponse, txtDaysActive, txtArrow, lblResponse, lbldaysActive;

        // progress
        ProgressDialog progress;

        // View Pager
        ViewPager pager;
        /// <summary>
        /// Created on the first successful load and reused afterwards; later loads and saves push
        /// the new model in through UpdateModel instead of building a new adapter.
        /// </summary>
        SRPagesAdapter srPagesAdapter;

        // Attachments and Comments views
        LinearLayout viewAttachment;
        LinearLayout viewComments;

        // Fab Widgets
        View bgFabMenu;
        /// <summary>
        /// Static, so the open/closed state is shared by every instance of this fragment;
        /// FabAnimatorListener reads it directly when the close animation ends.
        /// </summary>
        static bool isFabOpen = false;
        FloatingActionButton fabMain;
        FloatingActionButton fabComments;
        FloatingActionButton fabAttachment;
        #endregion

        #region FIELD
        // Initialize Models
        internal int SRID;
        /// <summary>
        /// Current request model. It stays null until LoadServiceRequest finishes, so menu building
        /// and page switching check it first.
        /// </summary>
        private ServiceRequestVM serviceRequest;
        private LookupService lookupService = null;
        private ServiceRequestService serviceRequestService = null;
        #endregion

        /// <summary>
        /// Parameterless constructor needed when Android recreates the fragment; it only picks up
        /// the shared service singletons, and the SRID is restored from Arguments in OnCreate.
        /// </summary>
        public SRDetailFragment()
        {
            serviceRequestService = ServiceRequestService.Instance;
            lookupService = LookupService.Instance;
        }

        /// <summary>
        /// Stores the id in the arguments bundle as well as the field, so the value survives when
        /// the framework recreates the fragment through the parameterless constructor.
        /// </summary>
        public SRDetailFragment(int _SRID) : this()
        {
            SRID = _SRID;
            var args = new Bundle();
            args.PutInt("SRID", _SRID);
            Arguments = args;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
            {
                // Falls back to the current field value when the bundle has no "SRID" key.
                SRID = Arguments.GetInt("SRID", SRID);
            }
            //Allows create multiple selection menu-item 
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Only inflates and wires the views here; the request data is loaded later in
        /// OnActivityCreated.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View serviceRequestView = inflater.Inflate(Resource.Layout.ServiceRequestDetailLayout, container, false);
            try
            {
                InItViews(serviceRequestView);

                // Font Icons Drawable Left
                SetDrawableLeftIcon();
            }
            catch (Exception ex)
            {
                // Any error while wiring views is turned into a message by the helper and shown in
                // an error dialog; the inflated view is still returned.
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return serviceRequestView;
        }

        /// <summary>
        /// async void lifecycle override: the base call runs first, then a blocking progress dialog
        /// stays up while the request loads. The dialog is dismissed on both the success and the
        /// error path.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");

                // load serviceRequest
                await LoadServiceRequest();

                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Finds every view, sets up the toolbar as the support action bar and attaches the click
        /// and selection handlers. It must run before LoadServiceRequest, because UpdateView and
        /// InitSRStatus use these fields.
        /// </summary>
        private void InItViews(View view)
        {
            var c = (AppCompatActivity)Activity;
            // Permissions
            isUserAllowed = QuarevikAMPermission.IsUserAllowed(SourceModuleKeys.ServiceRequest, Config.ACTION_MODIFY);

            /* Tab view CollapsingToolbar Layout and AppBarLayout */
            collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.sr_collapsing_toolbar);
            appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.sr_appbar);
            collapsingToolbarLayout.TitleEnabled = true;
            collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.collapsedAppBar);

            viewAttachment = view.FindViewById<LinearLayout>(Resource.Id.viewAttachment);
            viewComments = view.FindViewById<LinearLayout>(Resource.Id.viewComment);

            txtStatusColor = view.FindViewById<TextView>(Resource.Id.txtSRStatusColor);

            tabLayout = view.FindViewById<TabLayout>(Resource.Id.sr_tabs);

            // sr info header section
            txtDate = view.FindViewById<TextView>(Resource.Id.ServiceRequestDate);
            txtType = view.FindViewById<TextView>(Resource.Id.SRType);
            txtPriority = view.FindViewById<TextView>(Resource.Id.SRPriority);
            txtResponse = view.FindViewById<TextView>(Resource.Id.SRResponseTime);
            txtDaysActive = view.FindViewById<TextView>(Resource.Id.SRDaysActive);
            txtArrow = view.FindViewById<TextView>(Resource.Id.txtDownArrow);
            lblResponse = view.FindViewById<TextView>(Resource.Id.txtResponseTitle);
            lbldaysActive = view.FindViewById<TextView>(Resource.Id.txtDaysActiveTitle);

            spnSRStatus = view.FindViewById<Spinner>(Resource.Id.SRStatus);
            // The handler is attached before any options are bound; Spinner_ItemSelected uses
            // statusTouch to skip the first event.
            spnSRStatus.ItemSelected += Spinner_ItemSelected;

            // view pager
            pager = (ViewPager)view.FindViewById(Resource.Id.sr_viewpager);

            // set toolbar 
            srToolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.sr_toolbar);
            // Making this toolbar the activity's support action bar is what lets the options menu
            // from OnCreateOptionsMenu show on it.
            c.SetSupportActionBar(srToolbar);
            // Back navigation asks MainActivity to swap the list view back in; if the host is
            // another activity, the click does nothing.
            srToolbar.NavigationClick +=
                    delegate
                    {
                        // back to list
                        if (Activity is MainActivity)
                        {
                            ((MainActivity)Activity).ReplaceView();
                        }

                    };
            if (c.SupportActionBar != null)
            {
                c.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                c.SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            CustomColor.SetToolbarBgColor(Activity, Resource.Color.defaultPrimaryColor, srToolbar);

            // status drop down arrow
            FontIcons.SetDrawableLeftIcon(Activity, txtArrow, Resource.String.circledown, Resource.Color.bgOpacity, 16, Config.fontName);
            // The arrow is only a shortcut that opens the spinner popup, and it does so only for
            // users with modify permission.
            txtArrow.Click += delegate
            {
                if (isUserAllowed)
                    spnSRStatus.PerformClick();
            };

            // Fab Widgets
            fabComments = (FloatingActionButton)view.FindViewById(Resource.Id.fab_comments);
            fabAttachment = (FloatingActionButton)view.FindViewById(Resource.Id.fab_attachment);
            fabMain = (FloatingActionButton)view.FindViewById(Resource.Id.fab_sr_detail_main);
            bgFabMenu = (View)view.FindViewById(Resource.Id.bg_sr_fab_diable);
            FontIcons.SetFabImageDrawable(Activity, fabMain, Resource.String.pencil_edit, Resource.Color.defaultPrimaryColor, 18);
            FontIcons.SetFabImageDrawable(Activity, fabComments, Resource.String.chat, Resource.Color.defaultPrimaryColor, 14);
            FontIcons.SetFabImageDrawable(Activity, fabAttachment, Resource.String.attachment, Resource.Color.defaultPrimaryColor, 14);

            // fab button on click listener
            fabMain.SetOnClickListener(this);
            bgFabMenu.SetOnClickListener(this);
            fabAttachment.SetOnClickListener(this);
            fabComments.SetOnClickListener(this);
        }

        /// <summary>
        /// Ignores the first selection event. On later events it passes the chosen position to
        /// SetServiceRequestStatus, which decides whether to confirm, save or revert.
        /// </summary>
        private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // Example: the first event moves statusTouch from 0 to 1 and is dropped; the next
                // user pick makes it 2 and is processed.
                statusTouch += 1;

                if (statusTouch > 1)
                {
                    var spinner = (Spinner)sender;
                    SetServiceRequestStatus(e.Position);
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Moves the pager to the tab at index 1 with a smooth scroll, but only after the adapter
        /// and the request model both exist; otherwise the call is a no-op.
        /// </summary>
        internal void SetSRWOPage()
        {
            try
            {
                if (srPagesAdapter != null)
                {
                    if ((pager != null) && (serviceRequest != null))
                        pager.SetCurrentItem(1, true);
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// async void, so the UpdateView call that starts it does not wait. It refreshes the
        /// "SRStatus" lookup, picks which options the spinner offers and whether it can be used,
        /// sets the status colour chip and then rebuilds the menu.
        /// </summary>
        private async void InitSRStatus()
        {
            try
            {
                await lookupService.FetchMasterLookups(false, new[] { "SRStatus" });
                // Requests already in these states show the full option list but are locked: the
                // spinner is disabled and the arrow is hidden. Status names are compared in lower
                // case.
                string[] ActiveStatusList = { "wo in progress", "close", "cancel" };
                if (ActiveStatusList.Contains(serviceRequest.SRStatus.ToLower()))
                {
                    SRStatus = lookupService.GetOptions("SRStatus").ToList();
                    spnSRStatus.Enabled = false;
                    txtArrow.Visibility = ViewStates.Gone;
                }
                else
                {
                    string[] InactiveStatusList = { "wo in progress" };
                    // For any other state, "wo in progress" is dropped from the choices by
                    // comparing OptionID in lower case, so the user cannot pick it by hand.
                    SRStatus = lookupService.GetOptions("SRStatus").Where(t => !InactiveStatusList.Contains(t.OptionID.ToLower())).ToList();
                    spnSRStatus.Enabled = true;
                    txtArrow.Visibility = ViewStates.Visible;

                    // The spinner is usable only with modify permission; the main FAB follows the
                    // same flag in this branch.
                    if (!isUserAllowed)
                    {
                        fabMain.Visibility = ViewStates.Gone;
                        spnSRStatus.Enabled = false;
                    }
                    else
                    {
                        fabMain.Visibility = ViewStates.Visible;
                        spnSRStatus.Enabled = true;
                    }
                        
                }

                // Closed and cancelled requests are marked not editable and lose the main FAB; any
                // other status sets isEnable and shows the FAB.
                string[] notEditable = { "close", "cancel" };
                if (notEditable.Contains(serviceRequest.SRStatus.ToLower()))
                {
                    isEnable = false;
                    fabMain.Visibility = ViewStates.Gone;
                }
                else
                {
                    isEnable = true;
                    fabMain.Visibility = ViewStates.Visible;
                }

                AndroidPickerView srAndroidPickerView = new AndroidPickerView(Activity);
                // Binds the chosen option list to the spinner and selects the current status. This
                // must use the same SRStatus list that SetServiceRequestStatus indexes by
                // position.
                srAndroidPickerView.SetStatusPicker(spnSRStatus, SRStatus, serviceRequest.SRStatus, false);

                // set status color
                if (!string.IsNullOrWhiteSpace(serviceRequest.SRStatusColor))
                {
                    CustomColor.SetRoundedTextView(Activity, txtStatusColor, Android.Graphics.Drawables.ShapeType.Rectangle, 20, serviceRequest.SRStatusColor, Resource.Color.defaultPrimaryColor);                   
                }

                // popup drawable
                CustomColor.SpinnerPopupBg(Activity, spnSRStatus, Android.Graphics.Drawables.ShapeType.Rectangle, 20, Resource.Color.defaultPrimaryColor, Resource.Color.actionBarTitleDefaultColor);

                // refresh menu item : show delete,reopen,create wo only if sr status is open.
                Activity.InvalidateOptionsMenu();
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /** Set all drawable left icons **/
        private void SetDrawableLeftIcon()
        {
            // date
            FontIcons.SetDrawableLeftIcon(Activity, txtDate, Resource.String.calendar, Resource.Color.defaultTitle, 16, Config.fontName);
        }

        /// <summary>
        /// Runs each time the menu is shown. It hides the listed items found in the menu and keeps
        /// the sendcomment item hidden, although it still gets a map icon.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            menu.FindItem(Resource.Id.actionSave).SetVisible(false);
            menu.FindItem(Resource.Id.clearsearch).SetVisible(false);
            menu.FindItem(Resource.Id.actionFilter).SetVisible(false);
            menu.FindItem(Resource.Id.antSongSortSong).SetVisible(false);

            // send comment
            mapItem = menu.FindItem(Resource.Id.sendcomment);
            mapItem.SetVisible(false);
            FontIcons.SetMenuIcon(Context, mapItem, Resource.String.map, Resource.Color.defaultPrimaryColor, 24);
           
            base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Inflates the detail menu and shows items according to offline mode, the request status
        /// and permissions. Before the request has loaded, or when offline, only delete (online
        /// only) and the default items stay visible, and the info/save item is hidden.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {              
                inflater.Inflate(Resource.Menu.ServiceRequestDetailMenu, menu);

                srMap = menu.FindItem(Resource.Id.srMap);
                srItemInfo = menu.FindItem(Resource.Id.actionALL);
                srReopen = menu.FindItem(Resource.Id.actionReopenSR);
                srReopen.SetVisible(false);
                var srDelete = menu.FindItem(Resource.Id.action_delete);
                // This visibility is applied before the status checks and is overridden in the
                // open-status branch below by the delete permission.
                srDelete.SetVisible(!Config.IS_OFFLINE);    // deletion is only allowed in online mode.

                if (!Config.IS_OFFLINE)
                {
                    if (serviceRequest != null)
                    {
                        // Status names are compared in lower case. "wo in progress" only hides the
                        // info/save item; delete stays visible in online mode.
                        if (serviceRequest.SRStatus.ToLower().Equals("wo in progress"))
                        {
                            srItemInfo.SetVisible(false);
                        }
                        else if (serviceRequest.SRStatus.ToLower().Equals("close") || serviceRequest.SRStatus.ToLower().Equals("cancel"))
                        {
                            // remove status save and information item.
                            srItemInfo.SetVisible(false);
                            // Reopen is offered for closed or cancelled requests, and only to
                            // users with both modify and reopen permission.
                            srReopen.SetVisible(QuarevikAMPermission.IsUserAllowed(SourceModuleKeys.ServiceRequest, Config.ACTION_MODIFY) && QuarevikAMPermission.IsUserAllowed(SourceModuleKeys.ServiceRequest, Config.ACTION_REOPEN));

                            var wOMenu = new SpannableString("Reopen");
                            // The span covers the whole "Reopen" title, from index 0 to its
                            // length.
                            wOMenu.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.ParseColor("#6236FF")), 0, wOMenu.Length(), 0);
                            srReopen.SetTitle(wOMenu);
                        }
                        else
                        {
                            //  submit button for sr within module.
                            srItemInfo.SetVisible(true);
                            // create wo
                             var srCreateWOActionVisible = QuarevikAMPermission.IsUserAllowed(SourceModuleKeys.WorkOrder, Config.ACTION_ADD);
                             menu.FindItem(Resource.Id.actionCreateOrder).SetVisible(srCreateWOActionVisible); 

                            // sr delete
                            menu.FindItem(Resource.Id.action_delete).SetVisible(QuarevikAMPermission.IsUserAllowed(SourceModuleKeys.ServiceRequest, Config.ACTION_DELETE));
                         
                            FontIcons.SetMenuIcon(Context, srItemInfo, Resource.String.diskwhite, Resource.Color.themePurple, 24);
                        }

                        // sr map
                        srMap.SetVisible(SRMapVisibility());
                        FontIcons.SetMenuIcon(Context, srMap, Resource.String.map, Resource.Color.themePurple, 24);
                    }
                    else
                    {
                        srItemInfo.SetVisible(false);
                    }
                }
                else
                {
                    srItemInfo.SetVisible(false);
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Starts the async handler without awaiting it and always returns true, so the selection
        /// counts as handled here.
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
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return true;
        }

        /// <summary>
        /// Dispatches on the item id: create work order, delete, reopen (sets the status to "Open"
        /// and saves) or open the map. Unknown ids fall through to the base handler, which is
        /// called for every item.
        /// </summary>
        private async System.Threading.Tasks.Task OnOptionsItemSelectedAsync(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.actionCreateOrder:
                        // create wo
                        progress = ProgressBarLoader.show(Activity, "Please wait...");
                        CreateWorkOrder();

                        ProgressBarLoader.Dismiss(progress);
                        break;
                    case Resource.Id.action_delete:
                        // delete sr
                        DeleteServiceRequest();
                        break;
                    case Resource.Id.actionReopenSR:
                        // reopen sr
                        await UpdateSRStatus("Open");
                        break;
                    case Resource.Id.srMap:
                        // map
                        OpenSROnMap();
                        break;
                    default:
                        break;
                }
                base.OnOptionsItemSelected(item);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// True only when map view is enabled for service requests and the incident address has
        /// both a latitude and a longitude. A missing model, a missing address or either coordinate
        /// absent gives false.
        /// </summary>
        private bool SRMapVisibility()
        {
            if (ViewHelper.IsMapViewEnabled(lookupService, SourceModuleKeys.ServiceRequest))
            {
                // location map should have lat and long
                if (serviceRequest == null || serviceRequest.IncidentAddress == null || !(serviceRequest.IncidentAddress.Latitude.HasValue && serviceRequest.IncidentAddress.Longitude.HasValue))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hands the current model to MainActivity through its srVM field and asks it to show the
        /// map, naming this fragment as the source. Nothing happens under any other host activity.
        /// </summary>
        private void OpenSROnMap()
        {
            try
            {
                if (Activity is MainActivity)
                {
                    MainActivity main = (MainActivity)Activity;
                    main.srVM = this.serviceRequest;
                    main.DisplayMap("SRDetailFragment");
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Fetches the request by SRID. For a found request it fills the header, then creates the
        /// pager adapter or feeds it the new model, and links the tabs to the pager. A null result
        /// or an SRID of 0 or below is reported to MainActivity as not found.
        /// </summary>
        private async System.Threading.Tasks.Task LoadServiceRequest()
        {
            try
            {
                serviceRequest = await serviceRequestService.GetServiceRequest(SRID, true);

                if (serviceRequest != null && serviceRequest.SRID > 0)
                {
                    UpdateView();

                    // The limit is set before the adapter is attached to the pager.
                    pager.OffscreenPageLimit = 0;

                    if (srPagesAdapter == null)
                    {
                        // The adapter receives the child fragment manager, the model, the number 6
                        // and the modify permission; its pages are built from these.
                        srPagesAdapter = new SRPagesAdapter(ChildFragmentManager, serviceRequest, 6, isUserAllowed);
                    }
                    else
                    {
                        srPagesAdapter.UpdateModel(serviceRequest);
                    }

                    pager.Adapter = srPagesAdapter;

                    // Linking after the adapter is set makes the tab titles come from that
                    // adapter.
                    tabLayout.SetupWithViewPager(pager);

                }
                else
                {
                    MainActivity main = (MainActivity)Activity;
                    if (main != null)
                    {
                        main.RecordNotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Copies the current model into the header and restarts status handling. Every path that
        /// replaces serviceRequest calls it: load, refresh, status save and activity result.
        /// </summary>
        private void UpdateView()
        {
            try
            {
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.Title = serviceRequest.SRNumber;
                // A missing type shows the "no type" caption; a missing date shows the "no" and
                // "date" captions joined by a space.
                txtType.Text = string.IsNullOrEmpty(serviceRequest.SRType) ? QuarevikAMCaption.Get("Common", Config.LblNoTypeMapped) : serviceRequest.SRType;
                txtDate.Text = serviceRequest.SRDate != null ? serviceRequest.SRDate.Value.ToShortDateString() : string.Join(" ", new string[] { QuarevikAMCaption.Get("Common", Config.LblNo), QuarevikAMCaption.Get("Common", Config.LblDate) });
                txtPriority.Text = serviceRequest.SRPriority;
                if (!string.IsNullOrWhiteSpace(serviceRequest.SRPriorityColor))
                {
                    // A supplied priority colour is parsed as an Android colour string and used
                    // for both the text and its icon; without one, a default icon colour and the
                    // faded text colour are used.
                    txtPriority.SetTextColor(Android.Graphics.Color.ParseColor(serviceRequest.SRPriorityColor));
                    FontIcons.SetDrawableLeftIcon(Activity, txtPriority, Resource.String.earth, serviceRequest.SRPriorityColor, 16);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(Activity, txtPriority, Resource.String.earth, Resource.Color.defaultTitle, 16, Config.fontName);
                    txtPriority.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.bgOpacity));
                }

                if (string.IsNullOrEmpty(serviceRequest.SRPriority))
                {
                    // Invisible rather than Gone, so an empty priority keeps its space in the
                    // header layout.
                    txtPriority.Visibility = Android.Views.ViewStates.Invisible;
                }
                else
                {
                    txtPriority.Visibility = Android.Views.ViewStates.Visible;
                }
                txtResponse.Text = serviceRequest.ResponseTime;
                txtDaysActive.Text = serviceRequest.DaysActive.ToString();
                // Only the first 13 characters of the response-time caption are shown, in lower
                // case; the days-active caption is shown whole, also in lower case.
                lblResponse.Text = QuarevikAMCaption.Get("ServiceRequest", "LblResponseTime").Substring(0,13).ToLower();
                lbldaysActive.Text = QuarevikAMCaption.Get("ServiceRequest", "LblDaysActive").ToLower();

                InitSRStatus();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Handles a user pick at a spinner position. If the user may move to that status and it
        /// differs from the current one, a confirmation dialog opens. If the user lacks permission,
        /// the spinner is put back on the current status right away.
        /// </summary>
        private void SetServiceRequestStatus(int position)
        {
            string srStatusID = SRStatus[position].OptionID;
       
            try
            {
                if (ViewHelper.IsUserAllowed(Activity, SourceModuleKeys.ServiceRequest, SRStatus.ElementAt(position).OptionID))
                {
                    // The check is a substring test on the current status text, so a pick equal to
                    // the current status opens no dialog and leaves the request unchanged.
                    if (!serviceRequest.SRStatus.Contains(srStatusID))
                    {
                        Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                        builder.SetMessage(QuarevikAMCaption.Get(SourceModuleKeys.ServiceRequest, Config.MsgSRStatusConfirm));
                        builder.SetTitle(QuarevikAMCaption.Get(SourceModuleKeys.ServiceRequest, Config.TitleServiceRequestConfirm));

                        // ok button
                        builder.SetPositiveButton(QuarevikAMCaption.Get(Localization.Common, Config.BtnOk), async (sender, e) =>
                        {
                            try
                            {
                                srStatus = srStatusID;
                                // OK first records the pick in srStatus, because
                                // MandatoryFieldRequired and the methods it calls read that field
                                // rather than taking a parameter.
                                string IsMandatory = MandatoryFieldRequired();

                                if (IsMandatory.Equals("RequiredAndEmpty"))
                                {
                                    // service request udfs
                                    if (isUserAllowed)
                                    {
                                        // Mandatory fields for the new status are blank: the
                                        // serialized model and the target status go to the
                                        // custom-field editor, and OnActivityResult handles
                                        // request code 233 when it returns.
                                        var editIntent = new Intent(Activity, typeof(EditUDFActivity));
                                        editIntent.PutExtra("serviceRequest", Newtonsoft.Json.JsonConvert.SerializeObject(serviceRequest));
                                        editIntent.PutExtra("status", srStatusID);

                                        StartActivityForResult(editIntent, 233);
                                    }
                                }
                                else if (IsMandatory.Equals("RequiredAndNotEmpty"))
                                {
                                    // Nothing blocks the change, so the status is saved directly.
                                    await UpdateSRStatus(srStatusID);
                                }
                            }
                            catch (Exception ex)
                            {
                                string exception = QuarevikAMExceptionHelper.Handle(ex);
                                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
                            }
                        });

                        // cancel button
                        builder.SetNegativeButton(QuarevikAMCaption.Get(Localization.Common, Config.BtnConfirmCancel), (sender, e) =>
                        {
                            int statusIndex = -1;

                            // find index position of current status
                            statusIndex = SRStatus.FindIndex(r => r.OptionID.Equals(serviceRequest.SRStatus));

                            spnSRStatus.SetSelection(statusIndex);

                        });

                        Dialog statusDialog = builder.Create();
                        CustomColor.SetRoundedDialog(Activity, statusDialog, Android.Graphics.Drawables.ShapeType.Rectangle, 30, Resource.Color.defaultPrimaryColor, Resource.Color.dialogList);
                        statusDialog.Show();
                    }
                }
                else
                {
                    int statusIndex = -1;

                    // find index position of current status
                    statusIndex = SRStatus.FindIndex(r => r.OptionID.Equals(serviceRequest.SRStatus));

                    spnSRStatus.SetSelection(statusIndex);
                }

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns "RequiredAndEmpty" when at least one custom field lists the picked status and
        /// some mandatory field has blank data. It returns "RequiredAndNotEmpty" in every other
        /// case, and null after a handled error. It first recomputes each field's IsMandatory flag
        /// for the picked status.
        /// </summary>
        private string MandatoryFieldRequired()
        {
            try
            {
                // check for service request UDF status
                SetUDFMandatoryBasedOnStatus();

                if (CustomFieldContainsStatus())
                {
                    // check udf mandatory
                    foreach (var customfield in serviceRequest.CustomFields)
                    {
                        if (customfield.IsMandatory)
                        {
                            if (string.IsNullOrWhiteSpace(customfield.FieldData))
                            {
                                return "RequiredAndEmpty";
                            }
                        }
                    }
                }

                return "RequiredAndNotEmpty";
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
                return null;
            }
        }

        /// <summary>
        /// True as soon as any custom field's comma-separated strStatus list contains srStatus
        /// exactly. Example: "Close,Cancel" with srStatus "Close" splits into two entries and
        /// matches, but " Cancel" with a leading space would not match "Cancel".
        /// </summary>
        private bool CustomFieldContainsStatus()
        {
            try
            {
                foreach (var customfield in serviceRequest.CustomFields)
                {
                    var strstatus = customfield.strStatus;

                    if (!string.IsNullOrWhiteSpace(strstatus))
                    {
                        var statusList = strstatus.Split(',').ToList();
                        if (statusList.Contains(srStatus))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return false;
        }

        /// <summary>
        /// Writes IsMandatory on each custom field of the shared model: true when its strStatus
        /// list contains srStatus, false when the list is non-empty but does not contain it. Fields
        /// with a null or blank strStatus keep their existing flag.
        /// </summary>
        private void SetUDFMandatoryBasedOnStatus()
        {
            try
            {
                for (int i = 0; i < serviceRequest.CustomFields.Count; i++)
                {
                    if (serviceRequest.CustomFields[i].strStatus != null)
                    {
                        var udfStatus = serviceRequest.CustomFields[i].strStatus;
               
                        if (!string.IsNullOrWhiteSpace(udfStatus))
                        {
                            var statusList = udfStatus.Split(',').ToList();
                            // Split always returns at least one entry, so the Count check never
                            // decides the result; the Contains test does.
                            if (statusList.Count > 0 && statusList.Contains(srStatus))
                            {
                                serviceRequest.CustomFields[i].IsMandatory = true;
                            }
                            else
                            {
                                serviceRequest.CustomFields[i].IsMandatory = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Used to push an updated model in from outside. It takes effect only once the pager
        /// adapter exists, meaning a load has succeeded; before that the call is ignored.
        /// </summary>
        public void RefreshFragment(ServiceRequestVM _serviceRequestVM)
        {
            try
            {
                if (srPagesAdapter != null)
                {
                    srPagesAdapter.UpdateModel(_serviceRequestVM);
                    // The adapter is updated first, then the field is replaced and the header and
                    // status controls are redrawn from the new model.
                    this.serviceRequest = _serviceRequestVM;
                    this.UpdateView();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the new status into both the status value and the display status of the model,
        /// sends it to the service and replaces the local model with the returned one. It then
        /// refreshes the header and the pager pages, with a progress dialog shown throughout.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateSRStatus(string status)
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");

                serviceRequest.SRStatusValue = status;
                serviceRequest.SRStatus = status;

                // The returned model replaces the one that was sent, so any server-side changes
                // show up in UpdateView.
                serviceRequest = await serviceRequestService.UpdateServiceRequest(serviceRequest);
                UpdateView();
                if (srPagesAdapter != null && serviceRequest != null)
                {
                    srPagesAdapter.UpdateModel(serviceRequest);
                }

                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Routes clicks from the four FAB-related views. Attachments open only with upload
        /// permission, comments always open, and the main button toggles the menu according to the
        /// shared isFabOpen flag.
        /// </summary>
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.bg_sr_fab_diable:
                    HideFabMenu();
                    break;
                case Resource.Id.fab_attachment:
                    if (QuarevikAMPermission.IsUserAllowed(SourceModuleKeys.ServiceRequest, Config.ACTION_UPLOAD))
                    {
                        Intent AttachIntent = new Intent(Activity, typeof(AttachmentsActivity));
                        // ClearTop with SingleTop reuses an existing instance of the target
                        // activity at the top of the stack instead of stacking a new one.
                        AttachIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        AttachIntent.PutExtra("entityId", serviceRequest.SRID);
                        AttachIntent.PutExtra("moduleName", SourceModuleKeys.ServiceRequest);
                        StartActivity(AttachIntent);
                    }
                    break;
                case Resource.Id.fab_comments:
                    Intent CommentIntent = new Intent(Activity, typeof(CommentActivity));
                    CommentIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                    CommentIntent.PutExtra("Id", serviceRequest.SRID);
                    CommentIntent.PutExtra("Module", SourceModuleKeys.ServiceRequest);
                    Activity.StartActivity(CommentIntent);
                    break;
                case Resource.Id.fab_sr_detail_main:
                    if (!isFabOpen)
                    {
                        ShowFabMenu();
                    }
                    else
                    {
                        HideFabMenu();
                    }
                    break;
            }
        }
  


        /// <summary>
        /// Shows a confirmation dialog. On OK it asks the service whether deletion is allowed, and
        /// only then deletes. A successful delete shows a toast and returns to the list through
        /// MainActivity.
        /// </summary>
        private void DeleteServiceRequest()
        {
            try
            {
                Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                builder.SetMessage(QuarevikAMCaption.Get(SourceModuleKeys.ServiceRequest, Config.DeleteServiceRequestMsg));
                builder.SetTitle(QuarevikAMCaption.Get(SourceModuleKeys.ServiceRequest, Config.TitleDeleteServiceRequest));

                // ok button
                builder.SetPositiveButton(QuarevikAMCaption.Get(Localization.Common, Config.BtnOk), async (sender, e) =>
                {
                    ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");

                    try
                    {
                        // When deletion is refused, a failure toast is shown; a delete call that
                        // returns false shows nothing.
                        var deleteStatus = await serviceRequestService.CanDeleteServiceRequest(serviceRequest.SRID);

                        if (deleteStatus)
                        {
                            var result = await serviceRequestService.DeleteServiceRequest(serviceRequest.SRID);

                            if (result)
                            {
                                Android.Widget.Toast.MakeText(Activity, QuarevikAMExceptionHelper.Success("Delete", "Service Request"), Android.Widget.ToastLength.Short).Show();

                                // on success
                                if (Activity is MainActivity)
                                {
                                    ((MainActivity)Activity).ReplaceView();
                                }
                            }
                        }
                        else
                        {
                            Android.Widget.Toast.MakeText(Activity, QuarevikAMCaption.Get(SourceModuleKeys.ServiceRequest, Config.ServiceRequestDeleteFailMsg), Android.Widget.ToastLength.Short).Show();
                        }

                        ProgressBarLoader.Dismiss(progressBar);
                    }
                    catch
                    {
                        // Any error during the check or the delete only closes the progress
                        // dialog; no message is shown.
                        ProgressBarLoader.Dismiss(progressBar);
                    }
                });

                // cancel button
                builder.SetNegativeButton(QuarevikAMCaption.Get(Localization.Common, Config.BtnConfirmCancel), (sender, e) =>
                {
                });

                Dialog deleteDialog = builder.Create();
                CustomColor.SetRoundedDialog(Activity, deleteDialog, Android.Graphics.Drawables.ShapeType.Rectangle, 30, Resource.Color.defaultPrimaryColor, Resource.Color.dialogList);
                deleteDialog.Show();
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        /// <summary>
        /// Builds a new work-order form for this request and opens the add screen with request code
        /// 101. The prefilled values come from the service for the current SRID.
        /// </summary>
        private async void CreateWorkOrder()
        {
            try
            {
            Intent woNewIntent = new Intent(Activity, typeof(WorkOrderAddActivity));
            var woModel = await serviceRequestService.GetSRWorkOrderDetail(SRID);
            // WOID 0 marks the form as new. Status New, the current time and "Medium" priority are
            // fixed defaults, and the remaining fields are copied from the service result.
            WorkOrderVM formWorkOrder = new WorkOrderVM()
            {
                WOID = 0,
                SRID = serviceRequest.SRID,
                WOStatus = WorkOrderStatusKeys.New,
                WODate = DateTime.Now,
                WOPriority = "Medium",
                WONumber = woModel.WONumber,
                MainTask = woModel.MainTask,
                MainTaskID = woModel.MainTaskID,
                AddressID = woModel.AddressID,
                Address = woModel.Address,
                RequestedBy = woModel.RequestedBy,
                Requester = woModel.Requester,
                SupervisorID = woModel.SupervisorID,
                Supervisor = woModel.Supervisor,
                LeadWorkerID = woModel.LeadWorkerID,
                LeadWorker = woModel.LeadWorker,
                WODescription = woModel.WODescription,
                ParentDivisionID = woModel.ParentDivisionID,
                ParentDivision = woModel.ParentDivision,
                DivisionID = woModel.DivisionID,
                Division = woModel.Division
            };

            woNewIntent.PutExtra("workOrder", JsonConvert.SerializeObject(formWorkOrder));
            StartActivityForResult(woNewIntent, 101);
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Merges results from the editor and add screens into the model. An OK result with data
        /// takes the model from the "servicerequest" or "srmodel" extra, in that order, or reloads
        /// it from the service when only "workorder" is present. The header and pages are then
        /// refreshed.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                // update the sr
                if (resultCode == (int)Result.Ok && data != null)
                {
                    if (!string.IsNullOrEmpty(data.GetStringExtra("servicerequest")))
                    {
                        serviceRequest = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("servicerequest"));
                    }
                    else if (!string.IsNullOrEmpty(data.GetStringExtra("srmodel")))
                    {
                        serviceRequest = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("srmodel"));
                    }
                    else if (!string.IsNullOrEmpty(data.GetStringExtra("workorder")))
                    {
                        serviceRequest = await serviceRequestService.GetServiceRequest(SRID, true);
                    }

                    // When none of the three extras is present, the existing model is simply
                    // redrawn.
                    UpdateView();

                    if (srPagesAdapter != null && serviceRequest != null)
                    {
                        srPagesAdapter.UpdateModel(serviceRequest);
                    }
                }
                // on edit udf cancel - reset to previous state (Open)
                else if (resultCode == (int)Result.Canceled && requestCode == 233)
                {
                    int statusIndex = -1;

                    // find index position of current status
                    statusIndex = SRStatus.FindIndex(r => r.OptionID == serviceRequest.SRStatus);

                    spnSRStatus.SetSelection(statusIndex);
                }
            }
            catch (Exception ex)
            {
                string exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        #region FAB ANIMATION METHOD
        /// <summary>
        /// Clears the shared flag first, rotates the main button back, hides the dim background and
        /// slides both sub-menus back. The two sub-menu views are hidden only when the attachment
        /// animation ends.
        /// </summary>
        private void HideFabMenu()
        {
            isFabOpen = false;
            fabMain.Animate().Rotation(0);
            bgFabMenu.Animate().Alpha(0);
            bgFabMenu.Visibility = ViewStates.Gone;

            CloseAnimation(viewAttachment);
            CloseAnimation(viewComments);
            // A view's property animator keeps this listener for its later animations too, so it
            // also fires after ShowFabMenu's animation. The isFabOpen check in the listener keeps
            // the views visible in that case.
            viewAttachment.Animate().TranslationY(0).SetListener(new FabAnimatorListener(viewAttachment, viewComments));
        }

        private void CloseAnimation(View fab)
        {
            fab.Animate().TranslationY(0).Rotation(0);
        }

        /// <summary>
        /// Sets the shared flag, makes both sub-menus and the dim background visible, and enables
        /// attachments only with upload permission. It then rotates the main button 135 degrees and
        /// slides each sub-menu up by its dimension resource.
        /// </summary>
        private void ShowFabMenu()
        {
            isFabOpen = true;
            viewAttachment.Visibility = ViewStates.Visible;
            viewComments.Visibility = ViewStates.Visible;
            fabComments.SetVisibility(ViewStates.Visible);
            fabAttachment.Enabled = QuarevikAMPermission.IsUserAllowed(SourceModuleKeys.ServiceRequest, Config.ACTION_UPLOAD);
            bgFabMenu.Visibility = ViewStates.Visible;
            fabMain.Animate().Rotation(135);

            bgFabMenu.Animate().Alpha(1);
            viewAttachment.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.fab_attachment)).Rotation(0);
            viewComments.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.fab_comments)).Rotation(0);
        }

        /// <summary>
        /// Animator callback that hides the given views when an animation ends, but only while the
        /// shared FAB state is closed; the start, cancel and repeat callbacks do nothing.
        /// </summary>
        private class FabAnimatorListener : Java.Lang.Object, Animator.IAnimatorListener
        {
            private View[] viewsToHide;

            public FabAnimatorListener(params View[] viewsToHide)
            {
                this.viewsToHide = viewsToHide;
            }

            public void OnAnimationStart(Animator animation)
            {
            }

            public void OnAnimationEnd(Animator animation)
            {
                // Reading the static flag at the end of the animation, rather than at creation,
                // lets a reopen during the closing animation keep the views on screen.
                if (!isFabOpen)
                {
                    foreach (var view in viewsToHide)
                    {
                        view.Visibility = ViewStates.Gone;
                    }
                }
            }

            public void OnAnimationCancel(Animator animation)
            {
            }

            public void OnAnimationRepeat(Animator animation)
            {
            }
        }

        #endregion

    }
}
