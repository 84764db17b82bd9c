/*
 * Edits one asset line of a work order. OnCreate reads the bundle, replaces a null CustomFields
 * with an empty list and fixes the permission flag. InItViews then fills the form from woAsset and
 * wires the buttons, and SetCustomFields sets up the custom field fragment and its validator.
 * SaveAssetAsync later finds that fragment by its "CustomFields" tag. Saving checks the date,
 * gathers the custom field values and errors from the fragment, writes the form onto a clone of
 * the line and sends it, and the screen finishes only on an answer without an error message.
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
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Edits one asset line of a work order: its completion, completion date, comments and custom
    /// fields, saved with WorkOrderService.UpdateWorkOrderAsset (and MarkWOAssetComplete when it is
    /// newly completed). EsriMapFragment passes a bundle "data" holding "isEditFromGis" and the
    /// line as JSON under "asset", with request 35. Saving answers "workOrder" with the updated
    /// order; "Asset detail" answers "AIDetail" true with the line under "_workOrderAsset", so the
    /// map opens the asset. Both use Result.Ok.
    /// </summary>
    [Activity(Label = "WOEditAssetActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class WOEditAssetActivity : AppCompatActivity
    {
        private WorkOrderService workOrderService;
        /// <summary>
        /// The line as passed in; its IsComplete is compared with the tick box to tell whether a
        /// save newly completes the line.
        /// </summary>
        private WorkOrderAssetVM woAsset;
        private bool isEditFromGis;
        /// <summary>
        /// WorkOrder modify permission, which alone enables Save.
        /// </summary>
        private bool isUserAllowed;
        /// <summary>
        /// Set by SetCustomFields; when false, SaveAssetAsync skips the fragment.
        /// </summary>
        private bool hasUDF;
        /// <summary>
        /// Replaced in SetCustomFields by one holding a rule per custom field, then passed to the
        /// fragment when values are collected.
        /// </summary>
        private CustomFieldValidator customFieldValidator = new CustomFieldValidator();
        private ProgressDialog progress;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private Button btnSave, btnDetail;
        private TextView txtNumber, txtName, txtClass, txtCategory, txtAddress, lblCustomFields;
        private CheckBox chkComplete;
        private EditText etCompletionDate, etComments;
        private FrameLayout customFieldFrame;

        public WOEditAssetActivity()
        {
            workOrderService = WorkOrderService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_wo_edit_asset);

                // A missing bundle or asset JSON throws here and lands in the catch, which only
                // shows the error.
                Bundle data = Intent.GetBundleExtra("data");
                isEditFromGis = data.GetBoolean("isEditFromGis", false);
                woAsset = JsonConvert.DeserializeObject<WorkOrderAssetVM>(data.GetString("asset"));
                // Later code calls Any and ToList on CustomFields, so a null list is replaced
                // first.
                if (woAsset.CustomFields == null) woAsset.CustomFields = new List<CustomFieldVM>();
                isUserAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_MODIFY);

                SetToolBar();
                InItViews();
                SetCustomFields();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.woEditAssetToolbar);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = GetString(Resource.String.wo_asset_title);
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        private void InItViews()
        {
            btnSave = FindViewById<Button>(Resource.Id.btnSaveWOAsset);
            btnDetail = FindViewById<Button>(Resource.Id.btnWOAssetDetail);
            txtNumber = FindViewById<TextView>(Resource.Id.txtWOAssetNumber);
            txtName = FindViewById<TextView>(Resource.Id.txtWOAssetName);
            txtClass = FindViewById<TextView>(Resource.Id.txtWOAssetClass);
            txtCategory = FindViewById<TextView>(Resource.Id.txtWOAssetCategory);
            txtAddress = FindViewById<TextView>(Resource.Id.txtWOAssetAddress);
            lblCustomFields = FindViewById<TextView>(Resource.Id.lblWOAssetCustomFields);
            chkComplete = FindViewById<CheckBox>(Resource.Id.chkWOAssetComplete);
            etCompletionDate = FindViewById<EditText>(Resource.Id.etWOAssetCompletionDate);
            etComments = FindViewById<EditText>(Resource.Id.etWOAssetComments);
            customFieldFrame = FindViewById<FrameLayout>(Resource.Id.woEditAssetCustomFieldFragment);

            txtNumber.Text = woAsset.AssetNumber;
            txtName.Text = woAsset.AssetName;
            txtClass.Text = GetString(Resource.String.wo_asset_lbl_class) + " " + woAsset.AMClass;
            txtCategory.Text = GetString(Resource.String.wo_asset_lbl_category) + " " + woAsset.AMCategory;
            txtAddress.Text = GetString(Resource.String.wo_asset_lbl_address) + " " + (woAsset.Address != null ? woAsset.Address.Address : string.Empty);
            chkComplete.Checked = woAsset.IsComplete.GetValueOrDefault();
            etCompletionDate.Text = WOFormHelper.FormatDate(woAsset.CompletionDate);
            etComments.Text = woAsset.Comments;

            // Ticking complete fills in today's date when none is set.
            chkComplete.CheckedChange += (sender, e) =>
            {
                // Unticking leaves the date text in place; SaveAssetAsync drops the date for an
                // open line instead.
                if (e.IsChecked && string.IsNullOrWhiteSpace(etCompletionDate.Text))
                    etCompletionDate.Text = WOFormHelper.FormatDate(DateTime.Now);
            };
            etCompletionDate.Click += (sender, e) =>
            {
                DatePickerHelper fragment = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    // The picked date is formatted with WOFormHelper.FormatDate, like the initial
                    // value.
                    etCompletionDate.Text = WOFormHelper.FormatDate(time);
                }, false);
                fragment.Show(SupportFragmentManager, null);
            };

            // Without modify permission the button stays visible but disabled.
            btnSave.Enabled = isUserAllowed;
            btnSave.Click += async (sender, e) => await SaveAssetAsync();
            // Opening the asset itself is offered from the map, to users who may view assets.
            btnDetail.Visibility = isEditFromGis && QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW) ? ViewStates.Visible : ViewStates.Gone;
            btnDetail.Click += (sender, e) =>
            {
                // Nothing is saved before this answer, so edits made on the form are not sent.
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("AIDetail", true);
                intent.PutExtra("_workOrderAsset", JsonConvert.SerializeObject(woAsset));
                SetResult(Result.Ok, intent);
                Finish();
            };
        }

        private void SetCustomFields()
        {
            hasUDF = woAsset.CustomFields.Any();
            // The label and the fragment frame show only when the line has custom fields.
            lblCustomFields.Visibility = customFieldFrame.Visibility = hasUDF ? ViewStates.Visible : ViewStates.Gone;
            if (!hasUDF) return;
            customFieldValidator = new CustomFieldValidator();
            foreach (CustomFieldVM cf in woAsset.CustomFields)
            {
                // One validation rule is registered per custom field, on the first data entry's
                // FieldValue.
                customFieldValidator.AddCustomFieldValidations(x => x.CustomFieldData[0].FieldValue, cf);
            }
            Android.Support.V4.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
            // The tag lets SaveAssetAsync find this fragment again; the fragment gets a new list
            // built by ToList.
            ft.Replace(Resource.Id.woEditAssetCustomFieldFragment, new CustomFieldsFragment(woAsset.CustomFields.ToList(), false), "CustomFields");
            ft.Commit();
        }

        private async Task SaveAssetAsync()
        {
            var messages = new List<string>();
            // Both checks run before any dialog, so every problem shows at once; the date is
            // required only when complete is ticked.
            if (!WOFormHelper.IsValidDate(etCompletionDate.Text))
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_asset_lbl_completion_date));
            if (chkComplete.Checked && string.IsNullOrWhiteSpace(etCompletionDate.Text))
                messages.Add(GetString(Resource.String.wo_asset_lbl_completion_date) + " " + GetString(Resource.String.wo_msg_is_required));
            if (messages.Any())
            {
                DialogAlert.ShowErrorMessages(this, messages, () => { });
                return;
            }

            var line = woAsset.Clone();
            if (hasUDF)
            {
                var fragment = SupportFragmentManager.FindFragmentByTag("CustomFields") as CustomFieldsFragment;
                if (fragment != null)
                {
                    // The first entry's Value holds validation errors and its Key the updated
                    // fields; any error stops the save before the progress dialog opens.
                    var updated = fragment.GetUpdatedCustomFields(customFieldValidator);
                    if (updated.Any())
                    {
                        if (updated.First().Value.Any())
                        {
                            DialogAlert.ShowErrorMessages(this, updated.First().Value.Select(s => s.ErrorMessage).ToList(), () => { });
                            return;
                        }
                        // Without a fragment or with an empty answer, line keeps the CustomFields
                        // it got from Clone.
                        line.CustomFields = updated.First().Key;
                    }
                }
            }

            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // Only a change from open to complete counts. Saving an already complete line
                // again, or unticking it, skips MarkWOAssetComplete.
                bool newlyComplete = chkComplete.Checked && !woAsset.IsComplete.GetValueOrDefault();
                line.IsComplete = chkComplete.Checked;
                // An open line has no completion date.
                line.CompletionDate = chkComplete.Checked ? WOFormHelper.ParseDate(etCompletionDate.Text) : null;
                line.Comments = etComments.Text;

                WorkOrderVM result = await workOrderService.UpdateWorkOrderAsset(line);
                // The completion call runs only after a successful update, and its answer replaces
                // the update's answer.
                if (result != null && string.IsNullOrEmpty(result.ErrorMessage) && newlyComplete)
                {
                    // Completing goes through its own call, which also updates the order's
                    // progress.
                    result = await workOrderService.MarkWOAssetComplete(line.WOID, line.WOAssetID);
                }
                ProgressBarLoader.Dismiss(progress);
                // An error from either call keeps the screen open with the form as typed.
                if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
                {
                    DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                    return;
                }
                // The screen finishes only here, so the caller gets a result only after a
                // successful save.
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.PutExtra("workOrder", JsonConvert.SerializeObject(result));
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                // An exception from either service call shows its message and keeps the form as
                // typed.
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
