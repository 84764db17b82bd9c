/*
 * Shows a work order's assets in a list and lets the user change their completion state, open
 * meter readings or asset details, add assets, or complete every asset at once. OnCreateView wires
 * the views and builds the list from the WorkOrder record. Each change goes through
 * WorkOrderService, which returns a fresh WorkOrder. The fragment then replaces its record,
 * rebuilds workOrderAssets in SortOrder and refreshes the adapter and the work-order detail
 * fragment found by tag. Adapter positions index workOrderAssets, so that list and the adapter's
 * list must stay in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Xamarin.Essentials;

namespace WelveVo.Droid
{

    /// <summary>
    /// Every method catches its own exceptions, turns them into a message with
    /// QuarevikAMExceptionHelper and shows them in an error dialog, so failures never leave a
    /// handler.
    /// </summary>
    public class WOAssetFragment : BaseListFragment, View.IOnClickListener

    {

        #region Fields

        Android.App.AlertDialog.Builder builder;
        /// <summary>
        /// Action dialog for a long-pressed asset, created in AssetActions and checked with
        /// IsShowing so it is not shown twice.
        /// </summary>
        private Android.Support.V7.App.AlertDialog _dialog;
        private LinearLayout AddLL, CmpLL;
        private Android.Views.View addView;
        private Android.Views.View gisView;
        /// <summary>
        /// Loader shared by MarkWOAssetComplete, MarkWOAssetInComplete and CompleteAssets; each
        /// call overwrites it before showing a new one.
        /// </summary>
        private global::Android.App.ProgressDialog progress;

        private WOAssetsAdapter wOAssetsAdapter;
        private WorkOrderService workOrderService;
        private LookupService lookupService;

        /// <summary>
        /// Copy of WorkOrder.WorkOrderAssets sorted by SortOrder; adapter positions from clicks
        /// index into this list.
        /// </summary>
        public List<WorkOrderAssetVM> workOrderAssets;
        private WorkOrderVM WorkOrder;


        private LinearLayoutManager mLayoutManager;
        private RecyclerView assetRecyclerView;
        private TextView AssetTxtV, CompleteTxtV;
        private TextView TxtAdd, TxtCmp;
        private TextView EmptyView;
        private LinearLayout button_layout;

        /// <summary>
        /// Gates the add and complete-all controls and their visibility; false until set by the
        /// three-argument constructor.
        /// </summary>
        bool isUserAllowed = false;

        /// <summary>
        /// Controls the icon and text colours and whether long-press actions and the bottom buttons
        /// do anything.
        /// </summary>
        bool canEdit = true;
        #endregion

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its record.
        /// </summary>
        public WOAssetFragment()
        {
            // Chaining from the other constructor means both paths get the service singletons.
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;
        }
        /// <summary>
        /// Constructor of WOAssetFragment
        /// </summary>
        public WOAssetFragment(WorkOrderVM wOrderModel, bool _canEdit, bool isUserAllowed) : this()
        {
            // The work order record, edit flag and permission flag are held in fields and read
            // once the view exists.
            this.isUserAllowed = isUserAllowed;
            WorkOrder = wOrderModel;
            canEdit = _canEdit;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated outside the try, so a view is still returned when wiring the
            // controls fails.
            View view = inflater.Inflate(Resource.Layout.view_wo_asset_list, container, false);

            try
            {
                InItViews(view);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        private void InItViews(View view)
        {
            try
            {
                button_layout = view.FindViewById<LinearLayout>(Resource.Id.bottom_sheet);
                AddLL = view.FindViewById<LinearLayout>(Resource.Id.linear_add_asset);
                CmpLL = view.FindViewById<LinearLayout>(Resource.Id.linear_complete_asset);
                addView = view.FindViewById<View>(Resource.Id.add_view);
                AssetTxtV = view.FindViewById<TextView>(Resource.Id.txtAssets);
                CompleteTxtV = view.FindViewById<TextView>(Resource.Id.txtCmp);
                TxtAdd = view.FindViewById<TextView>(Resource.Id.txtAdd);
                TxtCmp = view.FindViewById<TextView>(Resource.Id.txtComplete);

                EmptyView = view.FindViewById<TextView>(Resource.Id.emptyView1);

                // Both bottom buttons share this fragment's OnClick, which tells them apart by
                // view id.
                CmpLL.SetOnClickListener(this);
                AddLL.SetOnClickListener(this);


                // The RecyclerView must exist before SetAssetList, which reads its adapter.
                SetRecyclerView(view);

                SetAssetList();

            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetAssetList()
        {
            try
            {
                if (canEdit)
                {
                    // When editing is allowed, icons are drawn in blue at size 15 from the custom
                    // font and the captions in royal blue. Otherwise the lighter blue and light
                    // gray show that the controls are inactive.
                    FontIcons.SetDrawableLeftIcon(Activity, CompleteTxtV, Resource.String.mks_CompleteAllIncomplete, Resource.Color.mks_blue, 15, "quarevik.ttf");
                    FontIcons.SetDrawableLeftIcon(Activity, AssetTxtV, Resource.String.mks_Asset, Resource.Color.mks_blue, 15, "quarevik.ttf");

                    TxtAdd.SetTextColor(Color.RoyalBlue);
                    TxtCmp.SetTextColor(Color.RoyalBlue);
                }
                else
                {
                    FontIcons.SetDrawableLeftIcon(Activity, CompleteTxtV, Resource.String.mks_CompleteAllIncomplete, Resource.Color.mks_blue_light, 15, "quarevik.ttf");
                    FontIcons.SetDrawableLeftIcon(Activity, AssetTxtV, Resource.String.mks_Asset, Resource.Color.mks_blue_light, 15, "quarevik.ttf");

                    TxtAdd.SetTextColor(Color.LightGray);
                    TxtCmp.SetTextColor(Color.LightGray);
                }

                // An asset counts as incomplete when IsComplete is null or false. For example,
                // three assets with flags null, true, true give a count of 1, so the complete-all
                // controls show.
                var cmpAssets = WorkOrder.WorkOrderAssets.Where(a => a.IsComplete == null || (bool)a.IsComplete == false).OrderBy(p=> p.SortOrder).ToList();

                // Invisible keeps the layout space of the hidden text, while addView uses Gone
                // below to remove its space.
                CompleteTxtV.Visibility = isUserAllowed && cmpAssets.Count > 0 ? ViewStates.Visible : ViewStates.Invisible;
                AssetTxtV.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Invisible;

                TxtAdd.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Invisible;
                TxtCmp.Visibility = isUserAllowed && cmpAssets.Count > 0 ? ViewStates.Visible : ViewStates.Invisible;
                addView.Visibility = isUserAllowed ? ViewStates.Visible : ViewStates.Gone;

                // The empty-list label is shown only when the work order has no assets at all.
                if (WorkOrder.WorkOrderAssets.ToList().Count > 0)
                    EmptyView.Visibility = ViewStates.Gone;
                else
                    EmptyView.Visibility = ViewStates.Visible;

                workOrderAssets = WorkOrder.WorkOrderAssets.OrderBy(p => p.SortOrder).ToList();

                // The adapter and its click handlers are attached only on the first call; later
                // calls from UpdateWO only swap the list, so handlers are not registered twice.
                if (assetRecyclerView.GetAdapter() == null)
                {
                    wOAssetsAdapter = new WOAssetsAdapter(this.Activity, workOrderAssets);
                    assetRecyclerView.SetAdapter(wOAssetsAdapter);

                    wOAssetsAdapter.ItemLongClick += (object sender, int e) =>
                    {
                        try
                        {
                            // Long-press actions depend only on canEdit here;
                            // MarkWOAssetAsComplete also checks isUserAllowed before changing
                            // anything.
                            if (canEdit)
                            {
                                AssetActions(e);
                            }
                        }
                        catch (Exception ex)
                        {
                            string error = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };
                    wOAssetsAdapter.ItemClick += (object sender, int e) =>
                    {
                        try
                        {
                            // In offline mode the detail screen is not opened and a short toast is
                            // shown instead.
                            if (Config.IS_OFFLINE)
                            {
                                Toast.MakeText(this.Activity, QuarevikAMCaption.Get("AssetInventory", "MsgItemNotAvailable"), ToastLength.Short).Show();
                            }
                            else
                            {
                                // Navigation also needs view permission on the AssetInventory
                                // module; without it the tap does nothing.
                                if (QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW))
                                    AIDetailNavigation(e);
                            }
                        }
                        catch (Exception ex)
                        {
                            string error = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };
                }
                else
                {
                    wOAssetsAdapter.UpdateList(workOrderAssets);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void AIDetailNavigation(int e)
        {
            try
            {

                // The position from the adapter selects the asset in the sorted list, and only its
                // AssetID is passed to the detail fragment.
                AssetDetailFragment assetDetailFragment = new AssetDetailFragment(workOrderAssets[e].AssetID);
                // Replacing the shared frame and adding to the back stack lets Back return to this
                // list.
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("WODetailFragment").Replace(Resource.Id.woFrameContent, assetDetailFragment, "AssetDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void AssetActions(int e)
        {
            try
            {
                // The first option toggles with the asset's state: Mark Incomplete when IsComplete
                // is true, otherwise Mark Complete. The second option opens the meter reading.
                string[] options = {
                    workOrderAssets[e].IsComplete != null && (bool)workOrderAssets[e].IsComplete ? QuarevikAMCaption.Get("AssetInventory", "BtnMarkIncomplete") : QuarevikAMCaption.Get("AssetInventory", "BtnMarkComplete"),
                    QuarevikAMCaption.Get("WorkOrder", "LblWOAssetReading")
                     };
                // The dialog is created, with options and position captured, when the builder
                // field is null; otherwise the stored _dialog is reused.
                if (builder == null)
                {
                    var dialogBuilder = new Android.Support.V7.App.AlertDialog.Builder(this.Activity);
                    dialogBuilder.SetTitle(QuarevikAMCaption.Get("Common", "LblActions"));

                    dialogBuilder.SetItems(options, (s, args) =>
                    {
                        var selected = options[args.Which];
                        // The chosen caption text is compared with these literal strings, so only
                        // matching captions trigger an action.
                        switch (selected)
                        {
                            case "Mark Asset As Complete":
                            case "Mark Asset As Incomplete":
                                MarkWOAssetAsComplete(e);
                                break;
                            case "Meter Reading":
                                MeterReading(e);
                                break;
                        }
                    });
                    _dialog = dialogBuilder.Create();
                }
                // Checking IsShowing stops a second long press from showing the same dialog again
                // while it is open.
                if (!_dialog.IsShowing)
                {
                    _dialog.Show();
                    //Adding animation to the dialog box
                    _dialog.Window.SetWindowAnimations(Resource.Style.dialog_animation_fade);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void MeterReading(int position)
        {
            try
            {
                Intent intent = new Intent(this.Activity, typeof(AssetMeterReadingActivity));
                // The activity receives the asset id plus the whole work-order asset serialized to
                // JSON with Newtonsoft.
                intent.PutExtra("AssetId", workOrderAssets.ElementAt(position).AssetID);
                intent.PutExtra("woAsset", JsonConvert.SerializeObject(workOrderAssets.ElementAt(position)));
                StartActivity(intent);

            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async void MarkWOAssetAsComplete(int e)
        {
            global::Android.App.ProgressDialog outerProgress = null;
            try
            {
                // The loader is shown even when the permission check below fails, and it is
                // dismissed on both paths.
                outerProgress = ProgressBarLoader.show(Activity, "Please wait...");

                if (canEdit && isUserAllowed)
                {
                    // The current flag picks the direction: true sends the incomplete update,
                    // while null or false marks the asset complete.
                    if (workOrderAssets[e].IsComplete != null && (bool)workOrderAssets[e].IsComplete)
                    {
                        // The inner calls show their own loader and reassign the shared progress
                        // field, so the outer loader is kept in a local and dismissed from there.
                        await MarkWOAssetInComplete(workOrderAssets[e].WOAssetID);
                    }
                    else
                    {
                        await MarkWOAssetComplete(workOrderAssets[e].WOAssetID);
                    }

                    // The inner calls catch their own errors and do not rethrow, so these steps
                    // also run after a failed update. PercentComplete is recomputed from the
                    // returned record before the detail fragment is refreshed.
                    WorkOrder.PercentComplete = workOrderService.CalculatePercentComplete(WorkOrder);
                    UpdateWODetailview();
                    // Only the row at position e is redrawn, using the item at the same index in
                    // the re-sorted list.
                    wOAssetsAdapter.UpdateItem(workOrderAssets[e], e);
                }
                ProgressBarLoader.Dismiss(outerProgress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(outerProgress);
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetRecyclerView(View view)
        {
            try
            {
                assetRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView1);
                ((SimpleItemAnimator)assetRecyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                assetRecyclerView.HasFixedSize = true;
                mLayoutManager = new LinearLayoutManager(this.Activity);
                assetRecyclerView.SetLayoutManager(mLayoutManager);

                // A vertical divider with a custom drawable separates the rows.
                DividerItemDecoration dividerItemDecoration = new DividerItemDecoration(assetRecyclerView.Context, DividerItemDecoration.Vertical);
                dividerItemDecoration.SetDrawable(CustomColor.CustomDrawable());
                assetRecyclerView.AddItemDecoration(dividerItemDecoration);
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        internal void UpdateWO(WorkOrderVM _wOrderModel, bool canEdit)
        {
            try
            {
                // The update is applied only while the fragment has a view. Before OnCreateView,
                // the new record and flag are ignored and the controls are not touched.
                // isUserAllowed is not changed here.
                if (View != null)
                {
                    this.canEdit = canEdit;
                    WorkOrder = _wOrderModel;
                    SetAssetList();
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public async Task MarkWOAssetComplete(int WOAssetID)
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                // The service returns the whole updated work order, which replaces the local
                // record; the asset list is then rebuilt from it in SortOrder.
                WorkOrder = await workOrderService.MarkWOAssetComplete(WorkOrder.WOID, WOAssetID);
                workOrderAssets = WorkOrder.WorkOrderAssets.OrderBy(p=> p.SortOrder).ToList();

                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public async Task MarkWOAssetInComplete(int WOAssetID)
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                // SingleOrDefault yields null when the id is missing, and then nothing is sent. It
                // throws when the id appears more than once, which the catch block turns into an
                // error dialog.
                var woAsset = workOrderAssets.Where(a => a.WOAssetID == WOAssetID).SingleOrDefault();
                if (woAsset != null)
                {
                    // The flag is set on the listed object itself before it is sent, so the local
                    // item reads false from this point on.
                    woAsset.IsComplete = false;
                    WorkOrder = await workOrderService.UpdateWorkOrderAsset(woAsset);
                    workOrderAssets = WorkOrder.WorkOrderAssets.OrderBy(p=> p.SortOrder).ToList();
                }

                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public void OnClick(View v)
        {
            try
            {
                int id = v.Id;
                

                // Both buttons act only when the user may edit and is allowed; otherwise the click
                // is ignored silently.
                if (id == Resource.Id.linear_add_asset)
                {
                    if (canEdit && isUserAllowed)
                        OnAddAsset();
                }
                else if (id == Resource.Id.linear_complete_asset)
                {
                    if (canEdit && isUserAllowed)
                        CompleteAssetDialog();
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void OnAddAsset()
        {
            try
            {
                // The IDs of assets already on the work order are collected, or an empty list when
                // there are none, and handed to the asset tree fragment in add mode.
                assetIds = workOrderAssets != null && workOrderAssets.Any() ? workOrderAssets.Select(a => a.AssetID).ToList() : new List<int>();

                AssetTreeFragment assetTreeFragment = new AssetTreeFragment();
                assetTreeFragment.isWOAssetAdd = true;
                assetTreeFragment.assetIds = assetIds;
                // The back-stack name matches the tag used to find the detail fragment, and Back
                // returns to the previous screen.
                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("WorkOrderDetailFragment").Replace(Resource.Id.woFrameContent, assetTreeFragment, "AssetTreeFragment").Commit();
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void CompleteAssetDialog()
        {
            try
            {
                 // A local builder is used here, separate from the builder field used by the
                 // long-press dialog.
                 Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(Activity);
                 builder.SetMessage( QuarevikAMCaption.Get("WorkOrder","LblCompleteAllMsg"));
                 builder.SetTitle(QuarevikAMCaption.Get("WorkOrder","BtnWOAssetCompleteAll"));
                 // On OK, all assets are completed and, once that finishes, the detail fragment
                 // gets the reloaded work order.
                 builder.SetPositiveButton(QuarevikAMCaption.Get("Common","BtnOk"), async (s, e) => 
                 {
                   await CompleteAssets();

                    UpdateWODetailview();
                 });
                 // Cancel has no handler body; the dialog just closes.
                 builder.SetNegativeButton(QuarevikAMCaption.Get("Common","BtnConfirmCancel"), (s, e) => 
                 {
                      
                 });
                    #region CustomDialogBox

                    Android.App.Dialog dialog = builder.Create();
                    // The dialog is given a rectangle shape with corner radius 30 and the
                    // primary-dark and blue theme colours before it is shown.
                    CustomColor.SetRoundedDialog(Activity, dialog,
                        Android.Graphics.Drawables.ShapeType.Rectangle, 30,
                        Resource.Color.mks_whitePrimaryDark, Resource.Color.mks_blue);

                    #endregion

                    dialog.Show();
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void UpdateWODetailview()
        {
            try
            {
                // The detail fragment is looked up by its tag. If it is not in the manager,
                // nothing is refreshed; if the tagged fragment is not a WODetailFragment, the cast
                // fails and the catch shows an error.
                WODetailFragment wODetailFragment = (WODetailFragment)Activity.SupportFragmentManager.FindFragmentByTag("WorkOrderDetailFragment");
                if (wODetailFragment != null)
                {
                    wODetailFragment.UpdateWO(WorkOrder);
                }
            }
            catch (Exception ex)
            {
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public async Task CompleteAssets()
        {
            try
            {
                progress = ProgressBarLoader.show(Activity, "Please wait...");
                // The status call only sends the change; the work order is then fetched again by
                // WOID so the local record holds the server's new state.
                await workOrderService.UpdateWOAssetStatus(WorkOrder.WOID);
                WorkOrder = await workOrderService.GetWorkOrder(WorkOrder.WOID, true);

                workOrderAssets = WorkOrder.WorkOrderAssets.OrderBy(p=> p.SortOrder).ToList();
                // The whole adapter list is replaced, since every asset's state can have changed.
                wOAssetsAdapter.UpdateList(workOrderAssets);
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(Activity, error, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
