/*
 * Presents the non-stock parts that were chosen on the previous screen, together with an
 * account-number picker, and turns each part row into a material resource that is posted to the
 * work order given by the caller. OnCreate reads the selected part IDs and the work order ID from
 * the intent, wires the toolbar and the save button, and then starts the asynchronous loaders that
 * fill the list and the spinner. The save handler builds one MaterialResourceVM per selected row
 * and sends the list through WorkOrderService. If the company options require it, a confirmation
 * dialog is shown first. On success, UpdateWorkOrderView reloads the work order and returns it to
 * the caller as the activity result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using Android.Net;
using WelveVo.Droid.Adapters;
using Android.Support.Design.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Graphics;
using System.Drawing;
using static Android.Support.V7.Widget.RecyclerView;

namespace WelveVo.Droid
{
    [Activity(Label = "SelectedNonStockActivity", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class SelectedNonStockActivity : AppCompatActivity
    {
        /// <summary>
        /// The spinner's choice is copied into accountNumber by the ItemSelected handler wired in
        /// GetAccountNumber, and the save handler reads that field.
        /// </summary>
        Spinner spnAccountNumber;
        /// <summary>
        /// Only GetNonStockPart assigns this field, and only when at least one selected part is
        /// found. The save handler reads selectedList from it.
        /// </summary>
        SelectedNonStockPartAdapter adapter;
        RecyclerView recyclerView;
        LookupService lookupService;
        WarehouseInventoryService warehouseInventory;
        WorkOrderService workOrderService;
        /// <summary>
        /// Both flags stay false until GetNonStockPart parses the company options. Together they
        /// decide whether saving asks the purchase-order question.
        /// </summary>
        bool isControllerInventory = false;
        bool isUsePOForInventory = false;
        LinearLayoutManager mLayoutManager;
        private Android.App.ProgressDialog progressBar;
        private int entityId;
        private string accountNumber;
        CollapsingToolbarLayout collapsingToolbarLayout;
        AppBarLayout appBarLayout;
        /// <summary>
        /// Holds the part IDs decoded from the "selectedIDs" intent extra. GetNonStockPart uses it
        /// to filter the full non-stock list.
        /// </summary>
        List<int> seletedIDs = new List<int>();
        /// <summary>
        /// Holds the parts shown in the list. A confirmed removal deletes from this list before it
        /// is handed back to the adapter.
        /// </summary>
        List<NonStockPartVM> partVMs = new List<NonStockPartVM>();
        public SelectedNonStockActivity()
        {
            // All three services are taken from their shared Instance properties, so this activity
            // keeps no service state of its own.
            lookupService = LookupService.Instance;
            warehouseInventory = WarehouseInventoryService.Instance;
            workOrderService = WorkOrderService.Instance;
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // The theme is applied before SetContentView so the layout is inflated with it.
                // Devices below API 21 keep the manifest theme.
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    this.SetTheme(Resource.Style.QuarevikAMAppTheme);
                }
                SetContentView(Resource.Layout.selectedNonstockParts);
                progressBar = ProgressBarLoader.show(this, "Please wait...");
                var manager = SupportFragmentManager;
                // The extra is a JSON array of part IDs, for example "[3,7]".
                seletedIDs = JsonConvert.DeserializeObject<List<int>>(Intent.GetStringExtra("selectedIDs"));
                // When the caller sends no "entityId" extra, the ID is 0, and that value is used
                // for both the save and the reload.
                entityId = Intent.GetIntExtra("entityId", 0);
                recyclerView = FindViewById<RecyclerView>(Resource.Id.rv_selectedNonStockparts);
                ((SimpleItemAnimator)recyclerView.GetItemAnimator()).SupportsChangeAnimations = true;
                spnAccountNumber = FindViewById<Spinner>(Resource.Id.selectedNonstockParts_AccountNo);
                collapsingToolbarLayout = FindViewById<CollapsingToolbarLayout>(Resource.Id.collapseToolBarLayout);
                appBarLayout = FindViewById<AppBarLayout>(Resource.Id.appBar);

                var toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar);
                toolbar.Title = string.Empty;
                CustomColor.SetToolbarBgColor(this, Resource.Color.colorPurple, toolbar);
                collapsingToolbarLayout.TitleEnabled = true;
                collapsingToolbarLayout.Title = QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleAddNSParts);
                collapsingToolbarLayout.SetExpandedTitleTextAppearance(Resource.Style.ExpandedAppBar);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // Going back this way never calls SetResult, so the caller gets Android's default
                // cancelled result and no work-order model.
                toolbar.NavigationClick += (sender, e) =>
                {
                    Finish();
                };
                var btn_addNSParts = FindViewById<TextView>(Resource.Id.selectedNonStockParts_Save);
                // The handler is async, so the UI thread is released while the service call runs.
                // Any exception thrown while reading the rows or saving reaches the catch below,
                // which closes the progress dialog and shows an error.
                btn_addNSParts.Click += async delegate
                {
                    progressBar = ProgressBarLoader.show(this, "Please wait...");
                    try{
                        List<MaterialResourceVM> materialResourceListVM = new List<MaterialResourceVM>();
                        // When nothing is selected, no request is sent and the handler only closes
                        // the progress dialog.
                        if(adapter.selectedList.Count > 0){
                            for (int i = 0; i < adapter.selectedList.Count; i++)
                            {
                                var model = adapter.selectedList.ElementAt(i);                    
                                MaterialResourceVM materialResourceVM = new MaterialResourceVM();                    
                                materialResourceVM.IsNonStockPart = true;
                                // The i-th entry of selectedList is the row at adapter
                                // position i, so values are read from that row's view.
                                var matView = recyclerView.GetLayoutManager().FindViewByPosition(i);
                                if (matView == null)
                                {
                                    // A row scrolled out of view has no view, so one is bound
                                    // for it from the values the adapter keeps for the part.
                                    var holder = adapter.OnCreateViewHolder(recyclerView, 0);
                                    adapter.OnBindViewHolder(holder, i);
                                    matView = holder.ItemView;
                                }
                                materialResourceVM.WOID = entityId;
                                materialResourceVM.NSPartNumber = model.PartNumber;
                                materialResourceVM.NSPartName = model.PartName;
                                materialResourceVM.NSPartID = model.PartID;
                                materialResourceVM.ResourceID = model.PartID;
                                // A missing or empty account number is sent as "". This covers the
                                // case where the spinner was never filled, for example when
                                // offline.
                                materialResourceVM.AccountNumber = (String.IsNullOrEmpty(accountNumber)) ? "" : accountNumber;
                                materialResourceVM.UOM = model.UOM;
                                materialResourceVM.ResourceType = "NSMaterial";

                                // If no view could be found or bound, the cost, unit and date
                                // fields keep the defaults of a new MaterialResourceVM.
                                if (matView != null)
                                {
                                    materialResourceVM.UnitCost = Convert.ToDouble(((EditText)matView.FindViewById(Resource.Id.et_nonstocktPartsCost)).Text);
                                    materialResourceVM.EstimatedUnits = Convert.ToDouble(((EditText)matView.FindViewById(Resource.Id.et_nonstocktPartsEstimatedUnit)).Text);
                                    materialResourceVM.Units = Convert.ToDouble(((EditText)matView.FindViewById(Resource.Id.et_nonstocktPartsActualUnit)).Text);
                                    // The total is the unit cost times the actual units, not the
                                    // estimated ones. For example, a cost of 12.5 and 4 actual
                                    // units give a total of 50.
                                    materialResourceVM.TotalCost = materialResourceVM.UnitCost * materialResourceVM.Units;
                                    DateTimeOffset tranDate;
                                    DateTimeOffset.TryParse(((EditText)matView.FindViewById(Resource.Id.et_nonstocktPartTransactionDate)).Text, out tranDate);
                                    // The entered date is converted to UTC. For example, 10:00 at
                                    // offset +02:00 is stored as 08:00 UTC. Text that cannot be
                                    // parsed throws and ends the save.
                                    materialResourceVM.ResourceDate = DateTimeOffset.Parse(((EditText)matView.FindViewById(Resource.Id.et_nonstocktPartTransactionDate)).Text).UtcDateTime;
                                }
                                materialResourceListVM.Add(materialResourceVM);
                            }
                            // The question is asked only when the UsePOForInventory option is on
                            // and ControlledInventory is off. In every other case the list is
                            // saved directly with false as the third argument.
                            if (isUsePOForInventory && !isControllerInventory)
                            {
                                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                                builder.SetTitle(QuarevikAMCaption.Get("WarehouseInventory", "BtnCreatePurchaseOrder"));
                                builder.SetMessage(QuarevikAMCaption.Get("WorkOrder", "MsgCreatePurchaseOrder"));
                                // Each button opens its own progress dialog and makes its own
                                // service call, passing its answer as the third argument: No
                                // passes false and Yes passes true.
                                builder.SetNegativeButton("No", async (senderAlert, args) =>
                                {
                                    try
                                    {
                                        progressBar = ProgressBarLoader.show(this, "Please wait...");
                                        builder.Dispose();
                                        await workOrderService.CreateMaterialResource(entityId, materialResourceListVM, false);
                                        UpdateWorkOrderView();
                                        ProgressBarLoader.Dismiss(progressBar);
                                    }
                                    catch (Exception ex)
                                    {
                                        ProgressBarLoader.Dismiss(progressBar);
                                        string message = QuarevikAMExceptionHelper.Handle(ex);
                                        DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
                                    }
                                });
                                builder.SetPositiveButton("Yes", async (senderAlert, args) =>
                                {
                                    try
                                    {
                                        progressBar = ProgressBarLoader.show(this, "Please wait...");
                                        builder.Dispose();
                                        await workOrderService.CreateMaterialResource(entityId, materialResourceListVM, true);
                                        UpdateWorkOrderView();
                                        ProgressBarLoader.Dismiss(progressBar);
                                    }
                                    catch (Exception ex)
                                    {
                                        ProgressBarLoader.Dismiss(progressBar);
                                        string message = QuarevikAMExceptionHelper.Handle(ex);
                                        DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
                                    }
                                });
                                // Show does not wait for an answer, so control falls through to
                                // the dismiss below. This closes the progress dialog opened at the
                                // start of the handler before either button runs.
                                builder.Show();
                            }
                            else
                            {
                                await workOrderService.CreateMaterialResource(entityId, materialResourceListVM, false);
                                UpdateWorkOrderView();
                            }
                        }
                        ProgressBarLoader.Dismiss(progressBar);
                    }
                    catch (Exception ex)
                    {
                        ProgressBarLoader.Dismiss(progressBar);
                        string message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
                    }
                };
                // Both loaders are async void, so each returns to OnCreate at its first await. The
                // list and spinner are filled later, after the progress dialog has already been
                // dismissed here.
                GetNonStockPart();
                GetAccountNumber();
                SetCollapsingToolbarTitle();
                ProgressBarLoader.Dismiss(progressBar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progressBar);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
            }
        }
        /// <summary>
        /// Loads the entity captions and the two company options, fetches every non-stock part, and
        /// keeps the selected ones. It sets up the RecyclerView and the adapter only when at least
        /// one part matches.
        /// </summary>
        private async void GetNonStockPart()
        {
            try
            {
                List<EntityCaptionVM> captions = lookupService.FetchEntityCaptions("WorkOrder");
                // TryParse leaves the flag false when the option is missing or is not "true" or
                // "false" (case-insensitive).
                Boolean.TryParse(lookupService.GetCompanyOption("UsePOForInventory"), out isUsePOForInventory);
                List<NonStockPartVM> nonStockPartVM = await lookupService.GetNSPartsList();
                // Selection follows the order of the fetched list, not the ID order, and duplicate
                // IDs add nothing. For example, IDs [7,3] against parts 1 to 10 give parts 3 and
                // then 7.
                partVMs = nonStockPartVM.Where(p => seletedIDs.Contains(p.PartID)).ToList();
                Boolean.TryParse(lookupService.GetCompanyOption("ControlledInventory"), out isControllerInventory);
                if (partVMs.Count > 0)
                {
                    recyclerView.HasFixedSize = true;
                    mLayoutManager = new LinearLayoutManager(this);
                    recyclerView.SetLayoutManager(mLayoutManager);
                    DividerItemDecoration divider = new DividerItemDecoration(recyclerView.Context, LinearLayoutManager.Vertical);
                    divider.SetDrawable(ContextCompat.GetDrawable(recyclerView.Context, Resource.Drawable.recycler_view_divider));
                    recyclerView.AddItemDecoration(divider);

                    adapter = new SelectedNonStockPartAdapter(this, partVMs, isControllerInventory, captions);
                    recyclerView.SetAdapter(adapter);
                    // The event gives the row position, and removal waits for the user to confirm.
                    // The part at that position is taken from partVMs and removed, and the
                    // shortened list is passed to UpdateList.
                    adapter.RemoveClick += (object sender, int e) =>
                    {
                        try
                        {
                            DialogAlert.ShowConfirmation(this, QuarevikAMCaption.Get("Common", "MaterialDeleteConfirmMessage"), QuarevikAMCaption.Get("Common", "MaterialDeleteConfirmHeading"),
                                async delegate
                                {
                                    progressBar = ProgressBarLoader.show(this, "Please wait...");
                                    var nonStockParts = partVMs[e];
                                    if (nonStockParts != null)
                                    {
                                        partVMs.Remove(nonStockParts);
                                    }
                                    adapter.UpdateList(partVMs);
                                    ProgressBarLoader.Dismiss(progressBar);
                                },
                                delegate
                                {

                                }
                            );
                        }
                        catch (Exception ex)
                        {
                            ProgressBarLoader.Dismiss(progressBar);
                            string message = QuarevikAMExceptionHelper.Handle(ex);
                            DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
            }
        }
        /// <summary>
        /// Fills the account-number spinner from the lookup service. It does nothing in offline
        /// mode or when the service returns no account numbers.
        /// </summary>
        private async void GetAccountNumber()
        {
            try
            {
                if (Config.IS_OFFLINE)
                {
                    return;
                }
                var accountNumbers = await lookupService.GetAccountNumbers(CaptionConstants.WorkOrder);
                if (accountNumbers.Count > 0)
                {
                    // A blank entry with AccountNumberID 0 is inserted at the top, so the spinner
                    // initially shows no real account.
                    accountNumbers.Insert(0, new AccountNumberVM { AccountNumberID = 0, Description = string.Empty });
                    ArrayAdapter<AccountNumberVM> adapter = new ArrayAdapter<AccountNumberVM>(this, global::Android.Resource.Layout.SimpleSpinnerItem, accountNumbers);
                    adapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    spnAccountNumber.Adapter = adapter;
                    spnAccountNumber.ItemSelected += (sender, e) =>
                    {
                        try
                        {
                            // Positions line up with accountNumbers because the spinner adapter
                            // was built from this same list after the insert.
                            accountNumber = accountNumbers.ElementAt(e.Position).AccountNumber;
                        }
                        catch
                        {
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
            }
        }
        /// <summary>
        /// Subscribes to the app bar's offset changes. The handler reads the current offset and
        /// scroll range on each change.
        /// </summary>
        private void SetCollapsingToolbarTitle()
        {
            // The lambda captures scrollRange, so its value persists across events. -1 means the
            // range has not been read yet, and the first event stores TotalScrollRange.
            int scrollRange = -1;
            appBarLayout.OffsetChanged += (sender, args) =>
            {
                if (scrollRange == -1)
                {
                    scrollRange = appBarLayout.TotalScrollRange;
                }
                var total = Math.Abs(args.VerticalOffset);
                var totalScrollRange = appBarLayout.TotalScrollRange;
                var diff = Math.Abs(args.VerticalOffset);
            };
        }
        /// <summary>
        /// Reloads the work order after a save, serializes it to JSON in the "model" extra, and
        /// returns it with Result.Ok before closing the activity. If loading fails, the activity
        /// stays open and shows the error.
        /// </summary>
        private async void UpdateWorkOrderView()
        {
            try
            {
                var resultModel = await workOrderService.GetWorkOrder(entityId, true);
                var returnIntent = new Intent(this, typeof(MainActivity));
                returnIntent.PutExtra("model", JsonConvert.SerializeObject(resultModel));
                SetResult(Result.Ok, returnIntent);
                Finish();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get(CaptionConstants.Common, CaptionConstants.TitleError));
            }
        }
    }
}
