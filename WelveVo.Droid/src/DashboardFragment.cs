/*
 * Shows a home dashboard with counts and short lists of the user's work orders and service
 * requests, and turns taps on them into navigation to filtered list screens or detail screens.
 * OnCreateView inflates the layout, sets up the collapsing toolbar and finds the views through
 * InItViews. OnActivityCreated then awaits ReloadView, which fetches the dashboard statistics once
 * and, for each module the user may view, fills the counts and the three most recent items. The
 * statistics are kept in fields that later clicks read, so the Active filter built by
 * NavigateToWOFragment or LoadSRModuleList depends on ReloadView having run first. Count taps
 * build a new list fragment with status filters and replace the main content frame with it, while
 * item taps open a detail fragment that goes on the back stack.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using WelveVo.Helpers;
using WelveVo.Models;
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
    /// Dashboard screen fragment; every view field below stays null until InItViews runs from
    /// OnCreateView, so any method touching them relies on the view having been created.
    /// </summary>
    public class DashboardFragment : BaseListFragment
    {
        /// <summary>
        /// Count labels for each module's New, Active and Closed buckets, plus the two empty-list
        /// messages; SetWOStats and SetSRStats write the counts, and SetWOList and SetSRList toggle
        /// the empty messages.
        /// </summary>
        Android.Widget.TextView srNew, srActive, srClosed, woNew, woActive, woClosed, emptyVw, sremptyVw;
        LinearLayoutManager mWOLayoutManager, mSRLayoutManager;
        RecyclerView myWOs, mySRs;
        Android.Widget.LinearLayout listVw;
        Android.Support.Design.Widget.CollapsingToolbarLayout collapsingToolbarLayout;
        Android.Support.Design.Widget.AppBarLayout appBarLayout;
        /// <summary>
        /// Dashboard statistics keyed by section name; ReloadView replaces it on each run, and the
        /// Set*Stats methods read the entries named "My Work Order" and "My Service Request".
        /// </summary>
        Dictionary<string, DashboardVM> dashboardStats;
        LookupService lookupService;
        WorkOrderService workOrderService;
        ServiceRequestService serviceRequestService;
        Android.Widget.ProgressBar listProgress;
        WorkOrderListAdapter woListAdapter;
        SRListAdapter srListAdapter;
        /// <summary>
        /// Each list holds at most three recent items; the adapter click handlers index into these
        /// fields by row position, so they must match what the adapters show.
        /// </summary>
        List<WorkOrderListVM> workOrderList;
        List<ServiceRequestListVM> serviceRequestList;
        /// <summary>
        /// Midnight at the start of the next day, computed once when the fragment is constructed;
        /// the ClosedToday filters use it as the exclusive upper bound on StatusChangeDate.
        /// </summary>
        DateTime tommorrowDate = DateTime.Today.AddDays(1);
        /// <summary>
        /// Comma-separated status lists taken from the dashboard statistics; when present they
        /// replace the fixed exclusion rules of the Active filter.
        /// </summary>
        string srActiveStatus, woActiveStatus;
        /// <summary>
        /// Only caches the shared service instances; no view work happens here because the fragment
        /// has no view yet.
        /// </summary>
        public DashboardFragment()
        {
            lookupService = LookupService.Instance;
            workOrderService = WorkOrderService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Enable Option Menu
            HasOptionsMenu = true;
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with attachToRoot false because the fragment manager attaches the returned
            // view itself; the view is returned even when the setup below throws, so the user gets
            // the layout plus an error dialog.
            Android.Views.View view = inflater.Inflate(Resource.Layout.DashboardFragment, container, false);
            try
            {
                var activity = (Android.Support.V7.App.AppCompatActivity)Activity;
                collapsingToolbarLayout = view.FindViewById<Android.Support.Design.Widget.CollapsingToolbarLayout>(Resource.Id.main_collapsing);
                appBarLayout = view.FindViewById<Android.Support.Design.Widget.AppBarLayout>(Resource.Id.appbar);
                Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)view.FindViewById(Resource.Id.action_detail_toolbar);
                // Clearing the toolbar's own title leaves the collapsing layout's title, the
                // stored domain name, as the only title shown.
                toolbar.Title = string.Empty;
                activity.SetSupportActionBar(toolbar);
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.Title);
                collapsingToolbarLayout.TitleEnabled = true;
                // Falls back to an empty title when no domain name has been stored.
                string domainName = Xamarin.Essentials.Preferences.Get("DomainName", string.Empty);
                collapsingToolbarLayout.Title = domainName;
                // Offline mode places the collapsed title on the left and online mode on the
                // right; OnPrepareOptionsMenu uses the same flag to hide the city switch item.
                collapsingToolbarLayout.CollapsedTitleGravity = Config.IS_OFFLINE ? (int)Android.Views.GravityFlags.Left : (int)Android.Views.GravityFlags.Right;
                CustomColor.SetToolbarBgColor(activity, Resource.Color.colorAccent, toolbar);
                // InItViews must run here, before OnActivityCreated calls ReloadView, because all
                // list and count views are looked up in it.
                InItViews(view);
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }

            return view;
        }

        public void InItViews(Android.Views.View view)
        {
            listProgress = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.list_progress);
            listVw = view.FindViewById<Android.Widget.LinearLayout>(Resource.Id.listVw);

            myWOs = view.FindViewById<RecyclerView>(Resource.Id.myWorkOrders);
            mWOLayoutManager = new LinearLayoutManager(Activity);
            ((SimpleItemAnimator)myWOs.GetItemAnimator()).SupportsChangeAnimations = true;
            // Fixed size tells the RecyclerView that item changes do not alter its own dimensions,
            // so it can skip relaying out the list container.
            myWOs.HasFixedSize = true;

            // One divider decoration, drawn with the silver colour resource, is created here and
            // added to both lists.
            Android.Support.V7.Widget.DividerItemDecoration dividerItemDecoration = new Android.Support.V7.Widget.DividerItemDecoration(myWOs.Context, Android.Support.V7.Widget.DividerItemDecoration.Vertical);
            dividerItemDecoration.SetDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(myWOs.Context, Resource.Color.silver));
            myWOs.AddItemDecoration(dividerItemDecoration);
            myWOs.SetLayoutManager(mWOLayoutManager);
            // Shown by SetWOList when the recent work order list is empty.
            emptyVw = view.FindViewById<Android.Widget.TextView>(Resource.Id.myWoEmptyVw);

            mSRLayoutManager = new LinearLayoutManager(Activity);
            mySRs = view.FindViewById<RecyclerView>(Resource.Id.mySRs);
            ((SimpleItemAnimator)mySRs.GetItemAnimator()).SupportsChangeAnimations = true;
            mySRs.HasFixedSize = true;
            // The same decoration object gets its drawable set again and is added to mySRs as
            // well.
            dividerItemDecoration.SetDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(mySRs.Context, Resource.Color.silver));
            mySRs.AddItemDecoration(dividerItemDecoration);
            mySRs.SetLayoutManager(mSRLayoutManager);

            woNew = view.FindViewById<Android.Widget.TextView>(Resource.Id.myWoNew);
            woActive = view.FindViewById<Android.Widget.TextView>(Resource.Id.myWoActive);
            woClosed = view.FindViewById<Android.Widget.TextView>(Resource.Id.myWoClosed);
            srNew = view.FindViewById<Android.Widget.TextView>(Resource.Id.mySrNew);
            srActive = view.FindViewById<Android.Widget.TextView>(Resource.Id.mySrActive);
            srClosed = view.FindViewById<Android.Widget.TextView>(Resource.Id.mySrClosed);
            // Shown by SetSRList when the recent service request list is empty.
            sremptyVw = view.FindViewById<Android.Widget.TextView>(Resource.Id.mySREmptyVw);

        }

        /// <summary>
        /// Async void lifecycle override: any exception from the awaited reload is caught here
        /// instead of propagating, and the progress bar is hidden so the screen does not stay in
        /// its loading state.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                await ReloadView();
                // Rebuilds the options menu after the data loads, so OnPrepareOptionsMenu runs
                // again and picks up the current domain name.
                Activity.InvalidateOptionsMenu();
            }
            catch (Exception ex)
            {
                listProgress.Visibility = Android.Views.ViewStates.Gone;
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Fetches recent work orders synchronously and keeps the first three. It then either
        /// refreshes the existing adapter or creates the adapter and wires its click events.
        /// </summary>
        private void SetWOList()
        {
            try
            {
                List<WorkOrderListVM> workOrders;
                workOrders = workOrderService.FetchRecentWorkOrders();
                // A null result is treated as an empty list, so Take and the empty-message check
                // below still work.
                if (workOrders == null) workOrders = new List<WorkOrderListVM>(); ;
                // For example, five fetched orders leave the first three in the order the service
                // returned them; two fetched orders leave both.
                workOrderList = workOrders.Take(3).ToList();
                // The adapter is created only on the first call; later reloads pass the new list
                // to UpdateList, so the handlers attached below are not added again.
                if (myWOs.GetAdapter() != null && woListAdapter != null)
                {
                    woListAdapter.UpdateList(workOrderList);
                }
                else
                {
                    woListAdapter = new WorkOrderListAdapter(Activity, workOrderList, false);
                    myWOs.SetAdapter(woListAdapter);
                    woListAdapter.ItemClick += (sender, e) =>
                    {
                        // The handler reads the workOrderList field at click time, so after a
                        // reload position e refers to the current list. Toggling the ID in viewIds
                        // and redrawing only that row flips its expanded state.
                        if (woListAdapter.viewIds.Contains(workOrderList[e].WOID))
                        {
                            woListAdapter.viewIds.Remove(workOrderList[e].WOID);
                        }
                        else
                        {
                            woListAdapter.viewIds.Add(workOrderList[e].WOID);
                        }
                        woListAdapter.NotifyItemChanged(e);
                    };
                    // The adapter's separate woClick event opens the detail screen for the tapped
                    // row.
                    woListAdapter.woClick += (sender, e) =>
                    {
                        WODetailNavigation(e);
                    };
                }

                // The empty message depends on the trimmed list, so it also shows when the fetch
                // returned null.
                if (workOrderList.Count == 0)
                {
                    emptyVw.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    emptyVw.Visibility = Android.Views.ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Same flow as SetWOList for service requests, except that the expand toggle comes from
        /// ShowMoreClick and a plain item tap opens the detail screen.
        /// </summary>
        private void SetSRList()
        {
            try
            {
                List<ServiceRequestListVM> serviceRequests;
                serviceRequests = serviceRequestService.FetchRecentServiceRequests();
                if (serviceRequests == null) serviceRequests = new List<ServiceRequestListVM>(); ;
                serviceRequestList = serviceRequests.Take(3).ToList();
                if (mySRs.GetAdapter() != null && srListAdapter != null)
                {
                    srListAdapter.UpdateList(serviceRequestList);
                }
                else
                {
                    srListAdapter = new SRListAdapter(Activity, serviceRequestList, false);
                    mySRs.SetAdapter(srListAdapter);
                    srListAdapter.ShowMoreClick += (sender, e) =>
                    {
                        // This handler catches its own errors because it runs later from a click
                        // event, outside the try that surrounds the wiring.
                        try
                        {
                            if (srListAdapter.viewIds.Contains(serviceRequestList[e].SRID))
                            {
                                srListAdapter.viewIds.Remove(serviceRequestList[e].SRID);
                            }
                            else
                            {
                                srListAdapter.viewIds.Add(serviceRequestList[e].SRID);
                            }
                            srListAdapter.NotifyItemChanged(e);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };
                    // For service requests a plain item tap navigates, whereas for work orders an
                    // item tap toggles the row.
                    srListAdapter.ItemClick += (sender, e) =>
                    {
                        SRDetailNavigation(e);
                    };
                }

                if (serviceRequestList.Count == 0)
                {
                    sremptyVw.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    sremptyVw.Visibility = Android.Views.ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Fills the three work order counts from the "My Work Order" entry, with each count
        /// defaulting to zero when the statistics or the entry are missing. Only nonzero counts are
        /// made clickable.
        /// </summary>
        private void SetWOStats()
        {
            DashboardVM myWos = new DashboardVM();
            int myWoN = 0, myWoA = 0, myWoC = 0;
            // TryGetValue overwrites myWos even when the key is missing, so its values are read
            // only inside this branch.
            if (dashboardStats != null && dashboardStats.TryGetValue("My Work Order", out myWos))
            {
                myWoN = myWos.New;
                myWoA = myWos.Active;
                myWoC = myWos.Closed;
                // woActiveStatus is saved here so that the "Active" filter is built from it.
                woActiveStatus = myWos.woActiveStatus;
            }
            // Only the New count has its Enabled state set; it needs both the work order view
            // permission and a count above zero.
            woNew.Enabled = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW) && myWoN > 0;
            woNew.Text = myWoN.ToString();
            // Gray marks a zero count; the branch below switches to black and attaches the
            // navigation handler, so a zero count never navigates.
            woNew.SetTextColor(Android.Graphics.Color.Gray);
            if (myWoN > 0)
            {
                woNew.SetTextColor(Android.Graphics.Color.Black);
                woNew.Click += async (a, c) =>
                {
                    await NavigateToWOFragment("New");
                };
            }

            woActive.Text = myWoA.ToString();
            woActive.SetTextColor(Android.Graphics.Color.Gray);
            if (myWoA > 0)
            {
                woActive.SetTextColor(Android.Graphics.Color.Black);
                woActive.Click += async (a, c) =>
                {
                    await NavigateToWOFragment("Active");
                };
            }

            woClosed.Text = myWoC.ToString();
            woClosed.SetTextColor(Android.Graphics.Color.Gray);
            if (myWoC > 0)
            {
                woClosed.SetTextColor(Android.Graphics.Color.Black);
                // The "ClosedToday" string must match the switch case in NavigateToWOFragment; any
                // other string adds no custom filter there.
                woClosed.Click += async (a, c) =>
                {
                    await NavigateToWOFragment("ClosedToday");
                };
            }
        }

        /// <summary>
        /// Mirrors SetWOStats for the "My Service Request" entry, storing srActiveStatus for
        /// LoadSRModuleList and routing taps there.
        /// </summary>
        private void SetSRStats()
        {
            DashboardVM mySrs = new DashboardVM();
            int mySrN = 0, mySRA = 0, mySRC = 0;
            if (dashboardStats != null && dashboardStats.TryGetValue("My Service Request", out mySrs))
            {
                mySrN = mySrs.New;
                mySRA = mySrs.Active;
                mySRC = mySrs.Closed;
                // Stored here so that the Active tap, which runs later, can build its filter from
                // the statuses reported with these counts.
                srActiveStatus = mySrs.srActiveStatus;
            }
            srNew.Enabled = QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW) && mySrN > 0;
            srNew.Text = mySrN.ToString();
            srNew.SetTextColor(Android.Graphics.Color.Gray);
            if (mySrN > 0)
            {
                srNew.SetTextColor(Android.Graphics.Color.Black);
                srNew.Click += async (a, c) =>
                {
                    await LoadSRModuleList("New");
                };
            }

            srActive.Text = mySRA.ToString();
            srActive.SetTextColor(Android.Graphics.Color.Gray);
            if (mySRA > 0)
            {
                srActive.SetTextColor(Android.Graphics.Color.Black);
                srActive.Click += async (a, c) =>
                {
                    await LoadSRModuleList("Active");
                };
            }

            srClosed.Text = mySRC.ToString();
            srClosed.SetTextColor(Android.Graphics.Color.Gray);
            if (mySRC > 0)
            {
                srClosed.SetTextColor(Android.Graphics.Color.Black);
                srClosed.Click += async (a, c) =>
                {
                    await LoadSRModuleList("ClosedToday");
                };
            }
        }

        /// <summary>
        /// Opens the service request list with a status filter matching the tapped count and marks
        /// the service request tab as selected. The wait dialog is dismissed on both success and
        /// failure.
        /// </summary>
        private async Task LoadSRModuleList(string filter)
        {
            // The dialog is shown before any await, so it stays visible while OnResetFilter runs.
            Android.App.ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                DateTime currentDate = DateTime.Now;
                SRListFragment srFragment = new SRListFragment("");
                // The new fragment's filters are reset and awaited first; only after that are
                // isUserIdRequired and the custom filter below applied to it.
                await srFragment.OnResetFilter(false);
                srFragment.isUserIdRequired = true;
                // An unrecognised filter string matches no case, so the list opens with only the
                // reset filters and the user ID requirement.
                switch (filter)
                {
                    case "New":
                        srFragment.dataSourceRequest.CustomFilters.Add(new Helpers.Filters.EntityFilter
                        {
                            CustomFilters = new List<Helpers.Paging.EntityFilterItem>
                            {
                                new Helpers.Paging.EntityFilterItem
                                {
                                     // New is a single equality test on SRStatus.
                                     Property = new string[] { "SRStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.Equals,
                                     Value = "New" ,
                                     FilterType = "Status",
                                     FilterName = "New",
                                }
                            }
                        });
                        break;
                    case "Active":
                        List<Helpers.Paging.EntityFilterItem> CU = new List<Helpers.Paging.EntityFilterItem>();
                        string operatorLogic = "and";
                        // The IsNullOrWhiteSpace test alone already covers null. With a status
                        // list the items are combined with "or"; otherwise the fixed exclusions
                        // are combined with "and".
                        if (srActiveStatus != null && !string.IsNullOrWhiteSpace(srActiveStatus))
                        {
                            // Splits only on commas, so each value is used exactly as written
                            // between them. For example, "Open,Assigned" yields two Equals items,
                            // and a row matches when its status equals either one.
                            string[] statuses = srActiveStatus.Split(',');
                            for (int i = 0; i < statuses.Length; i++)
                            {
                                string status = statuses[i];
                                CU.Add(new Helpers.Paging.EntityFilterItem
                                {
                                    Operator = Helpers.Paging.OperatorComparer.Equals,
                                    Property = new string[] { "SRStatus" },
                                    FilterType = "Status",
                                    FilterName = status,
                                    Value = status,
                                });
                            }
                            operatorLogic = "or";
                        }
                        else
                        {
                            // The fallback excludes four statuses; a row counts as Active only
                            // when its status differs from all of them.
                            CU.AddRange(new List<Helpers.Paging.EntityFilterItem>
                            {
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "SRStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.NotEqual,
                                     Value = "Close" ,
                                     FilterType = "Status",
                                     FilterName = "Not Close",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "SRStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.NotEqual,
                                     Value = "Cancel" ,
                                     FilterType = "Status",
                                     FilterName = "Not Cancel",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "SRStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.NotEqual,
                                     Value = "New" ,
                                     FilterType = "Status",
                                     FilterName = "Not New",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "SRStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.NotEqual,
                                     Value = "WO In Progress" ,
                                     FilterType = "Status",
                                     FilterName = "Not WO In Progress",
                                },
                            });
                            operatorLogic = "and";
                        }
                        // Active - Not New, Not WO In Progress, Not Cancelled, Not Closed                        
                        srFragment.dataSourceRequest.CustomFilters.Add(new Helpers.Filters.EntityFilter { CustomFilters = CU, Logic = operatorLogic, });
                        break;
                    case "ClosedToday":
                        // Closed today means status Close and a StatusChangeDate from the start of
                        // today up to, but not including, tomorrow, with all three conditions
                        // joined by "and". Both bounds are sent as short date strings in the
                        // current culture, so the time part of DateTime.Now is dropped.
                        srFragment.dataSourceRequest.CustomFilters.Add(new Helpers.Filters.EntityFilter
                        {
                            CustomFilters = new List<Helpers.Paging.EntityFilterItem>
                            {
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "SRStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.Equals,
                                     Value = "Close",
                                     FilterType = "Status",
                                     FilterName = "Closed",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "StatusChangeDate" },
                                     Operator = Helpers.Paging.OperatorComparer.GreaterThanOrEqual,
                                     Value = currentDate.ToShortDateString(),
                                     FilterType = "StatusChangeDate",
                                     FilterName = "Min Date",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "StatusChangeDate" },
                                     Operator = Helpers.Paging.OperatorComparer.LessThan,
                                     Value = tommorrowDate.ToShortDateString(),
                                     FilterType = "StatusChangeDate",
                                     FilterName = "Max Date",
                                },
                            },
                            Logic = "and",
                        });
                        break;
                }
                // The replace is not added to the back stack, so the list becomes the new content
                // rather than a screen that Back leaves.
                Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.content_frame, srFragment, "ServiceRequest");
                transaction.Commit();

                // The cast yields null when the fragment is detached, which the check handles.
                // When the fragment is attached, it selects the service request bottom navigation
                // item and resets the navigation item for that module.
                var activity = (MainActivity)Activity;
                if (activity != null)
                {
                    activity.bottomNavigation.Menu.FindItem(Resource.Id.mnuSR).SetChecked(true);
                    activity.ResetNavItem((int)QuarevikAMModules.ServiceRequest);
                }
                // The dialog is dismissed right after Commit, which only schedules the transaction
                // to run later on the main thread.
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Work order counterpart of LoadSRModuleList. It builds the same filters on WOStatus, but
        /// the Active fallback excludes three statuses instead of four, and it resets the
        /// navigation item before checking the tab.
        /// </summary>
        private async Task NavigateToWOFragment(string filter)
        {
            Android.App.ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                DateTime currentDate = DateTime.Now;
                WorkOrderListFragment woFragment = new WorkOrderListFragment("");
                await woFragment.OnResetFilter(false);
                woFragment.isUserIdRequired = true;
                switch (filter)
                {
                    case "New":
                        woFragment.dataSourceRequest.CustomFilters.Add(new Helpers.Filters.EntityFilter
                        {
                            CustomFilters = new List<Helpers.Paging.EntityFilterItem>
                            {
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "WOStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.Equals,
                                     Value = "New" ,
                                     FilterType = "Status",
                                     FilterName = "New",
                                }
                            }
                        });
                        break;
                    case "Active":
                        List<Helpers.Paging.EntityFilterItem> CU = new List<Helpers.Paging.EntityFilterItem>();
                        string operatorLogic = "and";
                        // A status list from the work order statistics, such as "Open,Assigned",
                        // becomes one Equals item per value joined with "or"; without one, the
                        // three exclusions below apply with "and".
                        if (woActiveStatus != null && !string.IsNullOrWhiteSpace(woActiveStatus))
                        {
                            string[] statuses = woActiveStatus.Split(',');
                            for (int i = 0; i < statuses.Length; i++)
                            {
                                string status = statuses[i];
                                CU.Add(new Helpers.Paging.EntityFilterItem
                                {
                                    Operator = Helpers.Paging.OperatorComparer.Equals,
                                    Property = new string[] { "WOStatus" },
                                    FilterType = "Status",
                                    FilterName = status,
                                    Value = status,
                                });
                            }
                            operatorLogic = "or";
                        }
                        else
                        {
                            CU.AddRange(new List<Helpers.Paging.EntityFilterItem>
                            {
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "WOStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.NotEqual,
                                     Value = "Close" ,
                                     FilterType = "Status",
                                     FilterName = "Not Close",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "WOStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.NotEqual,
                                     Value = "Cancel" ,
                                     FilterType = "Status",
                                     FilterName = "Not Cancel",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "WOStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.NotEqual,
                                     Value = "New" ,
                                     FilterType = "Status",
                                     FilterName = "Not New",
                                },
                            });
                            operatorLogic = "and";
                        }
                        woFragment.dataSourceRequest.CustomFilters.Add(new Helpers.Filters.EntityFilter { CustomFilters = CU, Logic = operatorLogic, });
                        break;
                    // Uses the same today-to-tomorrow window as the service request version, but
                    // the closed status item is named "Close" here rather than "Closed".
                    case "ClosedToday":
                        woFragment.dataSourceRequest.CustomFilters.Add(new Helpers.Filters.EntityFilter
                        {
                            CustomFilters = new List<Helpers.Paging.EntityFilterItem>
                            {
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "WOStatus" },
                                     Operator = Helpers.Paging.OperatorComparer.Equals,
                                     Value = "Close",
                                     FilterType = "Status",
                                     FilterName = "Close",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "StatusChangeDate" },
                                     Operator = Helpers.Paging.OperatorComparer.GreaterThanOrEqual,
                                     Value = currentDate.ToShortDateString(),
                                     FilterType = "StatusChangeDate",
                                     FilterName = "Min Date",
                                },
                                new Helpers.Paging.EntityFilterItem
                                {
                                     Property = new string[] { "StatusChangeDate" },
                                     Operator = Helpers.Paging.OperatorComparer.LessThan,
                                     Value = tommorrowDate.ToShortDateString(),
                                     FilterType = "StatusChangeDate",
                                     FilterName = "Max Date",
                                },
                            },
                            Logic = "and",
                        });
                        break;
                }
                Android.Support.V4.App.FragmentTransaction transaction = Activity.SupportFragmentManager.BeginTransaction();
                // Replaces the content frame under the tag "WorkOrder" without a back stack entry.
                transaction.Replace(Resource.Id.content_frame, woFragment, "WorkOrder");
                transaction.Commit();
                var activity = (MainActivity)Activity;
                if (activity != null)
                {
                    activity.ResetNavItem((int)QuarevikAMModules.WorkOrder);
                    activity.bottomNavigation.Menu.FindItem(Resource.Id.mnuWO).SetChecked(true);
                }

                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens the detail screen for the service request at the tapped position in
        /// serviceRequestList. It replaces the dashboard but adds the transaction to the back
        /// stack, so Back restores it.
        /// </summary>
        private void SRDetailNavigation(int position)
        {
            Android.App.ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                Android.Support.V4.App.Fragment fragment = new SRDetailFragment(serviceRequestList[position].SRID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("DashboardFragment").Replace(Resource.Id.content_frame, fragment, "SRDetailFragment").Commit();
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Unlike SRDetailNavigation, the work order detail is added on top of the dashboard in the
        /// same container instead of replacing it; popping the back stack entry on Back removes it
        /// again.
        /// </summary>
        private void WODetailNavigation(int position)
        {
            Android.App.ProgressDialog progressBar = ProgressBarLoader.show(Activity, "Please wait...");
            try
            {
                Android.Support.V4.App.Fragment fragment = new WODetailFragment(workOrderList[position].WOID);
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("DashboardFragment").Add(Resource.Id.content_frame, fragment, "WorkOrderDetailFragment").Commit();
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Public entry point for refreshing the whole dashboard; it does nothing while the
        /// fragment has no view, because the view fields it touches are set only in InItViews.
        /// </summary>
        public async Task ReloadView()
        {
            try
            {
                if (base.View != null)
                {
                    listProgress.Visibility = Android.Views.ViewStates.Visible;
                    listVw.Visibility = Android.Views.ViewStates.Gone;
                    // One statistics fetch serves both sections; the lists themselves are fetched
                    // separately inside SetWOList and SetSRList.
                    dashboardStats = await lookupService.FetchDashboardStats();
                    // Replaces the inherited dataSourceRequest with a fresh request of page size
                    // three, matching the three items each list keeps.
                    dataSourceRequest = new DataSourceRequest();
                    dataSourceRequest.PageSize = 3;
                    // Each section needs both its module view permission and the dashboard view
                    // permission; a section that fails the check keeps whatever its views showed
                    // before.
                    if (QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW)
                        && QuarevikAMPermission.IsUserAllowed("Dashboard", Config.ACTION_VIEW))
                    {
                        SetWOStats();
                        SetWOList();
                    }
                    if (QuarevikAMPermission.IsUserAllowed("ServiceRequest", Config.ACTION_VIEW)
                        && QuarevikAMPermission.IsUserAllowed("Dashboard", Config.ACTION_VIEW))
                    {
                        SetSRStats();
                        SetSRList();
                    }

                    // The list area stays hidden while loading and is shown again only after both
                    // permitted sections have been filled.
                    listProgress.Visibility = Android.Views.ViewStates.Gone;
                    listVw.Visibility = Android.Views.ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                // A failed fetch leaves the loading state too, as the success path does.
                listProgress.Visibility = Android.Views.ViewStates.Gone;
                listVw.Visibility = Android.Views.ViewStates.Visible;
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Runs each time the menu is prepared, including after the InvalidateOptionsMenu call in
        /// OnActivityCreated, so the city switch title follows the stored domain name and defaults
        /// to "City".
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                // Hidden in offline mode, the same flag that left-aligns the collapsed title.
                menu.FindItem(Resource.Id.menu_city_switch).SetVisible(!Config.IS_OFFLINE);
                WelveVo.Droid.AndroidHelper.FontIcons.SetMenuIcon(Context, menu.FindItem(Resource.Id.menu_city_switch), Resource.String.material_icon_location, Resource.Color.Menu_Highlight, 24);
                menu.FindItem(Resource.Id.menu_city_switch).SetTitle(Xamarin.Essentials.Preferences.Get("DomainName", "City"));
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            // The base call runs even when the try fails, so base menu preparation is never
            // skipped.
            base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Only the city switch item is handled here, and only when the host is MainActivity; every
        /// item, handled or not, still goes to the base implementation, whose result is returned.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                if (item.ItemId == Resource.Id.menu_city_switch)
                {
                    if (Activity is MainActivity)
                        ((MainActivity)Activity).SwitchDomain();
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
