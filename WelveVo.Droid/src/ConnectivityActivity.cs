/*
 * Shows the offline queue as two lists. Items whose Status is Success go to the completed list,
 * and items with Failure or Pending go to the pending list. OnCreate builds the toolbar, looks up
 * both ListViews, and then calls SetData. SetData loads the queue from QueueService, splits it,
 * binds a ConnectivityAdapter to each list and passes the pending items to the service's
 * DeleteRecentItems. Each step catches its own exceptions and reports them through
 * QuarevikAMExceptionHelper and an error dialog rather than letting them escape.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;

namespace WelveVo.Droid
{
    /// <summary>
    /// The screen is portrait only, and declaring Orientation in ConfigurationChanges means an
    /// orientation change is handled by the activity instead of recreating it.
    /// </summary>
    [Activity(Label = "ConnectivityActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class ConnectivityActivity : AppCompatActivity
    {
        ListView completedListView;
        ListView pendingListView;
        Toolbar toolbar;
        ConnectivityAdapter adapterSuccess;
        ConnectivityAdapter adapterPending;
        private WorkOrderService workOrderService;
        private LookupService lookupService;
        private ServiceRequestService serviceRequestService;
        private AssetInventoryService assetService;
        QueueService queueService;
        /// <summary>
        /// Holds the full queue as fetched. pendingQueueData and successQueueData are filtered
        /// lists rebuilt by SetData, and the adapters are given those filtered lists, not this one.
        /// </summary>
        List<QueueDTO> queueData = new List<QueueDTO>();
        List<QueueDTO> pendingQueueData = new List<QueueDTO>();
        List<QueueDTO> successQueueData = new List<QueueDTO>();

        /// <summary>
        /// The services are taken from their Instance properties at construction, so they are in
        /// place before OnCreate runs.
        /// </summary>
        public ConnectivityActivity()
        {
            this.workOrderService = WorkOrderService.Instance;
            this.lookupService = LookupService.Instance;
            this.serviceRequestService = ServiceRequestService.Instance;
            this.assetService = AssetInventoryService.Instance;
            this.queueService = QueueService.Instance;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set first because SetToolBar and InItViews look up views in it.
            // SetData comes last because it binds adapters to the ListViews that InItViews found.
            SetContentView(Resource.Layout.activity_connectivity);
            try
            {
                SetToolBar();
                InItViews();
                SetData();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(this,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            try
            {
                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                toolbar.SetTitleTextColor((int)Android.Graphics.Color.White);
                toolbar.Title = QuarevikAMCaption.Get("Common", "TitleOfflineItems");
                toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.baseline_more_vert_white_48);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    // Shows the up arrow. Tapping it raises NavigationClick below, which finishes
                    // the activity.
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                toolbar.NavigationClick += (sender, e) =>
                {
                    this.Finish();
                };

                CustomColor.SetToolbarBgColor(this, Resource.Color.toolbar, toolbar);

            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(this,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InItViews()
        {
            try
            {
                completedListView = FindViewById<ListView>(Resource.Id.completedListView);
                pendingListView = FindViewById<ListView>(Resource.Id.pendingListView);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(this,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// This is async void, so OnCreate starts it without waiting and returns before the fetch
        /// completes. Exceptions thrown after the await are caught by this method's own handler,
        /// not by the try in OnCreate.
        /// </summary>
        private async void SetData()
        {
            try
            {
                var queueItems = await queueService.FetchQueueData();
                queueData = queueItems as List<QueueDTO>;
                // Failure and Pending share one list. For example, statuses [Success, Failure,
                // Pending, Success] give a pending list of two and a completed list of two. A
                // Status outside these three values appears in neither list.
                pendingQueueData = queueData.Where(p => p.Status == Entities.Status.Failure || p.Status == Entities.Status.Pending).ToList();
                successQueueData = queueData.Where(p => p.Status == Entities.Status.Success).ToList();


                adapterSuccess = new ConnectivityAdapter(this, successQueueData);
                completedListView.Adapter = adapterSuccess;

                adapterPending = new ConnectivityAdapter(this, pendingQueueData);
                pendingListView.Adapter = adapterPending;

                // This runs only after both adapters are bound, and it receives the same list the
                // pending adapter is displaying.
                queueService.DeleteRecentItems(pendingQueueData);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);

                DialogAlert.Show(this,
                    message,
                    QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }
    }
}
