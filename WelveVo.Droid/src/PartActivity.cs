/*
 * Lets the user pick warehouse parts, then edit units on them, inside one screen that switches
 * between a fragment frame and the selected-parts list. The frame holds either the picker or the
 * serial-entry fragment, and collectFragment and isPickerShown record which one is showing so Back
 * can return to the list. selectedParts is the one list that the adapter, the unit edits, the
 * serial entries, validation and save all work on. Save first validates every line and may ask a
 * purchase-order question. It then turns the parts into material lines, sends them, and closes
 * with the updated order only when the service reports no error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Adds stock parts to a work order. WOPartFragment ("Stock item") passes a bundle
    /// "WorkOrderBundle" holding the order as JSON under "WorkOrder". The screen hosts
    /// AddPartFragment to pick warehouse parts (filtered by the order's department and assets);
    /// the picked parts come back through IPartListener and are listed with SelectedPartAdapter to
    /// set estimated and actual units. A part that collects detail gets its serial and warehouse
    /// part numbers through CollectPartsDetailFragment, which hands them back through UpdateView.
    /// Save sends the lines with WorkOrderService.CreateMaterialResource (asking about a purchase
    /// order where the company uses them) and returns the order under "model" with Result.Ok.
    /// </summary>
    [Activity(Label = "PartActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class PartActivity : AppCompatActivity, IPartListener
    {
        private WorkOrderService workOrderService;
        private LookupService lookupService;
        private WorkOrderVM workOrder;
        /// <summary>
        /// Keyed by PartsDetailID, with no duplicates; the adapter is refreshed with this same
        /// instance.
        /// </summary>
        private List<PartDetailVM> selectedParts = new List<PartDetailVM>();
        private List<EntityCaptionVM> captions;
        private SelectedPartAdapter adapter;
        /// <summary>
        /// Set only while the serial-entry fragment is showing; cleared by ShowPartPicker and
        /// ShowSelectedParts, and read by OnBackPressed.
        /// </summary>
        private CollectPartsDetailFragment collectFragment;
        /// <summary>
        /// True while the picker fills the frame; OnBackPressed uses it to decide between returning
        /// to the list and closing.
        /// </summary>
        private bool isPickerShown;
        /// <summary>
        /// Kept as a field so the catch in CreateMaterialResourceAsync can dismiss the same loader.
        /// </summary>
        private ProgressDialog progress;

        private FrameLayout frame;
        private LinearLayout llSelected;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private RecyclerView rvSelected;
        private Button btnSave, btnAddMore;

        public PartActivity()
        {
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_part);

                Bundle bundle = Intent.GetBundleExtra("WorkOrderBundle");
                // The order's IDs, department and assets are used by the picker, the serial entry
                // and save.
                workOrder = JsonConvert.DeserializeObject<WorkOrderVM>(bundle.GetString("WorkOrder"));

                frame = FindViewById<FrameLayout>(Resource.Id.partActivityFrame);
                llSelected = FindViewById<LinearLayout>(Resource.Id.llSelectedParts);
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.partSelectedToolbar);
                rvSelected = FindViewById<RecyclerView>(Resource.Id.rvSelectedParts);
                btnSave = FindViewById<Button>(Resource.Id.btnSaveParts);
                btnAddMore = FindViewById<Button>(Resource.Id.btnAddMoreParts);

                toolbar.SetTitleTextColor(Color.White);
                toolbar.Title = GetString(Resource.String.wo_part_title_selected);
                toolbar.NavigationClick += (sender, e) => Finish();
                CustomColor.SetToolbarBgColor(this, Resource.Color.partToolbarColor, toolbar);

                rvSelected.SetLayoutManager(new LinearLayoutManager(this));
                // Built before the adapter because its row holders read the unit captions.
                captions = BuildCaptions();
                adapter = new SelectedPartAdapter(this, selectedParts, captions);
                adapter.EstimatedChangedE += OnUnitsChanged;
                adapter.BarCodeClicked += (sender, position) => OpenCollectDetail(position);
                rvSelected.SetAdapter(adapter);

                btnSave.Click += (sender, e) => SaveParts();
                btnAddMore.Click += (sender, e) => ShowPartPicker();

                // The screen opens on the picker; the list stays hidden until SelectedParts is
                // called.
                ShowPartPicker();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The row holders label the unit fields from the "ResourceEstimatedUnits" and
        /// "ResourceActualUnits" captions, so both are supplied when the company has none.
        /// </summary>
        private List<EntityCaptionVM> BuildCaptions()
        {
            // ToList makes a new list, so the default captions added below go only into this copy.
            var list = (lookupService.FetchEntityCaptions("WorkOrder") ?? new List<EntityCaptionVM>()).ToList();
            if (!list.Any(c => c.Field == "ResourceEstimatedUnits"))
                list.Add(new EntityCaptionVM { Field = "ResourceEstimatedUnits", Caption = GetString(Resource.String.wo_part_lbl_estimated_units) });
            if (!list.Any(c => c.Field == "ResourceActualUnits"))
                list.Add(new EntityCaptionVM { Field = "ResourceActualUnits", Caption = GetString(Resource.String.wo_part_lbl_actual_units) });
            return list;
        }

        /// <summary>
        /// The picker lists parts for the order's department and assets.
        /// </summary>
        private void ShowPartPicker()
        {
            var fragment = new AddPartFragment();
            var args = new Bundle();
            // Example: DivisionID 12 gives 12; a DivisionID of null or 0 falls back to
            // ParentDivisionID, or to 0 if that is also null.
            int deptID = workOrder.DivisionID.GetValueOrDefault() > 0 ? workOrder.DivisionID.Value : workOrder.ParentDivisionID.GetValueOrDefault();
            args.PutInt("deptID", deptID);
            args.PutInt("WOID", workOrder.WOID);
            // Sent as a JSON array of asset IDs, such as "[5,9]"; an order without assets sends
            // "[]".
            args.PutString("assetIds", JsonConvert.SerializeObject((workOrder.WorkOrderAssets ?? new List<WorkOrderAssetVM>()).Select(a => a.AssetID).ToList()));
            fragment.Arguments = args;
            // Cleared so that Back no longer treats the serial-entry screen as showing.
            collectFragment = null;
            isPickerShown = true;
            llSelected.Visibility = ViewStates.Gone;
            frame.Visibility = ViewStates.Visible;
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.partActivityFrame, fragment, "AddPartFragment").Commit();
        }

        private void ShowSelectedParts()
        {
            // The frame's fragment is removed rather than only hidden, so the picker or serial
            // entry does not stay attached behind the list.
            var current = SupportFragmentManager.FindFragmentById(Resource.Id.partActivityFrame);
            if (current != null)
            {
                SupportFragmentManager.BeginTransaction().Remove(current).Commit();
            }
            collectFragment = null;
            isPickerShown = false;
            frame.Visibility = ViewStates.Gone;
            llSelected.Visibility = ViewStates.Visible;
            // The toolbar becomes the action bar only when the list appears; its navigation click
            // was already set to close the screen.
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            adapter.UpdateList(selectedParts);
        }

        /// <summary>
        /// Parts picked again are kept once; a new part starts with one estimated unit.
        /// </summary>
        public void SelectedParts(List<PartDetailVM> parts)
        {
            try
            {
                // A null list adds nothing, but the selected list is still shown.
                foreach (var part in parts ?? new List<PartDetailVM>())
                {
                    // A part picked again is skipped, so units already typed for it are kept.
                    if (selectedParts.Any(p => p.PartsDetailID == part.PartsDetailID)) continue;
                    var copy = part.Clone();
                    if (copy.IssueDetails == null) copy.IssueDetails = new List<PartIssueDetailVM>();
                    // Example: a part arriving with 0 estimated and 0 actual units starts at 1
                    // estimated; one arriving with 2 actual keeps 0 estimated.
                    if (copy.EstimatedUnits <= 0 && copy.ActualUnits <= 0) copy.EstimatedUnits = 1;
                    selectedParts.Add(copy);
                }
                ShowSelectedParts();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// A row reports a typed or stepped value. The row is redrawn for stepped values (which
        /// come formatted) and when the serial-number button has to appear or go.
        /// </summary>
        private void OnUnitsChanged(object sender, ChangePartValue change)
        {
            try
            {
                // Ignores reports from positions outside the current list.
                if (change == null || change.position < 0 || change.position >= selectedParts.Count) return;
                bool isValid;
                // A null parse result counts as 0, and a negative value is raised to 0.
                double value = Math.Max(0, WOFormHelper.ParseDouble(change.value, out isValid) ?? 0);
                if (!isValid) return;
                var part = selectedParts[change.position];
                // Binding a row writes the model's value into its boxes, and the row reports that
                // back; an unchanged value needs nothing.
                double current = change.key == "ETActUnits" ? part.ActualUnits : part.EstimatedUnits;
                if (current == value) return;
                // Taken before the change so the redraw can tell whether the serial-number
                // button's visibility flips.
                bool hadBarcode = part.CollectPartDetail && part.ActualUnits > 0;
                if (change.key == "ETActUnits")
                {
                    part.ActualUnits = value;
                    // Collected numbers beyond the new count no longer apply.
                    int rows = (int)Math.Ceiling(value);
                    // Example: actual units set to 2.5 give 3 rows, so a part holding 5 collected
                    // entries keeps only the first 3.
                    if (part.IssueDetails != null && part.IssueDetails.Count > rows)
                        part.IssueDetails = part.IssueDetails.Take(rows).ToList();
                }
                else
                {
                    part.EstimatedUnits = value;
                }
                bool hasBarcode = part.CollectPartDetail && part.ActualUnits > 0;
                // A stepped value arrives as N2 text, for example "3.00", while a typed "3" parses
                // to the same number but differs as text, so typing alone does not redraw the row.
                bool stepped = change.value == value.ToString("N2");
                if (stepped || hadBarcode != hasBarcode)
                {
                    // Redrawn after the current event, not while the row is being bound.
                    int position = change.position;
                    rvSelected.Post(() => adapter.UpdateItem(part, position));
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens the serial and warehouse part number rows for the actual units of a part that
        /// collects detail, issuing to this work order ("WO").
        /// </summary>
        private void OpenCollectDetail(int position)
        {
            try
            {
                if (position < 0 || position >= selectedParts.Count) return;
                var part = selectedParts[position];
                // Serial entry applies only to parts that collect detail and have actual units.
                if (!part.CollectPartDetail || part.ActualUnits <= 0) return;
                var details = new CollectedPartDetails
                {
                    Title = string.IsNullOrEmpty(part.PartNumber) ? part.PartName : part.PartNumber + " - " + part.PartName,
                    IsModal = false,
                    PartDetails = part,
                    PartID = part.PartID,
                    PartsDetailID = part.PartsDetailID,
                    TransactionType = "WO",
                    WOID = workOrder.WOID,
                    numberOfRows = (int)Math.Ceiling(part.ActualUnits)
                };
                var args = new Bundle();
                args.PutString("collectedParts", JsonConvert.SerializeObject(details));
                collectFragment = new CollectPartsDetailFragment { Arguments = args };
                // The part is handed over both inside the serialized arguments and directly on the
                // fragment instance.
                collectFragment.PartDetails = part;
                llSelected.Visibility = ViewStates.Gone;
                frame.Visibility = ViewStates.Visible;
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.partActivityFrame, collectFragment, "CollectPartsDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Called by CollectPartsDetailFragment with the entries for one part, before it closes.
        /// </summary>
        public void UpdateView(List<PartIssueDetailVM> issueDetails, int partsDetailID)
        {
            // Matched by PartsDetailID; an ID that is not in the list is ignored.
            var part = selectedParts.FirstOrDefault(p => p.PartsDetailID == partsDetailID);
            if (part != null)
            {
                part.IssueDetails = issueDetails ?? new List<PartIssueDetailVM>();
            }
        }

        /// <summary>
        /// Back leaves the serial numbers for the list, and the picker for the list when parts are
        /// already chosen; otherwise the screen closes.
        /// </summary>
        public override void OnBackPressed()
        {
            // On the serial screen, or on the picker with parts already chosen, Back returns to
            // the list. On the list itself, or on the first picker with nothing chosen, it closes
            // the screen.
            if (collectFragment != null || (isPickerShown && selectedParts.Any()))
            {
                ShowSelectedParts();
                return;
            }
            base.OnBackPressed();
        }

        private List<string> ValidateParts()
        {
            var messages = new List<string>();
            // An empty selection gets one message, and the loop below then adds nothing.
            if (!selectedParts.Any())
                messages.Add(QuarevikAMCaption.Get("WarehouseInventory", "MsgItemRequired").ToLabel("MsgItemRequired", GetString(Resource.String.wo_part_msg_select)));
            foreach (var part in selectedParts)
            {
                string name = string.IsNullOrEmpty(part.PartNumber) ? part.PartName : part.PartNumber;
                // A line needs estimated or actual units above zero.
                if (part.EstimatedUnits <= 0 && part.ActualUnits <= 0)
                    messages.Add(name + ": " + GetString(Resource.String.wo_part_msg_units));
                // A missing availability counts as 0, so any actual units on such a part fail.
                // Example: 4 available and 5 actual gives a message ending in 4.00.
                if (part.ActualUnits > part.Avalaible.GetValueOrDefault())
                    messages.Add(name + ": " + GetString(Resource.String.wo_part_msg_available) + " " + part.Avalaible.GetValueOrDefault().ToString("N2", CultureInfo.CurrentCulture));
                if (part.CollectPartDetail && part.ActualUnits > 0)
                {
                    // An entry counts when it has a serial number or a warehouse part number.
                    // Example: 2.5 actual units need 3 filled entries.
                    int filled = (part.IssueDetails ?? new List<PartIssueDetailVM>()).Count(d => !string.IsNullOrWhiteSpace(d.SerialNo) || !string.IsNullOrWhiteSpace(d.WarehousePartNo));
                    if (filled < (int)Math.Ceiling(part.ActualUnits))
                        messages.Add(name + ": " + GetString(Resource.String.wo_part_msg_serials));
                }
            }
            return messages;
        }

        /// <summary>
        /// Where the company buys stock through purchase orders (and inventory is not controlled),
        /// the user chooses whether the lines also raise one.
        /// </summary>
        private void SaveParts()
        {
            try
            {
                // Every problem is collected and shown at once, and nothing is sent.
                var messages = ValidateParts();
                if (messages.Any())
                {
                    DialogAlert.ShowErrorMessages(this, messages, () => { });
                    return;
                }
                bool usePO, controlled;
                // A missing or unparseable option leaves the flag false.
                bool.TryParse(lookupService.GetCompanyOption("UsePOForInventory"), out usePO);
                bool.TryParse(lookupService.GetCompanyOption("ControlledInventory"), out controlled);
                // Both answers save the lines, and they differ only in whether a purchase order is
                // requested.
                if (usePO && !controlled)
                {
                    DialogAlert.ShowConfirmation(this, QuarevikAMCaption.Get("WorkOrder", "MsgCreatePurchaseOrder").ToLabel("MsgCreatePurchaseOrder", GetString(Resource.String.wo_part_msg_create_po)),
                        QuarevikAMCaption.Get("WarehouseInventory", "BtnCreatePurchaseOrder").ToLabel("BtnCreatePurchaseOrder", GetString(Resource.String.wo_part_title_create_po)),
                        async () => await CreateMaterialResourceAsync(true),
                        async () => await CreateMaterialResourceAsync(false));
                }
                else
                {
                    // Lets the click path start the save without awaiting it; failures are handled
                    // inside CreateMaterialResourceAsync.
                    CreateMaterialResourceAsyncVoid();
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async void CreateMaterialResourceAsyncVoid()
        {
            await CreateMaterialResourceAsync(false);
        }

        private async Task CreateMaterialResourceAsync(bool createPO)
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // The service builds the lines from selectedParts; each line is then tied to this
                // order and given a date and a total.
                List<MaterialResourceVM> lines = workOrderService.GenerateMaterialResourceVM(selectedParts);
                foreach (var line in lines)
                {
                    line.WOID = workOrder.WOID;
                    line.ResourceDate = DateTime.Now;
                    // Example: a unit cost of 3.333 for 3 units gives 9.999, which is rounded to
                    // 10.00. A missing cost or unit count leaves the total null.
                    line.TotalCost = line.UnitCost.HasValue && line.Units.HasValue ? (double?)Math.Round(line.UnitCost.Value * line.Units.Value, 2) : null;
                }
                WorkOrderVM result = await workOrderService.CreateMaterialResource(workOrder.WOID, lines, createPO);
                ProgressBarLoader.Dismiss(progress);
                // A null result, or one that carries an error message, shows a dialog and keeps
                // the screen open with the parts still selected.
                if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
                {
                    DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Create", "Parts"), ToastLength.Short).Show();
                // This intent only carries the saved order back to the caller under "model".
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("model", JsonConvert.SerializeObject(result));
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
