/*
 * Shows one work order's detail screen. It loads the record by WOID and fills a collapsing header,
 * a status spinner and a tabbed pager, then offers toolbar-menu and floating-button actions.
 * Loading runs from OnActivityCreated to LoadWorkOrder, which calls InItWOStatusAsync for the
 * status options and locked state, then UpdateViewAsync, then sets the pager adapter and rebuilds
 * the menu. A status change goes from the spinner through SetWorkOrderStatus, a confirm dialog and
 * the mandatory custom-field check into UpdateWOStatus, which collects blocking errors, adjusts
 * the linked service request and saves. Each save and each returned screen result goes through
 * UpdateWO, which refreshes the spinner, header, pages and menu from the new model.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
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
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    /// <summary>
    /// Fragment for a single work order, and also the click listener for the floating action
    /// buttons and the dimmed menu background. The model in wOrderModel, the option list in
    /// WOStatus and the spinner selection are kept in step: after each model change UpdateWO
    /// reloads the options and selects the matching position again. Several actions do something
    /// only when the host is MainActivity: back navigation, the map view, delete and the not-found
    /// case.
    /// </summary>
    public class WODetailFragment : BaseListFragment, View.IOnClickListener
    {
        /// <summary>
        /// True while the FAB menu is expanded. ShowFabMenu and HideFabMenu set it, OnClick reads
        /// it to toggle, and FabAnimatorListener reads it to decide whether to hide the action
        /// rows.
        /// </summary>
        private static bool isFabOpen;
        /// <summary>
        /// Status options in spinner order, so a spinner position indexes straight into this list.
        /// WOStatusEnable replaces it from the lookup cache each time the model changes.
        /// </summary>
        private List<LookupVM> WOStatus = new List<LookupVM>();
        /// <summary>
        /// Counts ItemSelected events for the lifetime of the fragment and is never reset, so only
        /// the first event is skipped.
        /// </summary>
        private int statusTouch;
        /// <summary>
        /// Target status of the change in progress. The confirm handler in SetWorkOrderStatus sets
        /// it before the custom-field checks read it.
        /// </summary>
        private string woStatus;
        private int spinnerPosition;
        /// <summary>
        /// Spinner that raised the last user pick. OnActivityResult uses it to put the selection
        /// back when the custom-field screen is cancelled.
        /// </summary>
        private Spinner spinner;

        #region "Properties"

        /// <summary>
        /// Whether the user may modify work orders. InItViewsAsync reads it once. It gates the
        /// status spinner and arrow, the task, time and checklist buttons, the custom-field screen,
        /// and what the pages adapter is given.
        /// </summary>
        private bool isUserAllowed;

        private CollapsingToolbarLayout collapsingToolbarLayout;
        private AppBarLayout appBarLayout;
        private long mLastClickTime = 0;
        private ViewPager wOPager;
        /// <summary>
        /// Pages adapter for the tabs. It is created on the first successful load and then only fed
        /// new models through UpdateWO.
        /// </summary>
        private WOPagesAdapter wOPages;
        private TextView tVtasklist, tVAttachment, tVComments, tVTimesheet, tVChecklist;
        private TextView txt_Arrow, editWO;
        private LinearLayout lLTaskList;
        private LinearLayout lLAttachment;
        private LinearLayout lLComments;
        private LinearLayout lLTimesheet;
        private LinearLayout lLChecklist;
        private View bgFabMenu;
        private FloatingActionButton fabMain, fabChecklist, fabAddTime, fabComment, fabAttachment, fabAddTask;

        private Spinner spnWOStatus;
        private TabLayout tabLayout;
        private IMenuItem mapItem;
        /// <summary>
        /// Info menu item. It stays null until OnCreateOptionsMenu runs, which is why
        /// WOStatusEnable checks it for null before changing its visibility.
        /// </summary>
        private IMenuItem woiteminfo;
        private IMenuItem woReopen;
        private IMenuItem woMap;
        private Android.Support.V7.Widget.Toolbar toolbar;
        /// <summary>
        /// Shared progress dialog. Each method that shows it overwrites this field, so a second
        /// call started before the first finishes dismisses only the later dialog.
        /// </summary>
        private ProgressDialog progress;
        /// <summary>
        /// Blocking messages gathered by UpdateWOStatus. A non-empty list stops the save.
        /// </summary>
        private List<string> updateErrors = new List<string>();

        private TextView txt_task;
        private TextView txt_Date;
        private TextView txt_Type;
        private TextView txt_Priority;
        private TextView txt_Status;
        private TextView txt_Percentage;
        private TextView txt_Days_Active;
        private TextView wo_Percentage;
        private TextView wo_Days_Active;
        /// <summary>
        /// Id of the work order to show. It comes from the constructor and is restored from
        /// Arguments in OnCreate.
        /// </summary>
        internal int WOID;
        /// <summary>
        /// Current work order. It is null until LoadWorkOrder succeeds and is replaced by server
        /// responses, screen results, asset attachment and RefreshFragment.
        /// </summary>
        private WorkOrderVM wOrderModel;
        private LookupService lookupService;
        private WorkOrderService wOService;
        ServiceRequestService serviceRequestService;

        #endregion "Properties"

        #region "Constructors"

        /// <summary>
        /// No-argument constructor, which Android uses when it re-creates the fragment. It only
        /// takes the shared service instances; WOID is then restored from Arguments.
        /// </summary>
        public WODetailFragment()
        {
            wOService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;
        }

        /// <summary>
        /// Stores the id in the Arguments bundle as well as the field, so the id survives when the
        /// system re-creates the fragment through the no-argument constructor.
        /// </summary>
        public WODetailFragment(int wOID) : this()
        {
            WOID = wOID;
            var args = new Bundle();
            args.PutInt("WOID", wOID);
            Arguments = args;
        }

        #endregion "Constructors"

        #region "Events"

        /// <summary>
        /// Restores WOID from Arguments, falling back to the current field value when the key is
        /// absent.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
            {
                WOID = Arguments.GetInt("WOID", WOID);
            }
            // Without this flag the options menu callbacks below would not be called for this
            // fragment.
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Inflates the layout, then binds the views and sets the default header icons. An error in
        /// either step is shown in a dialog, but the inflated view is still returned so the
        /// fragment can attach.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View myview = inflater.Inflate(Resource.Layout.fragment_wodetail, container, false);
            try
            {
                InItViewsAsync(myview);
                SetDrawableLeftIcon();
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }

            return myview;
        }

        /// <summary>
        /// Declared async void, so the lifecycle goes on while the load is awaited. The header and
        /// tabs stay empty until LoadWorkOrder completes.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                // The progress dialog covers the whole load. It is dismissed on both the success
                // and the error path.
                this.progress = ProgressBarLoader.show(this.Activity, "Please wait...");
                await LoadWorkOrder();
                ProgressBarLoader.Dismiss(this.progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(this.progress);
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        #endregion "Events"

        #region "Methods"

        private void InItViewsAsync(View view)
        {
            try
            {
                AppCompatActivity mainActivity = (AppCompatActivity)Activity;
                // Read once when the views are bound. A permission change during the screen's
                // lifetime is not picked up until the view is built again.
                isUserAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_MODIFY);
                collapsingToolbarLayout = view.FindViewById<CollapsingToolbarLayout>(Resource.Id.workOrderCollapsingToolbar);
                appBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.appBarLayout);
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.cardView_Body);
                tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);

                #region "textview"

                lLTaskList = view.FindViewById<LinearLayout>(Resource.Id.lLTaskList);
                lLTimesheet = view.FindViewById<LinearLayout>(Resource.Id.lLTimesheet);
                lLComments = view.FindViewById<LinearLayout>(Resource.Id.lLComments);
                lLAttachment = view.FindViewById<LinearLayout>(Resource.Id.lLAttachment);
                lLChecklist = view.FindViewById<LinearLayout>(Resource.Id.lLChecklist);
                txt_task = view.FindViewById<TextView>(Resource.Id.txt_task);
                txt_Date = view.FindViewById<TextView>(Resource.Id.txt_Date);
                txt_Type = view.FindViewById<TextView>(Resource.Id.txt_Type);
                txt_Priority = view.FindViewById<TextView>(Resource.Id.txt_Priority);
                wo_Percentage = view.FindViewById<TextView>(Resource.Id.wo_Percentage);
                wo_Days_Active = view.FindViewById<TextView>(Resource.Id.wo_Days_Active);
                txt_Percentage = view.FindViewById<TextView>(Resource.Id.txt_Percentage);
                txt_Days_Active = view.FindViewById<TextView>(Resource.Id.txt_Days_Active);
                txt_Status = view.FindViewById<TextView>(Resource.Id.txt_Status);
                txt_Arrow = view.FindViewById<TextView>(Resource.Id.txt_Arrow);
                tVtasklist = view.FindViewById<TextView>(Resource.Id.tVTaskList);
                tVAttachment = view.FindViewById<TextView>(Resource.Id.tVAttachment);
                tVComments = view.FindViewById<TextView>(Resource.Id.tVComments);
                tVTimesheet = view.FindViewById<TextView>(Resource.Id.tVTimesheet);
                tVChecklist = view.FindViewById<TextView>(Resource.Id.tVChecklist);
                spnWOStatus = view.FindViewById<Spinner>(Resource.Id.spnStatus);
                // The handler is attached before InItWOStatusAsync sets the first selection, so
                // that setup selection also reaches Spinner_ItemSelected and is counted there.
                spnWOStatus.ItemSelected += Spinner_ItemSelected;

                #endregion "textview"

                #region "toolbar"

                toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.workOrderToolbar);
                // Making this toolbar the support action bar is what places the options menu and
                // the up arrow in it. The cast of Activity throws if the host is not an
                // AppCompatActivity, and the catch below reports it.
                mainActivity.SetSupportActionBar(toolbar);
                if (mainActivity.SupportActionBar != null)
                {
                    mainActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    mainActivity.SupportActionBar.SetDisplayShowHomeEnabled(true);
                }

                // Up navigation asks MainActivity to replace the current view. Under any other
                // host the click does nothing.
                toolbar.NavigationClick += async (sender, e) =>
                {
                    try
                    {
                        if (this.Activity is MainActivity)
                        {
                            MainActivity activity = (MainActivity)this.Activity;
                            if (activity != null)
                            {
                                activity.ReplaceView();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var exception = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                CustomColor.SetToolbarBgColor(Activity, Resource.Color.colorPrimary_New, toolbar);

                #endregion "toolbar"

                // Draws the down-arrow glyph beside the status so the status looks like a
                // drop-down.
                AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txt_Arrow, Resource.String.angle_down, Resource.Color.colorAccent, 16);
                // The arrow opens the spinner only for users with modify rights. WOStatusEnable
                // also hides the arrow for closed or cancelled orders.
                txt_Arrow.Click += (a, c) =>
                {
                    if (isUserAllowed)
                    {
                        spnWOStatus.PerformClick();
                    }
                };

                fabChecklist = view.FindViewById<FloatingActionButton>(Resource.Id.fabChecklist);
                fabAddTime = view.FindViewById<FloatingActionButton>(Resource.Id.fabAddTime);
                fabComment = view.FindViewById<FloatingActionButton>(Resource.Id.fabComment);
                fabAttachment = view.FindViewById<FloatingActionButton>(Resource.Id.fabAttachment);
                fabAddTask = view.FindViewById<FloatingActionButton>(Resource.Id.fabAddTask);
                fabMain = view.FindViewById<FloatingActionButton>(Resource.Id.fab);
                bgFabMenu = view.FindViewById<View>(Resource.Id.bgFabMenu);

                // Each button gets a glyph from a string resource, drawn in the primary colour at
                // the given size.
                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(Activity, fabMain, WelveVo.Droid.Resource.String.Settings, WelveVo.Droid.Resource.Color.colorPrimary_New, 20);
                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(Activity, fabChecklist, WelveVo.Droid.Resource.String.secondChecklist, WelveVo.Droid.Resource.Color.colorPrimary_New, 14);
                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(Activity, fabAddTime, WelveVo.Droid.Resource.String.timesheet, WelveVo.Droid.Resource.Color.colorPrimary_New, 16);
                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(Activity, fabComment, WelveVo.Droid.Resource.String.comment, WelveVo.Droid.Resource.Color.colorPrimary_New, 16);
                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(Activity, fabAttachment, WelveVo.Droid.Resource.String.attachment, WelveVo.Droid.Resource.Color.colorPrimary_New, 16);
                WelveVo.Droid.AndroidHelper.FontIcons.SetFabImageDrawable(Activity, fabAddTask, WelveVo.Droid.Resource.String.task, WelveVo.Droid.Resource.Color.colorPrimary_New, 16);

                // All six targets share one listener, this fragment, and OnClick tells them apart
                // by view id.
                fabMain.SetOnClickListener(this);
                bgFabMenu.SetOnClickListener(this);
                fabComment.SetOnClickListener(this);
                fabAddTask.SetOnClickListener(this);
                fabAttachment.SetOnClickListener(this);
                fabAddTime.SetOnClickListener(this);
                fabChecklist.SetOnClickListener(this);

                // The pager has no adapter yet. LoadWorkOrder sets one once the model exists.
                wOPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Sets grey default icons on the date, type and priority labels. UpdateViewAsync later
        /// redraws the priority icon in the order's priority colour when one is given.
        /// </summary>
        private void SetDrawableLeftIcon()
        {
            try
            {
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txt_Date, WelveVo.Droid.Resource.String.calender, WelveVo.Droid.Resource.Color.Gray_New, 16);
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txt_Type, WelveVo.Droid.Resource.String.jobType, WelveVo.Droid.Resource.Color.Gray_New, 16);
                WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txt_Priority, WelveVo.Droid.Resource.String.priority, WelveVo.Droid.Resource.Color.Gray_New, 16);
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private async Task LoadWorkOrder()
        {
            try
            {
                // The second argument is passed as true here and again when the cost is
                // recalculated.
                wOrderModel = await wOService.GetWorkOrder(WOID, true);
                // A null result, or a WOID of 0 or less, is treated as a record that was not
                // found.
                if (wOrderModel != null && wOrderModel.WOID > 0)
                {
                    // The status options must be loaded before the view and pages are built,
                    // because WOStatusEnable also sets the locked state those depend on.
                    await InItWOStatusAsync();
                    // Runs after InItWOStatusAsync, so the spinner and the locked state are
                    // already set when the header is filled.
                    UpdateViewAsync();
                    // The pages adapter is created once and reused on later loads; only its model
                    // is swapped.
                    if (wOPages == null)
                    {
                        // The adapter receives isUserAllowed only here, when it is created. Later
                        // loads pass just the model.
                        wOPages = new WOPagesAdapter(ChildFragmentManager, 6, wOrderModel, isUserAllowed);
                    }
                    else
                    {
                        wOPages.UpdateWO(wOrderModel);
                    }
                    // The adapter is assigned again on every load, and the tabs are rebuilt from
                    // it by SetupWithViewPager.
                    wOPager.Adapter = wOPages;
                    tabLayout.SetupWithViewPager(wOPager);
                    // The menu is built again because its items depend on wOrderModel, which was
                    // null when the menu was first created.
                    Activity.InvalidateOptionsMenu();
                }
                else
                {
                    // The cast throws if the host is not MainActivity, and the catch below shows
                    // that as an error dialog. A null Activity skips the not-found call.
                    MainActivity activity = (MainActivity)Activity;
                    if (activity != null)
                    {
                        activity.RecordNotFound();
                    }
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Fills the header from wOrderModel, with a caption fallback for each empty field. It is
        /// called after every model change and runs synchronously.
        /// </summary>
        private void UpdateViewAsync()
        {
            try
            {
                collapsingToolbarLayout.TitleEnabled = true;
                // An empty number gives a title of one space rather than an empty string.
                collapsingToolbarLayout.Title = string.IsNullOrEmpty(wOrderModel.WONumber) ? " " : wOrderModel.WONumber;
                if (string.IsNullOrEmpty(wOrderModel.MainTask))
                {
                    txt_task.Text = QuarevikAMCaption.Get("WorkOrder", "LblNoTaskMapped");
                }
                else
                {
                    txt_task.Text = wOrderModel.MainTask;
                }
                // WODate is nullable. A null value gives an empty string here, so the Value access
                // below runs only when a date exists.
                if (string.IsNullOrEmpty(wOrderModel.WODate.ToString()))
                {
                    txt_Date.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "LblDate"));
                }
                else
                {
                    // Shown in a fixed day/month/year pattern, whatever the device locale.
                    txt_Date.Text = wOrderModel.WODate.Value.ToString("dd/MM/yyyy");
                }
                if (string.IsNullOrEmpty(wOrderModel.WOType))
                {
                    txt_Type.Text = string.Join(" ", QuarevikAMCaption.Get("Common", "LblNo"), QuarevikAMCaption.Get("Common", "TitleType"));
                }
                else
                {
                    txt_Type.Text = wOrderModel.WOType;
                }
                #region "Priority"

                if (!string.IsNullOrEmpty(wOrderModel.WOPriorityColor))
                {
                    WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txt_Priority, Resource.String.priority, wOrderModel.WOPriorityColor, 16);
                    // The same colour string tints both the icon and the text. A string that
                    // Color.ParseColor cannot read throws here, and the catch skips the rest of
                    // the header update.
                    txt_Priority.SetTextColor(Color.ParseColor(wOrderModel.WOPriorityColor));
                }
                else
                {
                    WelveVo.Droid.AndroidHelper.FontIcons.SetDrawableLeftIcon(Context, txt_Priority, Resource.String.priority, Resource.Color.Gray_New, 16);
                    txt_Priority.SetTextColor(CustomColor.GetColor(Activity, Resource.Color.Black_New));
                }

                if (string.IsNullOrEmpty(wOrderModel.WOPriority))
                {
                    // Invisible, not Gone, so the priority label keeps its place in the layout
                    // when it is empty.
                    txt_Priority.Visibility = ViewStates.Invisible;
                }
                else
                {
                    txt_Priority.Visibility = ViewStates.Visible;
                    txt_Priority.Text = wOrderModel.WOPriority;
                }

                #endregion "Priority"

                #region "Status"

                if (!string.IsNullOrEmpty(wOrderModel.WOStatusColor))
                {
                    // The status chip background takes the status colour with white text, and
                    // falls back to a white background when no colour is set.
                    CustomColor.SetRoundedTextView(Context, txt_Status, ShapeType.Rectangle, 20, wOrderModel.WOStatusColor, Resource.Color.White, 0);
                }
                else
                {
                    CustomColor.SetRoundedTextView(Context, txt_Status, ShapeType.Rectangle, 20, "#ffffff", Resource.Color.White, 0);
                }

                #endregion "Status"

                // A missing percentage is shown as "0%".
                wo_Percentage.Text = wOrderModel.PercentComplete.HasValue ? wOrderModel.PercentComplete.ToString() + "%" : 0.ToString() + "%";
                // DaysOpen is shown as the model holds it, with no suffix.
                wo_Days_Active.Text = wOrderModel.DaysOpen.ToString();

                // Both captions are lowercased to match the small labels under the numbers.
                txt_Percentage.Text = QuarevikAMCaption.Get("WorkOrder", "LblCompleted").ToLower();
                txt_Days_Active.Text = QuarevikAMCaption.Get("WorkOrder", "LblWODaysActive").ToLower();
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// The status lookups are fetched first, then WOStatusEnable fills WOStatus from the cache
        /// and sets the locked state, and only then is the picker bound. Binding before WOStatus is
        /// filled would give the spinner an empty or stale list.
        /// </summary>
        private async Task InItWOStatusAsync()
        {
            try
            {
                await lookupService.FetchMasterLookups(false, new[] { "WOStatus" });
                WOStatusEnable();
                AndroidPickerView androidPicker = new AndroidPickerView(this.Activity);
                // The picker selects the model's current status. That first selection raises the
                // ItemSelected event that statusTouch skips.
                androidPicker.SetStatusPicker(spnWOStatus, WOStatus, wOrderModel.WOStatus, false);
                // Styles the spinner's drop-down popup as a white rounded rectangle with a grey
                // border.
                CustomColor.SpinnerPopupBg(Activity, spnWOStatus, ShapeType.Rectangle, 20, Resource.Color.White, Resource.Color.Gray, 0);
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Sets the lock state for the current status and reloads WOStatus. LoadWorkOrder calls it
        /// through InItWOStatusAsync, and UpdateWO calls it after every model change.
        /// </summary>
        private void WOStatusEnable()
        {
            try
            {
                // Closed and cancelled work orders are locked: the FAB menu and the info item are
                // hidden and the status spinner is turned off. The comparison ignores case.
                if (new string[] { "close", "cancel" }.ToList().Contains(wOrderModel.WOStatus.ToLower()))
                {
                    if (woiteminfo != null)
                    {
                        woiteminfo.SetVisible(false);
                    }
                    // Hiding the main FAB removes access to every floating action while the order
                    // is closed or cancelled.
                    fabMain.Visibility = ViewStates.Gone;
                    // Both branches reload the status options from the lookup cache, so the
                    // positions in WOStatus always match the options that are current when this
                    // runs.
                    WOStatus = lookupService.GetOptions("WOStatus").ToList();
                    spnWOStatus.Enabled = false;
                    txt_Arrow.Visibility = ViewStates.Gone;
                }
                else
                {
                    if (woiteminfo != null)
                    {
                        // In the open state the info item is shown only when the app is online.
                        woiteminfo.SetVisible(!Config.IS_OFFLINE);
                    }

                    WOStatus = lookupService.GetOptions("WOStatus").ToList();
                    txt_Arrow.Visibility = ViewStates.Visible;
                    // In the open state, the spinner is enabled exactly when the user has modify
                    // rights, while the arrow stays visible either way.
                    if (!isUserAllowed)
                    {
                        spnWOStatus.Enabled = false;
                    }
                    else
                    {
                        spnWOStatus.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void Spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // The spinner fires ItemSelected once when its selection is first set during
                // setup; counting touches skips that first event so only later user picks start a
                // status change. Reset calls to SetSelection that land on a different index also
                // pass through here once the count is above one.
                this.statusTouch++;
                if (this.statusTouch > 1)
                {
                    // The spinner and position are saved so OnActivityResult can restore the
                    // selection when the custom-field screen for request 234 is cancelled.
                    this.spinner = (Spinner)sender;
                    this.spinnerPosition = e.Position;
                    SetWorkOrderStatus(this.spinner, e.Position);
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// True when map view is turned on for work orders in the lookup settings. Any error is
        /// shown and counts as false, so the map item stays hidden.
        /// </summary>
        private bool CanWOBePlotted()
        {
            try
            {
                if (ViewHelper.IsMapViewEnabled(lookupService, EntityName.WorkOrder.ToString()))
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }

        /// <summary>
        /// Passes the model to MainActivity through its woVM field before asking it to show the
        /// map, so the map can read the order. Under any other host nothing happens.
        /// </summary>
        private void OpenWOOnMap()
        {
            try
            {
                if (this.Activity is MainActivity)
                {
                    MainActivity activity = (MainActivity)this.Activity;
                    activity.woVM = wOrderModel;
                    activity.DisplayMap("WorkOrderDetailFragment");
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        #endregion "Methods"

        #region "OptionMenu"

        /// <summary>
        /// Builds the menu from the shared work order menu. It runs first while wOrderModel is
        /// still null, and again after each InvalidateOptionsMenu call once the model is loaded or
        /// changed.
        /// </summary>
        public override void OnCreateOptionsMenu(Android.Views.IMenu menu, Android.Views.MenuInflater inflater)
        {
            try
            {
                inflater.Inflate(Resource.Menu.workorder, menu);
                // Items that do not apply to this screen are hidden from the shared workorder
                // menu.
                menu.FindItem(Resource.Id.save_item).SetVisible(false);
                // The map, info and reopen items are kept in fields so WOStatusEnable and the
                // status branches below can change them.
                woMap = menu.FindItem(Resource.Id.wo_MapView);
                woiteminfo = menu.FindItem(Resource.Id.wo_edit);
                woReopen = menu.FindItem(Resource.Id.wo_Reopen);
                menu.FindItem(Resource.Id.com_edit).SetVisible(false);
                woReopen.SetVisible(false);

                // Offline, only the info item is touched. The map, reopen, cost and delete items
                // keep the visibility set above or the one in the menu resource.
                if (Config.IS_OFFLINE)
                {
                    woiteminfo.SetVisible(false);
                }
                else
                {
                    // Until the work order has loaded, wOrderModel is null and the menu falls to
                    // the open-state branch.
                    if (wOrderModel != null && (wOrderModel.WOStatus.ToLower().Equals("close") || wOrderModel.WOStatus.ToLower().Equals("cancel")))
                    {
                        woiteminfo.SetVisible(false);
                        // Reopen is offered only when the user has both modify and reopen rights.
                        woReopen.SetVisible((WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_MODIFY) && WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_REOPEN)));

                        SpannableString s = new SpannableString("Reopen");
                        // Colours the whole "Reopen" title with a fixed colour. The span covers
                        // index 0 to the full length, and ExclusiveExclusive keeps text added at
                        // either end outside the span.
                        s.SetSpan(new ForegroundColorSpan(Color.ParseColor("#00A1FF")), 0, s.Length(), SpanTypes.ExclusiveExclusive);
                        woReopen.SetTitle(s);
                    }
                    else
                    {
                        woiteminfo.SetVisible(true);
                        woReopen.SetVisible(false);
                        // Cost calculation and delete are each shown by their own permission, and
                        // only for open orders. In the closed branch these items keep the
                        // visibility from the menu resource.
                        menu.FindItem(Resource.Id.wo_CalculateCost).SetVisible(QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_TOTAL_COST));
                        menu.FindItem(Resource.Id.wo_Delete).SetVisible(QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_DELETE));
                        FontIcons.SetMenuIcon(Context, woiteminfo, Resource.String.info_circle, Resource.Color.colorPrimaryDark_New, 24);
                    }

                    // The map item gets its icon in both branches, but its visibility depends on
                    // the map setting read through CanWOBePlotted.
                    FontIcons.SetMenuIcon(Context, woMap, Resource.String.mapmarker, Resource.Color.colorPrimaryDark_New, 24);
                    woMap.SetVisible(CanWOBePlotted());
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }

            // The base call runs after the try block, so it happens even when building the menu
            // failed part way.
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Runs each time the menu is about to be shown, after OnCreateOptionsMenu. It hides items
        /// of the shared menu that belong to other screens, including the second map item, which
        /// still gets its icon.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                menu.FindItem(Resource.Id.new_history).SetVisible(false);
                menu.FindItem(Resource.Id.parent_woHirarchy).SetVisible(false);
                menu.FindItem(Resource.Id.sub_woHirarchy).SetVisible(false);
                menu.FindItem(Resource.Id.mainTask).SetVisible(false);
                mapItem = menu.FindItem(Resource.Id.wa_MapView);
                mapItem.SetVisible(false);
                FontIcons.SetMenuIcon(Context, mapItem, Resource.String.mapmarker, Resource.Color.colorPrimary_New, 24);
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // The returned task is not awaited, so exceptions thrown after its first await
                // never reach this catch block.
                OnOptionsItemSelectedAsync(item);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            // Every item is reported as handled, whether or not the switch in
            // OnOptionsItemSelectedAsync matched it.
            return true;
        }

        /// <summary>
        /// Dispatches the chosen item. Only reopen is awaited; cost calculation is async void and
        /// delete and map run synchronously, so their errors are handled inside those methods.
        /// </summary>
        private async Task OnOptionsItemSelectedAsync(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.wo_CalculateCost:
                        // OnCalculateCost runs the cost calculation on the server, then fetches
                        // the work order again so the pages show the new totals.
                        OnCalculateCost();
                        break;
                    case Resource.Id.wo_Delete:
                        OnDeleteWorkOrder();
                        break;
                    case Resource.Id.wo_Reopen:
                        // Reopen always sets the status to "Open" and skips the mandatory field
                        // checks.
                        await UpdateWOStatus("Open", true);
                        break;
                    case Resource.Id.wo_MapView:
                        OpenWOOnMap();
                        break;
                    default: break;
                }

                // The base result is ignored. OnOptionsItemSelected always returns true.
                base.OnOptionsItemSelected(item);
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Runs the cost calculation, then loads the order again so the totals are current. Only
        /// the pages receive the new model here; the header and spinner keep what they had.
        /// </summary>
        public async void OnCalculateCost()
        {
            try
            {
                // This uses the shared progress field, so the dialog is dismissed whether the
                // calculation or the reload throws.
                this.progress = ProgressBarLoader.show(this.Activity, "Please wait...");
                await wOService.CalculateCost(wOrderModel.WOID);
                wOrderModel = await wOService.GetWorkOrder(wOrderModel.WOID, true);
                wOPages.UpdateWO(wOrderModel);

                ProgressBarLoader.Dismiss(this.progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(this.progress);
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void OnDeleteWorkOrder()
        {
            try
            {
                // Asks for confirmation before deleting. Only the OK handler calls the server; the
                // cancel button's empty delegate just lets the dialog close.
                Android.Support.V7.App.AlertDialog.Builder d = new Android.Support.V7.App.AlertDialog.Builder(base.Activity);
                d.SetMessage(QuarevikAMCaption.Get("WorkOrder", "LblDeleteConfirmationMessage"));
                d.SetTitle(QuarevikAMCaption.Get("WorkOrder", "TitleDeleteWorkOrder"));
                d.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async delegate (object sender, DialogClickEventArgs e)
                {

                    // Each confirmed delete shows its own progress dialog, separate from the
                    // shared progress field.
                    ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");
                    try
                    {
                        // The progress dialog is dismissed on failure too. A false result leaves
                        // the screen open with no message.
                        if (await wOService.DeleteWorkOrder(wOrderModel.WOID))
                        {
                            // On success a short toast confirms the delete, then MainActivity
                            // leaves this screen through ReplaceView because the order no longer
                            // exists.
                            Toast.MakeText(Activity, QuarevikAMExceptionHelper.Success("Delete", "Work Order"), ToastLength.Short).Show();
                            if (Activity is MainActivity)
                            {
                                ((MainActivity)Activity).ReplaceView();
                            }
                        }
                        ProgressBarLoader.Dismiss(progressBar);
                    }
                    catch (Exception)
                    {
                        ProgressBarLoader.Dismiss(progressBar);
                    }
                });
                d.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), delegate
                {
                });
                Dialog dialog = d.Create();
                // The dialog is styled as a rounded white rectangle on a semi-transparent
                // background before it is shown.
                CustomColor.SetRoundedDialog(Activity, dialog, ShapeType.Rectangle, 30, Resource.Color.White, Resource.Color.semiTransparent, 0);
                dialog.Show();
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        #endregion "OptionMenu"

        #region "floatingButton"

        public void OnClick(View v)
        {
            try
            {
                // The main FAB toggles the menu. The switch below then handles the individual
                // action buttons.
                if (v.Id == Resource.Id.fab)
                {
                    if (!isFabOpen)
                        ShowFabMenu();
                    else
                        HideFabMenu();
                }

                switch (v.Id)
                {
                    case Resource.Id.fabAddTime:
                        // The time entry, checklist and task screens get the whole model as JSON
                        // under the key "WorkOrder". Comments and attachments get only the id and
                        // the module name.
                        Intent intentTimeSheet = new Intent(Activity, typeof(WOAddTimeActivity));
                        intentTimeSheet.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        // Child screens receive a JSON snapshot of the model, and changes come
                        // back through OnActivityResult.
                        intentTimeSheet.PutExtra("WorkOrder", JsonConvert.SerializeObject(wOrderModel));
                        // Started through the host activity with request code 457, so the result
                        // reaches the activity's OnActivityResult; request 234 below is started
                        // from the fragment itself.
                        Activity.StartActivityForResult(intentTimeSheet, 457);
                        break;

                    case Resource.Id.fabChecklist:
                        Intent intentChecklist = new Intent(Activity, typeof(WOChecklistActivity));
                        intentChecklist.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        intentChecklist.PutExtra("WorkOrder", JsonConvert.SerializeObject(wOrderModel));
                        Activity.StartActivityForResult(intentChecklist, 457);
                        break;

                    case Resource.Id.fabComment:
                        Intent intentComment = new Intent(Activity, typeof(CommentActivity));
                        intentComment.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        intentComment.PutExtra("Id", WOID);
                        intentComment.PutExtra("Module", EntityName.WorkOrder.ToString());
                        // The comment screen is started without waiting for a result, so its
                        // changes do not come back to this fragment.
                        Context.StartActivity(intentComment);
                        break;
                    case Resource.Id.bgFabMenu:
                        HideFabMenu();
                        break;
                    case Resource.Id.fabAddTask:
                        Intent intentTask = new Intent(Activity, typeof(WOTaskActivity));
                        intentTask.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                        intentTask.PutExtra("WorkOrder", JsonConvert.SerializeObject(wOrderModel));
                        // The task screen is also started without a result.
                        Context.StartActivity(intentTask);
                        break;
                    case Resource.Id.fabAttachment:
                        // Attachments are checked against the upload right here as well, since the
                        // button's enabled state is set only when the menu opens.
                        if (QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_UPLOAD))
                        {
                            Intent intentAttachment = new Intent(Activity, typeof(AttachmentsActivity));
                            intentAttachment.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                            intentAttachment.PutExtra("entityId", WOID);
                            intentAttachment.PutExtra("moduleName", EntityName.WorkOrder.ToString());
                            // Started from the fragment, also without a result.
                            StartActivity(intentAttachment);
                        }
                        break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void HideFabMenu()
        {
            try
            {
                // isFabOpen is static, so it is shared by every instance of this fragment.
                isFabOpen = false;
                // Every animation here is asynchronous. The rows slide back while this method
                // returns at once.
                fabMain.Animate().Rotation(0);
                bgFabMenu.Animate().Alpha(0);
                // The background is set to Gone straight away, so it stops catching taps while its
                // fade-out is still running.
                bgFabMenu.Visibility = ViewStates.Gone;
                CloseAnimation(lLTimesheet);
                CloseAnimation(lLComments);
                CloseAnimation(lLAttachment);
                CloseAnimation(lLChecklist);
                // The listener hides the action rows only after the slide-back finishes, and only
                // if the menu was not reopened in the meantime.
                lLTaskList.Animate().TranslationY(0).SetListener(new FabAnimatorListener(lLTaskList, lLTimesheet, lLComments, lLAttachment, lLChecklist));
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void CloseAnimation(View fab)
        {
            try
            {
                // Slides a row back to its resting position and clears any rotation.
                fab.Animate().TranslationY(0).Rotation(0);
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void ShowFabMenu()
        {
            try
            {
                // The flag is set before the rows animate, so a close listener still pending from
                // an earlier hide finds the menu open and leaves the rows visible.
                isFabOpen = true;

                // The rows must be made visible first, because the end of HideFabMenu's animation
                // set them to Gone.
                lLTaskList.Visibility = ViewStates.Visible;
                lLAttachment.Visibility = ViewStates.Visible;
                lLComments.Visibility = ViewStates.Visible;
                lLTimesheet.Visibility = ViewStates.Visible;
                lLChecklist.Visibility = ViewStates.Visible;
                fabChecklist.SetVisibility(ViewStates.Visible);
                fabAddTime.SetVisibility(ViewStates.Visible);
                fabComment.SetVisibility(ViewStates.Visible);
                fabAttachment.SetVisibility(ViewStates.Visible);
                fabAddTask.SetVisibility(ViewStates.Visible);

                // The background appears behind the buttons so a tap outside them reaches OnClick
                // and closes the menu.
                bgFabMenu.Visibility = ViewStates.Visible;

                // Task, time and checklist actions need both an online connection and modify
                // rights. Comments stay enabled at all times.
                fabAddTask.Enabled = !Config.IS_OFFLINE && isUserAllowed;
                fabAddTime.Enabled = !Config.IS_OFFLINE && isUserAllowed;
                fabChecklist.Enabled = !Config.IS_OFFLINE && isUserAllowed;
                // The attachment button follows the upload right only, with no offline check.
                fabAttachment.Enabled = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_UPLOAD);

                // Rotating the main button by 135 degrees marks the open state. HideFabMenu turns
                // it back to 0.
                fabMain.Animate().Rotation(135);
                bgFabMenu.Animate().Alpha(1);
                // Each row slides up by its own dimension resource. Negative translation moves a
                // view up, and the different offsets keep the rows apart.
                lLTaskList.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_120)).Rotation(0);
                lLTimesheet.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_70)).Rotation(0);
                lLComments.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_75)).Rotation(0);
                lLAttachment.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_105)).Rotation(0);
                lLChecklist.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.standard_110)).Rotation(0);
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        #endregion "floatingButton"

        /// <summary>
        /// Called with the spinner position the user picked, and maps it to a status id through
        /// WOStatus. The index is read outside the try block, so an out-of-range position throws to
        /// Spinner_ItemSelected, which catches it.
        /// </summary>
        public void SetWorkOrderStatus(Spinner woSpinner, int position)
        {
            String woStatusID = WOStatus[position].OptionID;
            try
            {
                #region "check permission"

                // The permission check is made against the target status id, so a user can be
                // allowed some status changes and refused others.
                bool isPermissionAllowed = ViewHelper.IsUserAllowed(Activity, EntityName.WorkOrder.ToString(), woStatusID);
                #endregion "check permission"

                if (isPermissionAllowed == true)
                {
                    // Picking the status the work order already has does nothing and shows no
                    // dialog.
                    if (!wOrderModel.WOStatus.Equals(woStatusID))
                    {
                        Android.Support.V7.App.AlertDialog.Builder d = new Android.Support.V7.App.AlertDialog.Builder(base.Activity);
                        d.SetMessage(QuarevikAMCaption.Get("WorkOrder", "MsgWOStatusCOnfirm"));
                        d.SetTitle(QuarevikAMCaption.Get("WorkOrder", "TitleWorkOrderConfirm"));
                        d.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async delegate (object sender, DialogClickEventArgs e)
                        {
                            try
                            {

                                // The confirm handler runs later, when the user taps OK, so
                                // woStatusID is captured from the enclosing call at that time.
                                woStatus = woStatusID;
                                // The target status is stored in woStatus before the mandatory
                                // check, because SetUDFMandatoryBasedOnStatus and
                                // CustomFieldContainsStatus both read it.
                                string status = MandatoryFieldRequired();
                                // "RequiredAndEmpty" sends the user to fill in the custom fields
                                // first (request 234). If the user lacks modify rights, nothing
                                // happens and the spinner stays on the picked status. A null
                                // result from a failed check matches neither branch.
                                if (status.Equals("RequiredAndEmpty"))
                                {
                                    if (isUserAllowed)
                                    {
                                        Intent intent = new Intent(Activity, typeof(EditUDFActivity));
                                        intent.PutExtra("workOrder", JsonConvert.SerializeObject(wOrderModel));
                                        intent.PutExtra("status", woStatusID);
                                        // Started from the fragment with code 234, so the result
                                        // comes back to this fragment's OnActivityResult, which
                                        // restores the spinner on cancel.
                                        StartActivityForResult(intent, 234);
                                    }
                                }
                                else if (status.Equals("RequiredAndNotEmpty"))
                                {
                                    // The save is awaited before the meter reading check, so the
                                    // prompt appears only after UpdateWOStatus has finished,
                                    // whether it saved or showed errors.
                                    await UpdateWOStatus(woStatusID, false);
                                    // Here the exact string "Close" is required, so a status
                                    // option with different casing skips the meter reading prompt.
                                    if (woStatusID == "Close" && !Config.IS_OFFLINE)
                                    {
                                        await OnEditMeterReading();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var exception = QuarevikAMExceptionHelper.Handle(ex);
                                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                            }
                        });
                        // Cancelling the confirm dialog puts the spinner back on the saved status.
                        // Closing the dialog without pressing either button runs neither handler
                        // and leaves the spinner on the pick.
                        d.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), delegate
                        {
                            ResetWOStatus();
                        });
                        Dialog dialog = d.Create();
                        CustomColor.SetRoundedDialog(Activity, dialog, ShapeType.Rectangle, 30, Resource.Color.White, Resource.Color.semiTransparent, 0);
                        dialog.Show();
                    }
                }
                else
                {
                    // If the user lacks permission for the chosen status, the spinner goes back to
                    // the current status.
                    ResetWOStatus();
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Asks the server for the order's assets with meter reading details and, when a reading
        /// update applies, offers to open the meter reading screen. Two callers use it: a confirmed
        /// close in SetWorkOrderStatus, and a returned "workorder" result in OnActivityResult.
        /// </summary>
        private async Task OnEditMeterReading()
        {
            try
            { 
                WOAssetsWithPMAndReadingDetailsVM wOAssetsWithPMAndReadingDetailsVM =  await wOService.GetMeterReadingWOAssets(this.WOID);
                // The prompt appears only when the server reports at least one reading detail and
                // UpdatePMMeterReading is set; otherwise this returns quietly.
                if (wOAssetsWithPMAndReadingDetailsVM != null && wOAssetsWithPMAndReadingDetailsVM.ReadingDetails != null
                    && wOAssetsWithPMAndReadingDetailsVM.ReadingDetails.Count > 0 && wOAssetsWithPMAndReadingDetailsVM.UpdatePMMeterReading)
                {
                    Android.Support.V7.App.AlertDialog.Builder d = new Android.Support.V7.App.AlertDialog.Builder(base.Activity);
                    d.SetMessage(QuarevikAMCaption.Get("Common", "MsgUpdateMeterReading"));
                    d.SetTitle(QuarevikAMCaption.Get("Common", "TitleUpdateMeterReading"));

                    d.SetPositiveButton(QuarevikAMCaption.Get("Common", "BtnOk"), async delegate (object sender, DialogClickEventArgs e)
                    {
                        try
                        {
                            Intent intent = new Intent(Activity, typeof(AssetMeterReadingActivity));
                            // The reading screen gets the whole server response as JSON and is
                            // started without waiting for a result.
                            intent.PutExtra("woAssetPM", JsonConvert.SerializeObject(wOAssetsWithPMAndReadingDetailsVM));
                            StartActivity(intent);
                        }
                        catch (Exception ex)
                        {
                            var exception = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                        }
                    });
                    // The cancel button only closes the prompt; no reading is required.
                    d.SetNegativeButton(QuarevikAMCaption.Get("Common", "BtnConfirmCancel"), delegate
                {
                });
                Dialog dialog = d.Create();
                CustomColor.SetRoundedDialog(Activity, dialog, ShapeType.Rectangle, 30, Resource.Color.White, Resource.Color.semiTransparent, 0);
                dialog.Show();
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Moves the spinner back to the model's saved status. If that lands on a different index,
        /// ItemSelected fires; SetWorkOrderStatus then either finds the pick equal to the saved
        /// status and does nothing, or resets again to the same index, which raises no further
        /// event.
        /// </summary>
        private void ResetWOStatus()
        {
            try
            {
                int defaultValue = -1;
                // FindIndex returns -1 when the current status is not among the options, and that
                // value is passed straight to SetSelection.
                defaultValue = WOStatus.FindIndex(r => r.OptionID.Equals(wOrderModel.WOStatus));
                spnWOStatus.SetSelection(defaultValue);
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Returns "RequiredAndEmpty" when the target status makes a custom field mandatory and a
        /// mandatory field is blank or whitespace, "RequiredAndNotEmpty" otherwise, and null if an
        /// exception is caught.
        /// </summary>
        private string MandatoryFieldRequired()
        {
            try
            {
                // The IsMandatory flags must be updated for the target status before the loop
                // below reads them.
                SetUDFMandatoryBasedOnStatus();
                // The loop below runs only when some field's status list names the target status.
                // Otherwise the result is "RequiredAndNotEmpty" whatever the IsMandatory flags
                // say.
                if (CustomFieldContainsStatus())
                {
                    foreach (CustomFieldVM item in wOrderModel.CustomFields)
                    {
                        if (item.IsMandatory)
                        {
                            // Whitespace-only data counts as empty, so a field holding "  " still
                            // sends the user to the edit screen.
                            if (string.IsNullOrWhiteSpace(item.FieldData))
                            {
                                // Returns at the first mandatory empty field; the edit screen
                                // shows all fields anyway.
                                return "RequiredAndEmpty";
                            }
                        }
                    }
                }
                return "RequiredAndNotEmpty";
            }
            catch(Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return null;
            }
        }

        /// <summary>
        /// Returns true when at least one custom field's status list contains woStatus. For
        /// example, strStatus "Close,Cancel" with woStatus "Cancel" gives true, and "Open" gives
        /// false. Any exception is shown and the result is false.
        /// </summary>
        private bool CustomFieldContainsStatus()
        {
            try
            {
                foreach (CustomFieldVM item in wOrderModel.CustomFields)
                {
                    string statusList = item.strStatus;
                    if (!string.IsNullOrWhiteSpace(statusList))
                    {
                        // strStatus is a comma-separated list of status IDs, matched exactly with
                        // no trimming, so "Open, Close" does not match "Close" because of the
                        // leading space.
                        var values = statusList.Split(',').ToList();
                        if (values.Contains(woStatus))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return false;
        }

        /// <summary>
        /// Marks each custom field mandatory for the target status. A field with strStatus
        /// "Open,Close" becomes mandatory when woStatus is "Close" and optional when it is
        /// "Cancel". The changes are made on wOrderModel itself, so they go to the server with the
        /// next save or the edit screen's JSON.
        /// </summary>
        private void SetUDFMandatoryBasedOnStatus()
        {
            try
            {
                for (int i = 0; i < wOrderModel.CustomFields.Count; i++)
                {
                    // Fields whose strStatus is null or blank keep their existing IsMandatory
                    // value; only fields with a status list are changed.
                    if (wOrderModel.CustomFields[i].strStatus != null)
                    {
                        string statusList = wOrderModel.CustomFields[i].strStatus;
                        if (!string.IsNullOrWhiteSpace(statusList))
                        {
                            var values = statusList.Split(',').ToList();
                            if (values.Count > 0 && values.Contains(woStatus))
                            {
                                wOrderModel.CustomFields[i].IsMandatory = true;
                            }
                            else
                            {
                                wOrderModel.CustomFields[i].IsMandatory = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Checks whether the target status may be saved, then saves it. For close or cancel it
        /// gathers two kinds of blocking message: empty service request fields tied to that status,
        /// and linked purchase requests or orders. When nothing blocks, it updates the linked
        /// request status and calls the three-argument overload to save.
        /// </summary>
        private async Task UpdateWOStatus(string status, bool reopen)
        {
            try
            {
                this.progress = ProgressBarLoader.show(Activity, "Please wait...");
                // The error list is replaced on every attempt so that messages from an earlier try
                // are not shown again.
                updateErrors = new List<string>();
                // This check ignores case, but the Contains test below compares the raw status
                // string against the service request field statuses, so "close" and "Close" are
                // treated differently there.
                if (status.ToLower() == "close" || status.ToLower() == "cancel")
                {
                    // Service request fields are checked only when the order is linked to a
                    // request with a positive SRID.
                    if (wOrderModel.SRID != null && wOrderModel.SRID > 0)
                    {
                        // The division falls back to the parent division when DivisionID is 0, and
                        // becomes null when both are 0. For example, DivisionID 0 with
                        // ParentDivisionID 7 gives 7.
                        int? divisonId = wOrderModel.DivisionID == 0 ? (wOrderModel.ParentDivisionID == 0 ? (int?)null : wOrderModel.ParentDivisionID) : wOrderModel.DivisionID;
                        int? srType = wOrderModel.ServiceRequest.SRTypeID == null ? (int?)null : wOrderModel.ServiceRequest.SRTypeID;
                        // The request's fields are fetched fresh from the lookup service for its
                        // id, type and division, not taken from the model.
                        var udfList = await lookupService.FetchCustomFields(EntityName.ServiceRequest.ToString(), wOrderModel.SRID, srType, divisonId, null);
                        var udfListReq = udfList as List<CustomFieldVM>;
                        // Every service request field that is tied to the target status and has no
                        // data adds an error. The errors are collected rather than stopping at the
                        // first one, so the user sees them all together.
                        foreach (var item in udfListReq)
                        {
                            var statuses = !string.IsNullOrEmpty(item.strStatus) ? item.strStatus.Split(new char[] { ',' }).ToList() : new List<string>();
                            if (statuses.Contains(status) && string.IsNullOrEmpty(item.FieldData))
                            {
                                // Each message names the field caption and the request number, for
                                // example "Cost is Required in Service Request" followed by that
                                // number.
                                updateErrors.Add(item.Caption + " is Required in Service Request " + wOrderModel.ServiceRequest.SRNumber);
                            }
                        }
                    }
                }
                // Linked purchase requests and orders block a close or cancel. Each flag adds a
                // caption message formatted with the target status, and a null flag counts as not
                // linked.
                if (status.ToLower() == "close" || status.ToLower() == "cancel")
                {
                    if (wOrderModel.IsWOWithPR != null)
                    {
                        if (wOrderModel.IsWOWithPR == true)
                        {
                            updateErrors.Add(string.Format(QuarevikAMCaption.Get("WorkOrder", "MsgIsWOWithPR"), status));
                        }
                    }
                    if (wOrderModel.IsWOWithPO != null)
                    {
                        if (wOrderModel.IsWOWithPO == true)
                        {
                            updateErrors.Add(string.Format(QuarevikAMCaption.Get("WorkOrder", "MsgIsWOWithPO"), status));
                        }
                    }
                }

                // Any collected error cancels the update and puts the spinner back on the current
                // status. Distinct removes repeated messages, since the same text can be added
                // more than once.
                if (updateErrors.Any())
                {
                    // The spinner is reset before the error list is shown, so it already shows the
                    // saved status behind the dialog.
                    ResetWOStatus();
                    DialogAlert.ShowErrorMessages(Activity, updateErrors.Distinct().ToList(), delegate { }, "Error");
                }
                else
                {
                    // CloseLinkSR runs before the update so that, when the company option lists
                    // this status, the linked request's status is set to "Close" on the model that
                    // UpdateWorkOrder sends.
                    await CloseLinkSR(reopen, status);
                    // When reopening against a closed service request, this call only resets the
                    // spinner; the real update is made later from the Yes/No handlers in
                    // CloseLinkSR, and those set ReopenSR first.
                    await UpdateWOStatus(reopen, status, false);
                }
                // The shared progress dialog closes here, even when CloseLinkSR has left the
                // reopen-request dialog open for an answer.
                ProgressBarLoader.Dismiss(this.progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(this.progress);
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Saves the status, unless a reopen still waits for an answer about the closed service
        /// request. UpdateWOStatus(string, bool) calls it directly with isDialogButtonClicked
        /// false, and the Yes and No handlers in CloseLinkSR call it with true.
        /// </summary>
        private async Task UpdateWOStatus(bool reopen, string status, bool isDialogButtonClicked)
        {
            // This overload shows its own progress dialog, separate from the shared progress field
            // used by its caller.
            ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                // Reopen updates go through straight away unless the linked service request is
                // "Close"; in that case they wait until the reopen-request dialog answers with
                // isDialogButtonClicked true. A non-reopen update always goes through.
                if (!reopen || reopen & isDialogButtonClicked || (reopen && wOrderModel?.ServiceRequest?.SRStatus != "Close"))
                {
                    // Both the display value and the status id are set to the same string before
                    // the model is sent.
                    wOrderModel.WOStatusValue = status;
                    wOrderModel.WOStatus = status;
                    // The server's response replaces the model, so every later refresh shows what
                    // was saved, including any change to the linked request.
                    wOrderModel = await wOService.UpdateWorkOrder(wOrderModel);
                    UpdateWO(wOrderModel);
                }
                else
                {
                    // A reopen still waiting for an answer about the closed request puts the
                    // spinner back until the user answers.
                    ResetWOStatus();
                }
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Adjusts the linked service request before a save. While the request is "WO In Progress",
        /// a status named in the company option marks it "Close". When reopening against a request
        /// already "Close", it asks whether to reopen the request as well. Other cases leave the
        /// request as it is.
        /// </summary>
        private async Task CloseLinkSR(bool reopen, string status)
        {
            try
            {
                if (wOrderModel?.ServiceRequest?.SRStatus == "WO In Progress")
                {
                    // An empty or missing option skips the change, and the request stays "WO In
                    // Progress".
                    string cOption = lookupService.GetCompanyOption("WOStatustoCloseSR");
                    if (!string.IsNullOrEmpty(cOption))
                    {
                        // The company option is a semicolon-separated list of work order statuses,
                        // for example "Close;Complete". A match is exact and case-sensitive
                        // against the status passed in.
                        string[] s = cOption.Split(';');
                        // Only the model is changed here. The new request status reaches the
                        // server with the next UpdateWorkOrder call.
                        if (s != null && s.Contains(status))
                        {
                            wOrderModel.ServiceRequest.SRStatus = "Close";
                        }
                    }

                }
                else if (reopen)
                {
                    // The SR-status checks compare exact, case-sensitive strings, so "close" or
                    // "CLOSE" does not open this dialog.
                    if (wOrderModel?.ServiceRequest?.SRStatus == "Close")
                    {
                        Android.Support.V7.App.AlertDialog.Builder d = new Android.Support.V7.App.AlertDialog.Builder(base.Activity);
                        d.SetMessage(QuarevikAMCaption.Get("WorkOrder", "MsgReopenSRConfirm"));
                        d.SetTitle(QuarevikAMCaption.Get("WorkOrder", "TitleWorkOrderConfirm"));
                        d.SetPositiveButton("Yes", async delegate (object sender, DialogClickEventArgs e)
                        {
                            try
                            {
                                // ReopenSR is set on the model so the following save tells the
                                // server whether to reopen the request too.
                                wOrderModel.ReopenSR = true;
                                await UpdateWOStatus(reopen, status, true);
                            }
                            catch (Exception ex)
                            {
                                var exception = QuarevikAMExceptionHelper.Handle(ex);
                                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                            }
                        });
                        d.SetNegativeButton("No", async delegate (object sender, DialogClickEventArgs e)
                        {
                            // Answering No still saves the reopened order, and only leaves the
                            // request closed.
                            wOrderModel.ReopenSR = false;
                            await UpdateWOStatus(reopen, status, true);
                        });
                        Dialog dialog = d.Create();
                        CustomColor.SetRoundedDialog(Activity, dialog, ShapeType.Rectangle, 30, Resource.Color.White, Resource.Color.semiTransparent, 0);
                        dialog.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Makes a new model current and refreshes everything that depends on it. The status
        /// options and lock state come first so the index lookup uses the current list, then the
        /// spinner selection, header, pages and menu follow.
        /// </summary>
        public void UpdateWO(WorkOrderVM wo)
        {
            try
            {
                wOrderModel = wo;
                WOStatusEnable();
                int defaultValue = -1;
                // The spinner is re-selected to the status the server returned. This selection can
                // raise ItemSelected again, and statusTouch is already past 1 at this point.
                defaultValue = WOStatus.FindIndex(r => r.OptionID == wOrderModel.WOStatus);
                // A status missing from the options gives -1 from FindIndex, and that value is
                // passed to SetSelection unchanged.
                spnWOStatus.SetSelection(defaultValue); 
                UpdateViewAsync();
                if (wOPages != null)
                {
                    wOPages.UpdateWO(wOrderModel);
                }
                // Rebuilds the menu so reopen, info, cost and delete match the new status.
                Activity.InvalidateOptionsMenu();
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Accepts an updated model from outside. It is applied only when the pages exist and the
        /// model is not null, and it refreshes the pages and header but not the spinner, lock state
        /// or menu. Exceptions are rethrown to the caller.
        /// </summary>
        public void RefreshFragment(WorkOrderVM _workOrder)
        {
            try
            {
                if (wOPages != null && _workOrder != null)
                {
                    wOrderModel = _workOrder;
                    wOPages.UpdateWO(wOrderModel);
                    UpdateViewAsync();
                }
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Sends the selected assets to the server for this order and shows the order it returns in
        /// the header and pages. The spinner and menu are not refreshed here.
        /// </summary>
        public async Task AttachAssets(List<AssetListVM> selectedAssets)
        {
            try
            {
                this.progress = ProgressBarLoader.show(Activity, "Please wait...");
                WorkOrderVM wo = await this.wOService.AddAssets(selectedAssets, this.WOID);
                wOrderModel = wo;
                UpdateViewAsync();
                if (wOPages != null)
                {
                    wOPages.UpdateWO(wo);
                }
                ProgressBarLoader.Dismiss(this.progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(this.progress);
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        #region "Private Class"

        /// <summary>
        /// FabAnimatorListener sets the given views to Gone when the close animation ends, as long
        /// as the menu is still closed.
        /// </summary>
        private class FabAnimatorListener : Java.Lang.Object, Android.Animation.Animator.IAnimatorListener
        {
            /// <summary>
            /// Views to hide once the slide-back animation ends.
            /// </summary>
            private View[] viewsToHide;

            /// <summary>
            /// params lets HideFabMenu pass the rows directly, without building an array first.
            /// </summary>
            public FabAnimatorListener(params View[] viewsToHide)
            {
                this.viewsToHide = viewsToHide;
            }

            public void OnAnimationCancel(Android.Animation.Animator animation)
            {
            }

            /// <summary>
            /// A ViewPropertyAnimator keeps this listener for later animations of the same view. It
            /// therefore also runs after ShowFabMenu's slide of that row, and does nothing there
            /// because isFabOpen is true.
            /// </summary>
            public void OnAnimationEnd(Android.Animation.Animator animation)
            {
                if (!WODetailFragment.isFabOpen)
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

        #endregion "Private Class"

        /// <summary>
        /// Receives results of screens started from this fragment: the custom-field screen (234),
        /// the attachment screen, and any results the host passes on. An OK result with data
        /// replaces the model and refreshes through UpdateWO; a cancelled custom-field edit
        /// restores the spinner.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            try
            {
                // The base call runs first, before this fragment's own handling.
                base.OnActivityResult(requestCode, resultCode, data);
                // Any result that comes back OK with data replaces the model, whatever the request
                // code was.
                if (data != null && resultCode == (int)Result.Ok)
                {
                    // The result can carry the work order under "model", "workorder" or
                    // "workOrder". The keys are case-sensitive and are checked in that order. Only
                    // "workorder" triggers the meter reading prompt after a close.
                    if (!string.IsNullOrEmpty(data.GetStringExtra("model")))
                    {
                        wOrderModel = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("model"));
                    }
                    else if (!string.IsNullOrEmpty(data.GetStringExtra("workorder")))
                    {
                        wOrderModel = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workorder"));
                        // Only a result under the "workorder" key can trigger the meter reading
                        // prompt, and only when its status is exactly "Close" and the app is
                        // online.
                        if (wOrderModel.WOStatus == "Close" && !Config.IS_OFFLINE)
                        {
                            await OnEditMeterReading();
                        }
                    }
                    else if (!string.IsNullOrEmpty(data.GetStringExtra("workOrder")))
                    {
                        wOrderModel = JsonConvert.DeserializeObject<WorkOrderVM>(data.GetStringExtra("workOrder"));
                    }
                    // Runs even when none of the three keys held data, and then only refreshes the
                    // view from the unchanged model.
                    UpdateWO(wOrderModel);

                    // Closes the FAB menu that was left open when a child screen was started from
                    // it.
                    if (isFabOpen) HideFabMenu();
                }
                else if (resultCode == (int)Result.Canceled && requestCode == 234)
                {
                    int defaultValue = -1;
                    // Cancelling the custom-field screen leaves the status unchanged on the
                    // server, so the spinner goes back to the model's saved status.
                    defaultValue = WOStatus.FindIndex(r => r.OptionID == wOrderModel.WOStatus);
                    // This uses the spinner saved by Spinner_ItemSelected, which is set only once
                    // a user has picked a status; request 234 is started only from that path.
                    spinner.SetSelection(defaultValue);
                }
            }
            catch (Exception ex)
            {
                var exception = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, exception, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }
    }
}
