/*
 * Shows one work order part line, lets the user change its estimated units, actual units and
 * comments, and sends the changes to the server through the shared WorkOrderService. The line
 * arrives as JSON in the intent. OpenCollect swaps the detail layout for a hosted
 * CollectPartsDetailFragment. OnBackPressed takes its entries back and either keeps them in
 * pendingIssueDetails for the next save or passes them to the return flow. Saving runs
 * SaveMaterial (validation), then SaveMaterialAsync (optional revaluation prompt), then
 * UpdateMaterialAsync (server calls). Every successful server path ends in FinishWith, which
 * returns the updated order to the caller and closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models;
using WelveVo.Models.Warehouse;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Detail of one part line of a work order. WOPartFragment opens it with "Module" = "WOPart"
    /// and the line as JSON under "MaterialResourceVM". The estimate and comments are saved with
    /// UpdateMaterialResource and the actual units with UpdateMaterialResourceUnits (after
    /// CheckAutoRevaluateInventory when more units are issued). For a part that collects detail,
    /// CollectPartsDetailFragment is hosted to collect the serial and warehouse part numbers of
    /// the units issued ("WO"), or to choose the ones returned to stock ("Return"), which removes
    /// the line with DeleteMaterialResource. The updated order goes back under "model" with
    /// Result.Ok.
    /// </summary>
    [Activity(Label = "DetailViewActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class DetailViewActivity : AppCompatActivity
    {
        /// <summary>
        /// Taken once in the constructor; every server call on this screen goes through this
        /// instance.
        /// </summary>
        private WorkOrderService workOrderService;
        private string module;
        /// <summary>
        /// The line as it was received. Save and return read from it but never change it;
        /// UpdateMaterialAsync works on a copy.
        /// </summary>
        private MaterialResourceVM material;
        /// <summary>Serial entries collected on this screen for the actual units, not saved yet.</summary>
        private List<PartIssueDetailVM> pendingIssueDetails;
        /// <summary>
        /// Non-null only while the collect fragment is on screen; OnBackPressed uses it to tell a
        /// fragment close from leaving the screen.
        /// </summary>
        private CollectPartsDetailFragment collectFragment;
        /// <summary>
        /// "WO" or "Return", recorded with the fragment so OnBackPressed knows where to send the
        /// entries after the fragment reference is cleared.
        /// </summary>
        private string collectType;
        /// <summary>
        /// Holds the most recent loader; each async step shows its own loader and dismisses it
        /// before handing off or showing an error.
        /// </summary>
        private ProgressDialog progress;

        private FrameLayout frame;
        private LinearLayout llDetail;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private TextView txtPartNumber, txtPartName, txtWarehouse, txtLocation, txtUOM, txtUnitCost, txtTotalCost, txtSerials;
        private EditText etEstimatedUnits, etActualUnits, etComments;
        private Button btnSave, btnCollect, btnReturn;

        public DetailViewActivity()
        {
            // The service is a shared instance, so nothing is created or disposed per screen.
            workOrderService = WorkOrderService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_detail_view);
                // A missing "Module" extra becomes an empty string, which then fails the "WOPart"
                // check below instead of throwing.
                module = Intent.GetStringExtra("Module") ?? string.Empty;

                // Views are wired before the module check so the error path still has the toolbar
                // and layout in place.
                InItViews();
                if (module != "WOPart")
                {
                    // Any other module gets an error whose confirmation closes the screen; the
                    // early return skips reading the line.
                    DialogAlert.ShowConfirmationPositiveClick(this, GetString(Resource.String.wo_detail_msg_module), QuarevikAMCaption.Get("Common", "TitleError").ToLabel("TitleError", "Error"), () => Finish());
                    return;
                }
                // The line must be read before ShowMaterial, which dereferences material
                // throughout.
                material = JsonConvert.DeserializeObject<MaterialResourceVM>(Intent.GetStringExtra("MaterialResourceVM"));
                ShowMaterial();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InItViews()
        {
            // frame hosts the collect fragment and llDetail is the editable detail; the two are
            // shown one at a time.
            frame = FindViewById<FrameLayout>(Resource.Id.detailViewFrame);
            llDetail = FindViewById<LinearLayout>(Resource.Id.llDetailView);
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.detailViewToolbar);
            txtPartNumber = FindViewById<TextView>(Resource.Id.txtDetailPartNumber);
            txtPartName = FindViewById<TextView>(Resource.Id.txtDetailPartName);
            txtWarehouse = FindViewById<TextView>(Resource.Id.txtDetailWarehouse);
            txtLocation = FindViewById<TextView>(Resource.Id.txtDetailLocation);
            txtUOM = FindViewById<TextView>(Resource.Id.txtDetailUOM);
            txtUnitCost = FindViewById<TextView>(Resource.Id.txtDetailUnitCost);
            txtTotalCost = FindViewById<TextView>(Resource.Id.txtDetailTotalCost);
            txtSerials = FindViewById<TextView>(Resource.Id.txtDetailSerials);
            etEstimatedUnits = FindViewById<EditText>(Resource.Id.etDetailEstimatedUnits);
            etActualUnits = FindViewById<EditText>(Resource.Id.etDetailActualUnits);
            etComments = FindViewById<EditText>(Resource.Id.etDetailComments);
            btnSave = FindViewById<Button>(Resource.Id.btnDetailSave);
            btnCollect = FindViewById<Button>(Resource.Id.btnDetailCollect);
            btnReturn = FindViewById<Button>(Resource.Id.btnDetailReturn);

            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = GetString(Resource.String.wo_detail_title_part);
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            // The navigation arrow calls Finish directly and does not pass through OnBackPressed.
            toolbar.NavigationClick += (sender, e) => Finish();
            CustomColor.SetToolbarBgColor(this, Resource.Color.partToolbarColor, toolbar);
            // Must follow the toolbar setup so the action bar picks up its title and colours.
            UseOwnToolbar();

            // Hidden until OpenCollect places a fragment in it.
            frame.Visibility = ViewStates.Gone;
            btnSave.Click += (sender, e) => SaveMaterial();
            btnCollect.Click += (sender, e) => OpenCollect("WO");
            btnReturn.Click += (sender, e) => OpenCollect("Return");
        }

        private void UseOwnToolbar()
        {
            // Also called from OnBackPressed, so this screen's toolbar is the action bar again
            // once the fragment is gone.
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
        }

        private void ShowMaterial()
        {
            // Unit and total cost are shown only to users with the show-rates permission; the
            // other fields show regardless.
            bool showRates = QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES);
            txtPartNumber.Text = material.PartNumber ?? material.NSPartNumber;
            // Falls back from the stock part name to the non-stock name, then to the resource
            // name.
            txtPartName.Text = material.PartName ?? material.NSPartName ?? material.ResourceName;
            txtWarehouse.Text = GetString(Resource.String.wo_detail_lbl_warehouse) + " " + material.WarehouseName;
            txtLocation.Text = GetString(Resource.String.wo_detail_lbl_location) + " " + material.LocationName;
            txtUOM.Text = GetString(Resource.String.wo_detail_lbl_uom) + " " + material.UOM;
            txtUnitCost.Text = GetString(Resource.String.wo_detail_lbl_unit_cost) + " $ " + material.UnitCost.GetValueOrDefault().ToString("F");
            txtTotalCost.Text = GetString(Resource.String.wo_lbl_total_cost) + " $ " + material.TotalCost.GetValueOrDefault().ToString("F");
            txtUnitCost.Visibility = txtTotalCost.Visibility = showRates ? ViewStates.Visible : ViewStates.Gone;
            // Both unit boxes start from the saved values, so SaveMaterial can compare typed units
            // with material.Units.
            etEstimatedUnits.Text = WOFormHelper.FormatNumber(material.EstimatedUnits);
            etActualUnits.Text = WOFormHelper.FormatNumber(material.Units);
            etComments.Text = material.Comments;
            ShowSerials();

            // Serial numbers are collected only for stock parts that track them.
            bool tracked = material.CollectPartDetail && !material.IsNonStockPart;
            btnCollect.Visibility = tracked ? ViewStates.Visible : ViewStates.Gone;
            // Return is offered only when units have already been issued; with zero saved units
            // there is nothing to give back.
            btnReturn.Visibility = tracked && material.Units.GetValueOrDefault() > 0 ? ViewStates.Visible : ViewStates.Gone;
            bool isSubmitted = material.IsSubmitted.GetValueOrDefault();
            // A submitted line is read-only: all three inputs and Save are disabled together.
            etEstimatedUnits.Enabled = etActualUnits.Enabled = etComments.Enabled = btnSave.Enabled = !isSubmitted;
        }

        private void ShowSerials()
        {
            // Entries collected on this screen take precedence over the saved ones. ToList copies
            // the saved list so it is not shared.
            var details = pendingIssueDetails ?? (material.PartsIssueDetail ?? new List<PartIssueDetailVM>()).ToList();
            // Rows with neither number are skipped. {WarehousePartNo "W1", SerialNo "S9"} shows as
            // "W1 / S9", and a row with only "S9" shows as "S9".
            var lines = details.Where(d => !string.IsNullOrWhiteSpace(d.SerialNo) || !string.IsNullOrWhiteSpace(d.WarehousePartNo))
                .Select(d => string.Join(" / ", new[] { d.WarehousePartNo, d.SerialNo }.Where(s => !string.IsNullOrWhiteSpace(s)))).ToList();
            // With no usable rows, a placeholder message is shown instead of an empty box.
            txtSerials.Text = lines.Any() ? string.Join("\n", lines) : GetString(Resource.String.wo_detail_no_serials);
        }

        /// <summary>
        /// "WO" collects numbers for the actual units typed on this screen; "Return" chooses the
        /// issued numbers that go back to stock.
        /// </summary>
        private void OpenCollect(string transactionType)
        {
            try
            {
                bool isValid;
                // A return works on the units already issued, while "WO" uses the units typed now.
                // A typed value that does not parse falls to zero through GetValueOrDefault and is
                // rejected below.
                double units = transactionType == "Return"
                    ? material.Units.GetValueOrDefault()
                    : WOFormHelper.ParseDouble(etActualUnits.Text, out isValid).GetValueOrDefault();
                // Zero or negative units would build no rows, so the fragment is not opened.
                if (units <= 0)
                {
                    DialogAlert.Show(this, GetString(Resource.String.wo_detail_msg_actual_units), QuarevikAMCaption.Get("Common", "TitleError").ToLabel("TitleError", "Error"));
                    return;
                }
                // For "WO" the fragment is prefilled with the entries already held; a return
                // starts empty so the user chooses which numbers come back.
                var part = new PartDetailVM
                {
                    PartsDetailID = material.PartsDetailID,
                    PartID = material.ResourceID,
                    PartName = material.PartName,
                    PartNumber = material.PartNumber,
                    WarehouseID = material.WarehouseID,
                    WarehouseName = material.WarehouseName,
                    LocationID = material.LocationID,
                    LocationName = material.LocationName,
                    AvailQty = material.AvailableQty,
                    UOM = material.UOM,
                    CollectPartDetail = material.CollectPartDetail,
                    ActualUnits = units,
                    EstimatedUnits = material.EstimatedUnits.GetValueOrDefault(),
                    IssueDetails = transactionType == "Return" ? new List<PartIssueDetailVM>() : (pendingIssueDetails ?? (material.PartsIssueDetail ?? new List<PartIssueDetailVM>()).ToList())
                };
                // IsModal false tells the fragment it is hosted here. numberOfRows rounds
                // fractional units up, so 2.5 units build 3 rows.
                var details = new CollectedPartDetails
                {
                    Title = string.IsNullOrEmpty(material.PartNumber) ? material.PartName : material.PartNumber + " - " + material.PartName,
                    IsModal = false,
                    PartDetails = part,
                    PartID = material.ResourceID,
                    PartsDetailID = material.PartsDetailID,
                    TransactionType = transactionType,
                    WOID = material.WOID,
                    numberOfRows = (int)Math.Ceiling(units)
                };
                var args = new Bundle();
                args.PutString("collectedParts", JsonConvert.SerializeObject(details));
                collectFragment = new CollectPartsDetailFragment { Arguments = args };
                // The part is handed over both in the JSON arguments and directly on the fragment.
                collectFragment.PartDetails = part;
                collectType = transactionType;
                // The detail layout is hidden while the fragment fills the frame, and
                // OnBackPressed reverses both.
                llDetail.Visibility = ViewStates.Gone;
                frame.Visibility = ViewStates.Visible;
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.detailViewFrame, collectFragment, "CollectPartsDetailFragment").Commit();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The fragment closes through OnBackPressed both after Done and from its arrow. Entries
        /// that pass the fragment's own checks (no repeated serial, no empty row) are taken; others
        /// are dropped.
        /// </summary>
        public override void OnBackPressed()
        {
            // With no fragment open, Back leaves the screen as usual.
            if (collectFragment == null)
            {
                base.OnBackPressed();
                return;
            }
            List<PartIssueDetailVM> entries = null;
            try
            {
                // A failure while reading the fragment's entries counts as no entries, so the
                // fragment still closes.
                entries = collectFragment.GenerateIssueDetails();
            }
            catch (Exception)
            {
                entries = null;
            }
            // Entries count only when at least one exists and none is entirely blank. For example,
            // three rows with one left empty discard all three.
            bool complete = entries != null && entries.Any() && !entries.Any(s => string.IsNullOrWhiteSpace(s.SerialNo) && string.IsNullOrWhiteSpace(s.WarehousePartNo));
            // The type is copied before the fields are cleared because the branch below still
            // needs it.
            string type = collectType;
            // The fragment is removed and the detail restored whether or not the entries are kept.
            SupportFragmentManager.BeginTransaction().Remove(collectFragment).Commit();
            collectFragment = null;
            collectType = null;
            frame.Visibility = ViewStates.Gone;
            llDetail.Visibility = ViewStates.Visible;
            UseOwnToolbar();
            if (!complete) return;

            if (type == "Return")
            {
                // A return still needs confirmation; cancelling it drops the chosen numbers, and
                // the fragment has to be reopened.
                ConfirmReturn(entries);
            }
            else
            {
                // Kept only in memory until Save; leaving the screen without saving loses them.
                pendingIssueDetails = entries;
                ShowSerials();
            }
        }

        private void ConfirmReturn(List<PartIssueDetailVM> entries)
        {
            // The confirm action runs the server return; the cancel action does nothing.
            DialogAlert.ShowConfirmation(this, GetString(Resource.String.wo_detail_msg_return), GetString(Resource.String.wo_detail_btn_return),
                async () => await ReturnPartsAsync(entries),
                () => { });
        }

        /// <summary>
        /// Returning the chosen numbers removes the line; the numbers go back to stock.
        /// </summary>
        private async Task ReturnPartsAsync(List<PartIssueDetailVM> entries)
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // Each chosen row becomes one serial for the return, tagged with the line's part
                // id.
                var serials = entries.Select(d => new CollectPartDTO
                {
                    SerialNumber = d.SerialNo,
                    WarehousePartNumber = d.WarehousePartNo,
                    PartID = material.ResourceID
                }).ToList();
                // The whole line is deleted on the server, and the response carries the updated
                // work order.
                WorkOrderVM result = await workOrderService.DeleteMaterialResource(material.WOID, material.WOResourceID, serials);
                ProgressBarLoader.Dismiss(progress);
                // FinishWith decides between an error dialog and closing with the result.
                FinishWith(result, "Delete");
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SaveMaterial()
        {
            try
            {
                bool estimateValid, actualValid;
                // Each value gets its own validity flag, so both problems can be reported
                // together.
                double? estimate = WOFormHelper.ParseDouble(etEstimatedUnits.Text, out estimateValid);
                double? actual = WOFormHelper.ParseDouble(etActualUnits.Text, out actualValid);
                var messages = new List<string>();
                // A null value that parsed as valid passes this check, because a lifted comparison
                // with null is false.
                if (!estimateValid || estimate < 0)
                    messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_part_lbl_estimated_units));
                if (!actualValid || actual < 0)
                    messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_part_lbl_actual_units));
                // Only an increase draws on stock. Saved 2 and typed 5 gives added 3, which fails
                // when only 2 are available.
                double added = actual.GetValueOrDefault() - material.Units.GetValueOrDefault();
                if (actualValid && added > 0 && added > material.AvailableQty)
                    messages.Add(GetString(Resource.String.wo_part_msg_available) + " " + material.AvailableQty.ToString("N2"));
                // A tracked stock part needs a collected entry for every unit of the new total.
                // Raising units from 2 to 5 needs at least ceil(5) = 5 entries already collected;
                // with none collected the count is 0 and the save is refused.
                if (actualValid && material.CollectPartDetail && !material.IsNonStockPart && actual.GetValueOrDefault() > material.Units.GetValueOrDefault())
                {
                    int filled = (pendingIssueDetails ?? new List<PartIssueDetailVM>()).Count;
                    if (filled < (int)Math.Ceiling(actual.GetValueOrDefault()))
                        messages.Add(GetString(Resource.String.wo_part_msg_serials));
                }
                // All collected messages are shown in one dialog, and nothing is sent.
                if (messages.Any())
                {
                    DialogAlert.ShowErrorMessages(this, messages, () => { });
                    return;
                }
                // Started without awaiting, so SaveMaterial returns at once while the save
                // continues.
                SaveMaterialAsync(estimate, actual, added);
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async void SaveMaterialAsync(double? estimate, double? actual, double added)
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                bool unitsChanged = actual.GetValueOrDefault() != material.Units.GetValueOrDefault();
                // Revaluation is checked only when units rise on a stock part. A decrease or an
                // unchanged count goes straight to the update.
                if (unitsChanged && added > 0 && !material.IsNonStockPart)
                {
                    bool revalue = await workOrderService.CheckAutoRevaluateInventory(material.WOID, material.ResourceID, material.WarehouseID, material.LocationID, added);
                    if (revalue)
                    {
                        // The loader is dismissed before the prompt so it does not cover the
                        // dialog. Declining leaves the line unsaved and the screen open.
                        ProgressBarLoader.Dismiss(progress);
                        DialogAlert.ShowConfirmation(this, GetString(Resource.String.wo_detail_msg_revalue), GetString(Resource.String.wo_detail_title_part),
                            async () => await UpdateMaterialAsync(estimate, actual, unitsChanged),
                            () => { });
                        return;
                    }
                }
                // Dismissed here because UpdateMaterialAsync shows its own loader.
                ProgressBarLoader.Dismiss(progress);
                await UpdateMaterialAsync(estimate, actual, unitsChanged);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The estimate and comments go through the basic-info call; changed actual units go
        /// through the actual-units call, with the collected numbers.
        /// </summary>
        private async Task UpdateMaterialAsync(double? estimate, double? actual, bool unitsChanged)
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // The JSON round trip gives a separate copy, so a failed call leaves material and
                // the shown values as they were.
                var line = JsonConvert.DeserializeObject<MaterialResourceVM>(JsonConvert.SerializeObject(material));
                line.EstimatedUnits = estimate;
                line.Comments = etComments.Text;
                WorkOrderVM result = null;
                // Blank and null comments count as equal, so clearing an empty box is not a
                // change.
                bool basicChanged = estimate != material.EstimatedUnits || (etComments.Text ?? string.Empty) != (material.Comments ?? string.Empty);
                // When nothing changed the basic call still runs, so Save always makes at least
                // one server call.
                if (basicChanged || !unitsChanged)
                {
                    result = await workOrderService.UpdateMaterialResource(line.WOResourceID, line);
                }
                // When both parts changed, the two calls run in order and the units call's result
                // is the one returned.
                if (unitsChanged)
                {
                    line.Units = actual;
                    // The total is recomputed from the unit cost, for example 12.5 × 3 = 37.5, and
                    // left null when either value is missing.
                    line.TotalCost = line.UnitCost.HasValue && actual.HasValue ? (double?)Math.Round(line.UnitCost.Value * actual.Value, 2) : null;
                    if (pendingIssueDetails != null)
                        line.PartsIssueDetail = pendingIssueDetails;
                    // Collected numbers beyond the new count no longer apply.
                    int rows = (int)Math.Ceiling(actual.GetValueOrDefault());
                    if (line.PartsIssueDetail != null && line.PartsIssueDetail.Count > rows)
                        line.PartsIssueDetail = line.PartsIssueDetail.Take(rows).ToList();
                    result = await workOrderService.UpdateMaterialResourceUnits(line.WOResourceID, line);
                }
                ProgressBarLoader.Dismiss(progress);
                // Only the last call's result is checked here.
                FinishWith(result, "Update");
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void FinishWith(WorkOrderVM result, string action)
        {
            // A null result or an error message keeps the screen open with an error, so the user
            // can retry.
            if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
            {
                // The server's message is preferred, and the caption text is used only when there
                // is none.
                DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                return;
            }
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success(action, "Part"), ToastLength.Short).Show();
            Intent intent = new Intent(this, typeof(MainActivity));
            // The updated order goes back as JSON under "model" with Result.Ok, for the caller to
            // read.
            intent.PutExtra("model", JsonConvert.SerializeObject(result));
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
