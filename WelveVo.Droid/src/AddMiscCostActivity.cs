/*
 * Shows a form for one miscellaneous cost line of a work order and saves it through
 * WorkOrderService. OnCreate reads the line from the intent bundle and decides add versus edit
 * from its id. It copies the line's asset into assetID and assetName, then runs SetToolBar,
 * InItViews and LoadAssetsAsync in that order, because each later step uses fields or views the
 * earlier ones set. LoadAssetsAsync fetches the order to fill the asset spinner while isBinding
 * keeps the spinner's handler quiet. SaveMiscCostAsync validates the fields and writes the form
 * onto a clone of the line. On success it hands the service's returned order back to the caller
 * and finishes.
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
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Adds or edits a miscellaneous cost line of a work order. WOMiscellaneousFragment passes a
    /// bundle "MiscCostAddBundle" holding the line as JSON under "MiscCostAdd"; MiscCostID 0 is a
    /// new line and EntityID is the order. The saved order goes back under "model" with Result.Ok,
    /// which the WO detail screen reads.
    /// </summary>
    [Activity(Label = "AddMiscCostActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class AddMiscCostActivity : AppCompatActivity
    {
        /// <summary>
        /// Shared instance set in the constructor; both the asset fetch and the save go through it.
        /// </summary>
        private WorkOrderService workOrderService;
        /// <summary>
        /// Line read from the intent; the save starts from miscCost.Clone() and overwrites only the
        /// fields the form edits.
        /// </summary>
        private MiscCostVM miscCost;
        /// <summary>
        /// True when MiscCostID is 0; it picks the toolbar title, the default date and units, and
        /// Create versus Update.
        /// </summary>
        private bool isAddNew;
        /// <summary>
        /// Starts true so that selection events fired while the asset spinner is being filled
        /// cannot overwrite assetID and assetName; LoadAssetsAsync clears it through Post.
        /// </summary>
        private bool isBinding = true;
        /// <summary>
        /// Chosen asset; it starts as the line's own asset and changes only in the spinner handler
        /// once binding is done.
        /// </summary>
        private int? assetID;
        private string assetName;
        /// <summary>
        /// Rows currently bound to the asset spinner; RowAt maps a selected position back to one of
        /// them.
        /// </summary>
        private List<LookupVM> assetRows;
        private ProgressDialog progress;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private Button btnSave;
        private EditText etDescription, etDate, etUnits, etUnitCost, etComments;
        private Spinner spnAsset;
        private TextView txtTotalCost;

        public AddMiscCostActivity()
        {
            workOrderService = WorkOrderService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_add_misccost);

                // If the bundle or its "MiscCostAdd" string is missing, an exception is raised
                // here and the catch shows it in the error dialog.
                Bundle bundle = Intent.GetBundleExtra("MiscCostAddBundle");
                miscCost = JsonConvert.DeserializeObject<MiscCostVM>(bundle.GetString("MiscCostAdd"));
                isAddNew = miscCost.MiscCostID == 0;
                assetID = miscCost.AssetID;
                assetName = miscCost.AssetName;

                // InItViews fills the form from miscCost and isAddNew, and LoadAssetsAsync binds
                // the spnAsset that InItViews found. LoadAssetsAsync is async void, so OnCreate
                // returns before the assets arrive, and its errors are handled inside it rather
                // than by this catch.
                SetToolBar();
                InItViews();
                LoadAssetsAsync();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.addMiscCostToolbar);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = isAddNew ? GetString(Resource.String.wo_misc_title_new) : GetString(Resource.String.wo_misc_title_edit);
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // Closing here sets no result, so the caller gets Android's default cancelled result
            // and no "model" extra.
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        private void InItViews()
        {
            btnSave = FindViewById<Button>(Resource.Id.btnSaveMiscCost);
            etDescription = FindViewById<EditText>(Resource.Id.etMiscDescription);
            etDate = FindViewById<EditText>(Resource.Id.etMiscPurchaseDate);
            etUnits = FindViewById<EditText>(Resource.Id.etMiscUnits);
            etUnitCost = FindViewById<EditText>(Resource.Id.etMiscUnitCost);
            etComments = FindViewById<EditText>(Resource.Id.etMiscComments);
            spnAsset = FindViewById<Spinner>(Resource.Id.ddlMiscAsset);
            txtTotalCost = FindViewById<TextView>(Resource.Id.txtMiscTotalCost);
            TextView lblAsset = FindViewById<TextView>(Resource.Id.lblMiscAsset);
            // The layout's own label text is passed as the fallback argument for the "AssetID"
            // caption of the WorkOrder entity.
            lblAsset.Text = WOFormHelper.Caption(LookupService.Instance.FetchEntityCaptions("WorkOrder"), "AssetID", lblAsset.Text);

            etDescription.Text = miscCost.Description;
            // A new line without a date shows today's date; an edited line without a date passes
            // null instead.
            etDate.Text = WOFormHelper.FormatDate(miscCost.PurchaseDate ?? (isAddNew ? (DateTime?)DateTime.Now : null));
            // Units default to 1 only for a new line: a new line with no units shows
            // FormatNumber(1), while an edited line keeps null.
            etUnits.Text = WOFormHelper.FormatNumber(miscCost.MiscUnits ?? (isAddNew ? (double?)1 : null));
            etUnitCost.Text = WOFormHelper.FormatNumber(miscCost.MiscUnitCost);
            etComments.Text = miscCost.Comments;
            // Runs once so the total matches the loaded values before any typing.
            WOFormHelper.ShowTotalCost(etUnits, etUnitCost, txtTotalCost);

            etDate.Click += (sender, e) =>
            {
                DatePickerHelper fragment = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    etDate.Text = WOFormHelper.FormatDate(time);
                }, false);
                fragment.Show(SupportFragmentManager, null);
            };
            // Both fields re-run ShowTotalCost on each text change, so the total follows an edit
            // to either one.
            etUnits.TextChanged += (sender, e) => WOFormHelper.ShowTotalCost(etUnits, etUnitCost, txtTotalCost);
            etUnitCost.TextChanged += (sender, e) => WOFormHelper.ShowTotalCost(etUnits, etUnitCost, txtTotalCost);
            spnAsset.ItemSelected += (sender, e) =>
            {
                // Skips selections raised while LoadAssetsAsync binds the spinner, which would
                // otherwise replace the line's asset.
                if (isBinding) return;
                var row = WOFormHelper.RowAt(assetRows, e.Position);
                // A position with no row clears the asset to null.
                assetID = row != null ? (int?)row.Id : null;
                assetName = row?.Text;
            };
            btnSave.Click += async (sender, e) => await SaveMiscCostAsync();
        }

        /// <summary>
        /// A cost can be charged to one of the order's assets, so the order is read for its asset
        /// list.
        /// </summary>
        private async void LoadAssetsAsync()
        {
            // The dialog is dismissed in both the success and the failure branch.
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                isBinding = true;
                // EntityID from the bundle is the id of the order being fetched.
                var workOrder = await workOrderService.GetWorkOrder(miscCost.EntityID, false);
                // A missing order or a missing asset list becomes an empty list instead of null.
                var assets = (workOrder?.WorkOrderAssets ?? new List<WorkOrderAssetVM>())
                    .Select(a => new LookupVM { Id = a.AssetID, Text = a.AssetName })
                    .ToList();
                // Keeps the line's current asset selectable when the order no longer lists it. For
                // example, a line on asset 42 whose order lists 3 other assets gets 4 rows, with
                // 42 first.
                if (assetID.HasValue && !assets.Any(a => a.Id == assetID.Value))
                {
                    assets.Insert(0, new LookupVM { Id = assetID.Value, Text = assetName });
                }
                // The selector matches the row whose Id equals assetID; when assetID is null no
                // int Id compares equal, so no row matches.
                assetRows = WOFormHelper.BindPicker(this, spnAsset, assets, r => r.Id == assetID);
                // Post clears the flag only after messages already queued on the view, so
                // selection events from this binding still see isBinding as true.
                spnAsset.Post(() => isBinding = false);
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                // On failure the spinner is still bound, to an empty list, and the flag is cleared
                // the same way, so the rest of the form stays usable.
                assetRows = WOFormHelper.BindPicker(this, spnAsset, new List<LookupVM>(), null);
                spnAsset.Post(() => isBinding = false);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private async Task SaveMiscCostAsync()
        {
            // Every field error is gathered and shown together, and nothing is saved while any
            // exists.
            var messages = new List<string>();
            bool unitsValid, costValid;
            // The value and the parse flag are kept apart so that text that does not parse can be
            // told apart from a null value.
            double? units = WOFormHelper.ParseDouble(etUnits.Text, out unitsValid);
            double? unitCost = WOFormHelper.ParseDouble(etUnitCost.Text, out costValid);
            if (string.IsNullOrWhiteSpace(etDescription.Text))
                messages.Add(GetString(Resource.String.wo_misc_lbl_description) + " " + GetString(Resource.String.wo_msg_is_required));
            if (!WOFormHelper.IsValidDate(etDate.Text))
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_misc_lbl_date));
            // Units must parse and be above zero, so "0" fails. Unit cost at the next check may be
            // 0 but not negative.
            if (!unitsValid || !units.HasValue || units.Value <= 0)
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_misc_lbl_units));
            if (!costValid || !unitCost.HasValue || unitCost.Value < 0)
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_misc_lbl_unit_cost));
            if (messages.Any())
            {
                DialogAlert.ShowErrorMessages(this, messages, () => { });
                return;
            }

            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // Form values are written onto miscCost.Clone() rather than onto miscCost itself.
                var line = miscCost.Clone();
                line.Description = etDescription.Text.Trim();
                line.PurchaseDate = WOFormHelper.ParseDate(etDate.Text);
                line.AssetID = assetID;
                line.AssetName = assetName;
                line.MiscUnits = units;
                line.MiscUnitCost = unitCost;
                // units and unitCost have values here because validation passed. For example, 7 ×
                // 1.111 = 7.777 is rounded to 7.78.
                line.MiscTotalCost = Math.Round(units.Value * unitCost.Value, 2);
                line.Comments = etComments.Text;

                // isAddNew chooses between Create and Update, and both return a WorkOrderVM.
                WorkOrderVM result = isAddNew
                    ? await workOrderService.CreateWOMiscCost(line)
                    : await workOrderService.UpdateWOMiscCost(line);
                ProgressBarLoader.Dismiss(progress);
                // A null result or a non-empty ErrorMessage counts as a failure; the form stays
                // open so the user can try again.
                if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
                {
                    // The server's message is shown when there is one; otherwise the "MsgNoExist"
                    // caption is used, with a string resource as its fallback.
                    DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success(isAddNew ? "Create" : "Update", "Misc cost"), ToastLength.Short).Show();
                // This intent only carries the result extra back to the starting screen through
                // SetResult.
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
