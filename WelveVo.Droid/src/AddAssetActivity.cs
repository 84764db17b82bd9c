/*
 * Keeps the whole asset in one AssetVM field: OnCreate reads the bundle, fills defaults and may
 * fetch a number, ShowAsset copies the model into the fields, and ReadForm copies the editable
 * fields back. ReadForm runs before every redraw that follows a picker result and before saving,
 * because ShowAsset and ShowAddress overwrite every field they fill and typed text would otherwise
 * be lost. The tree and address pickers answer through OnActivityResult, told apart by the three
 * request codes. The scanner writes into the scan code field, and the date picker writes into the
 * model and the field. SaveAsync validates, checks the scan code, picks one of three service calls
 * and finishes with the saved asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Services;
using ZXing.Mobile;

namespace WelveVo.Droid
{
    /// <summary>
    /// Creates an asset (asset tree and list +, the map's "add asset"), a child asset (asset
    /// detail `menu_child_asset`) or edits one (asset info edit), all with request 210. The
    /// bundle "data" holds "addNew", "addNewChild", "showUpdateAddressCells" and "model" (an
    /// AssetVM as JSON, prefilled by the caller: a child's parent and category, the map feature's
    /// layer and unique value). The class and the location come from AIAttachLocationClassActivity,
    /// the address from AddressPickerActivity; a new asset's number is GetNextNumber of its class,
    /// and the scan code (typed or scanned) must pass CheckIfScanCodeExists. Save calls
    /// CreateAsset, CreateChildAsset (which answers with the parent) or UpdateAsset, and returns
    /// the answer as JSON under "Assetmodel" with Result.Ok.
    /// </summary>
    [Activity(Label = "AddAssetActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class AddAssetActivity : AppCompatActivity
    {
        /// <summary>
        /// Request codes of the activities this form starts. OnActivityResult switches on them, so
        /// they must stay distinct. The class and location codes share one case, and the picker's
        /// "type" extra decides between them.
        /// </summary>
        const int RequestClass = 201;
        const int RequestLocation = 202;
        const int RequestMasterAddress = 203;

        AssetInventoryService assetInventoryService;
        LookupService lookupService;
        /// <summary>
        /// The model the form is drawn from and saved from. It is never null after OnCreate
        /// replaces a missing model with an empty one.
        /// </summary>
        AssetVM asset;
        /// <summary>
        /// The last numbering format fetched. It is null when none was fetched or the fetch failed,
        /// and then the number field stays editable.
        /// </summary>
        AutoNumberFormatVM autoNumber;
        /// <summary>
        /// showAddress starts true, so the address section shows when the intent carries no bundle.
        /// </summary>
        bool addNew, addNewChild, showAddress = true;
        ProgressDialog progress;
        MobileBarcodeScanner scanner;

        EditText edtClass, edtCategory, edtNumber, edtName, edtSecondaryName, edtInstallDate, edtScanCode, edtAddress1, edtCity, edtZip;
        CheckBox chkActive;

        public AddAssetActivity()
        {
            assetInventoryService = AssetInventoryService.Instance;
            lookupService = LookupService.Instance;
        }

        /// <summary>
        /// async void: the number fetch is awaited after InitViews, so the views exist but are only
        /// filled by ShowAsset once the number has arrived or failed. Any exception is shown in a
        /// dialog and the screen stays open.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_add_asset);
                Bundle data = Intent.GetBundleExtra("data");
                if (data != null)
                {
                    addNew = data.GetBoolean("addNew", false);
                    addNewChild = data.GetBoolean("addNewChild", false);
                    showAddress = data.GetBoolean("showUpdateAddressCells", true);
                    if (!string.IsNullOrEmpty(data.GetString("model")))
                    {
                        asset = JsonConvert.DeserializeObject<AssetVM>(data.GetString("model"));
                    }
                }
                asset = asset ?? new AssetVM();
                // Without the flags, an asset with no id can only be a new one.
                addNew = addNew || asset.AssetID == 0;
                // Address and AttributeZones are made non-null here, so ShowAddress and ReadForm
                // can use asset.Address without null checks.
                asset.Address = asset.Address ?? new AddressVM();
                asset.AttributeZones = asset.AttributeZones ?? new List<ClassAttributeZoneVM>();
                // A child takes precedence over add, and add over edit. For example, a bundle with
                // addNewChild true shows the child title even though addNew is also true.
                string title = addNewChild
                    ? RecordScreenHelper.Caption(this, "AssetInventory", "TitleAddChildAsset", Resource.String.rec_title_new_child_asset)
                    : addNew ? RecordScreenHelper.Caption(this, "AssetInventory", "TitleAddAsset", Resource.String.rec_title_new_asset)
                             : RecordScreenHelper.Caption(this, "AssetInventory", "TitleEditAsset", Resource.String.rec_title_edit_asset);
                RecordScreenHelper.SetToolbar(this, Resource.Id.addAssetToolbar, title);
                InitViews();
                if (addNew)
                {
                    asset.IsActive = true;
                    RecordScreenHelper.ApplyDefaults(asset.Address);
                    // A number is fetched only when the caller prefilled a class and gave no
                    // number. Otherwise it is fetched after a class is picked.
                    if (asset.ClassID > 0 && string.IsNullOrEmpty(asset.AssetNumber))
                    {
                        // Held in the field so that the catch below can dismiss it if FetchNumber
                        // or ShowAsset throws.
                        progress = ProgressBarLoader.show(this, "Please wait...");
                        await FetchNumber(asset.ClassID);
                        ProgressBarLoader.Dismiss(progress);
                    }
                }
                ShowAsset();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Must run before ShowAsset, which writes into these fields. It also hides the address
        /// section when showAddress is false and wires every button.
        /// </summary>
        private void InitViews()
        {
            edtClass = FindViewById<EditText>(Resource.Id.edtAssetClass);
            edtCategory = FindViewById<EditText>(Resource.Id.edtAssetCategory);
            edtNumber = FindViewById<EditText>(Resource.Id.edtAssetNumber);
            edtName = FindViewById<EditText>(Resource.Id.edtAssetName);
            edtSecondaryName = FindViewById<EditText>(Resource.Id.edtAssetSecondaryName);
            edtInstallDate = FindViewById<EditText>(Resource.Id.edtAssetInstallDate);
            edtScanCode = FindViewById<EditText>(Resource.Id.edtAssetScanCode);
            chkActive = FindViewById<CheckBox>(Resource.Id.chkAssetActive);
            edtAddress1 = FindViewById<EditText>(Resource.Id.edtAssetAddress1);
            edtCity = FindViewById<EditText>(Resource.Id.edtAssetCity);
            edtZip = FindViewById<EditText>(Resource.Id.edtAssetZip);
            FindViewById<LinearLayout>(Resource.Id.layoutAssetAddress).Visibility = showAddress ? ViewStates.Visible : ViewStates.Gone;

            // Class, location and date are picked, never typed.
            edtClass.Focusable = edtCategory.Focusable = edtInstallDate.Focusable = false;
            // A null input type keeps the keyboard from opening when the date field is tapped.
            edtInstallDate.InputType = Android.Text.InputTypes.Null;
            edtClass.Click += (sender, e) => OpenTreePicker("Class", RequestClass);
            edtCategory.Click += (sender, e) => OpenTreePicker("Location", RequestLocation);
            edtInstallDate.Click += (sender, e) =>
            {
                // The date goes straight into the model, because ReadForm never reads the install
                // date field; its text is only for display.
                DatePickerHelper picker = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    asset.InstallDate = time;
                    edtInstallDate.Text = RecordScreenHelper.FormatDate(time);
                }, false);
                picker.Show(SupportFragmentManager, null);
            };
            FindViewById<Button>(Resource.Id.btnAssetScan).Click += async (sender, e) =>
            {
                try
                {
                    // The scanner is initialized and created anew on each tap.
                    MobileBarcodeScanner.Initialize(Application);
                    scanner = new MobileBarcodeScanner();
                    scanner.UseCustomOverlay = false;
                    var result = await scanner.Scan(new MobileBarcodeScanningOptions() { AutoRotate = true });
                    // A cancelled scan returns null and leaves the code as it was.
                    if (result != null && !string.IsNullOrEmpty(result.Text))
                    {
                        // Only the field is set. ReadForm moves the code into ScanCodeNo when
                        // saving or when a picker returns.
                        edtScanCode.Text = result.Text;
                    }
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            FindViewById<Button>(Resource.Id.btnAssetPickAddress).Click += (sender, e) =>
            {
                try
                {
                    // The chosen address comes back under RequestMasterAddress as "masterAddress"
                    // JSON.
                    Intent intent = new Intent(this, typeof(AddressPickerActivity));
                    intent.PutExtra("entity", "AssetInventory");
                    StartActivityForResult(intent, RequestMasterAddress);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            // The progress dialog is dismissed here too, because SaveAsync can throw between
            // showing and dismissing it.
            FindViewById<Button>(Resource.Id.btnSaveAsset).Click += async (sender, e) =>
            {
                try
                {
                    await SaveAsync();
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        /// <summary>
        /// One activity serves both lookups: "selectedtextfield" chooses the tree, and the request
        /// code routes the answer back.
        /// </summary>
        private void OpenTreePicker(string lookup, int requestCode)
        {
            try
            {
                Bundle bundle = new Bundle();
                bundle.PutString("selectedtextfield", lookup);
                // 0 opens the top level of classes.
                bundle.PutInt("classId", 0);
                Intent intent = new Intent(this, typeof(AIAttachLocationClassActivity));
                intent.PutExtra("data", bundle);
                StartActivityForResult(intent, requestCode);
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// The next number in the class's series. A number that cannot be fetched is reported and
        /// typed instead.
        /// </summary>
        private async Task FetchNumber(int classId)
        {
            try
            {
                autoNumber = await assetInventoryService.GetNextNumber(classId);
                // The fetched number is applied only when the format auto-generates or is locked.
                // A format with neither leaves the current number for the user to type, but is
                // still kept, so the field stays editable.
                if (autoNumber != null && (autoNumber.AutoGenerate || autoNumber.IsLocked))
                {
                    asset.AssetNumber = autoNumber.NextID;
                }
            }
            catch (Exception ex)
            {
                // Reset so that a locked format fetched for an earlier class no longer disables
                // the number field.
                autoNumber = null;
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Overwrites every field from the model, so callers run ReadForm first whenever the user
        /// may have typed.
        /// </summary>
        private void ShowAsset()
        {
            edtClass.Text = asset.AMClass;
            edtCategory.Text = asset.Category;
            edtNumber.Text = asset.AssetNumber;
            // A locked number format leaves the number as the server gives it.
            edtNumber.Enabled = autoNumber == null || !autoNumber.IsLocked;
            edtName.Text = asset.AssetName;
            edtSecondaryName.Text = asset.SecondaryName;
            edtInstallDate.Text = RecordScreenHelper.FormatDate(asset.InstallDate);
            edtScanCode.Text = asset.ScanCodeNo;
            chkActive.Checked = asset.IsActive;
            ShowAddress();
        }

        private void ShowAddress()
        {
            // An address held only as AddressText, with Address1 empty, is shown in the street
            // field.
            edtAddress1.Text = string.IsNullOrEmpty(asset.Address.Address1) ? asset.Address.AddressText : asset.Address.Address1;
            edtCity.Text = asset.Address.City;
            edtZip.Text = asset.Address.Zip;
        }

        /// <summary>
        /// Copies only the typed fields. Class, location and install date are already in the model,
        /// set by their pickers.
        /// </summary>
        private void ReadForm()
        {
            asset.AssetNumber = edtNumber.Text?.Trim();
            asset.AssetName = edtName.Text?.Trim();
            asset.SecondaryName = edtSecondaryName.Text?.Trim();
            // A blank code is stored as null, so SaveAsync skips the existence check and no code
            // is sent.
            asset.ScanCodeNo = string.IsNullOrWhiteSpace(edtScanCode.Text) ? null : edtScanCode.Text.Trim();
            asset.IsActive = chkActive.Checked;
            // A hidden address section is not read back, so the model keeps the address the caller
            // sent.
            if (showAddress)
            {
                string street = edtAddress1.Text?.Trim();
                // Once the street text differs from Address1, AddressText is cleared so it cannot
                // reappear in the street field. For example, with Address1 empty and the field
                // showing AddressText, a changed street becomes Address1 and AddressText becomes
                // null.
                if (street != asset.Address.Address1)
                {
                    asset.Address.AddressText = null;
                }
                asset.Address.Address1 = street;
                asset.Address.City = edtCity.Text?.Trim();
                asset.Address.Zip = edtZip.Text?.Trim();
            }
        }

        /// <summary>
        /// Checks the model after ReadForm. An id of 0 or less means nothing was picked. All
        /// messages are gathered and shown together.
        /// </summary>
        private List<string> Validate()
        {
            var errors = new List<string>();
            if (asset.ClassID <= 0)
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_class)));
            if (asset.CategoryID <= 0)
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_category)));
            if (string.IsNullOrEmpty(asset.AssetNumber))
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_asset_number)));
            if (string.IsNullOrEmpty(asset.AssetName))
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_asset_name)));
            return errors;
        }

        /// <summary>
        /// Order: read, validate, check the scan code, save, then return the result. Each failure
        /// returns early and leaves the form open with its values.
        /// </summary>
        private async Task SaveAsync()
        {
            ReadForm();
            var errors = Validate();
            if (errors.Any())
            {
                DialogAlert.ShowErrorMessages(this, errors, () => { });
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            // Offline the server cannot be asked; the code is checked again when the queue syncs.
            if (!string.IsNullOrEmpty(asset.ScanCodeNo) && !Config.IS_OFFLINE
                && await assetInventoryService.CheckIfScanCodeExists(asset.ScanCodeNo, asset.AssetID))
            {
                ProgressBarLoader.Dismiss(progress);
                DialogAlert.ShowErrorMessages(this, new List<string> { GetString(Resource.String.rec_msg_scan_code_exists).Replace("{0}", asset.ScanCodeNo) }, () => { });
                return;
            }
            AssetVM saved;
            // The child path also needs a parent id; a child without one falls through to the next
            // branch.
            if (addNewChild && asset.ParentAssetID.HasValue)
            {
                saved = await assetInventoryService.CreateChildAsset(asset);
            }
            else if (addNew)
            {
                saved = await assetInventoryService.CreateAsset(asset);
            }
            else
            {
                saved = await assetInventoryService.UpdateAsset(asset);
            }
            ProgressBarLoader.Dismiss(progress);
            // A null answer or one carrying an ErrorMessage stops here, with no result set.
            if (saved == null || !string.IsNullOrEmpty(saved.ErrorMessage))
            {
                DialogAlert.ShowErrorMessages(this, new List<string> { saved != null ? saved.ErrorMessage : QuarevikAMCaption.Get("Common", "MsgNoExist") }, () => { });
                return;
            }
            // The toast follows addNew, so a new child also reports a create.
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success(addNew ? "Create" : "Update", "Asset"), ToastLength.Short).Show();
            Intent result = new Intent();
            // For a child this carries whatever CreateChildAsset returned.
            result.PutExtra("Assetmodel", JsonConvert.SerializeObject(saved));
            SetResult(Result.Ok, result);
            Finish();
        }

        /// <summary>
        /// async void, since a class pick may await a number fetch. Cancelled or empty answers
        /// change nothing.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (resultCode != Result.Ok || data == null)
                {
                    return;
                }
                // Read first, so that the ShowAsset or ShowAddress below keeps what the user
                // typed.
                ReadForm();
                switch (requestCode)
                {
                    case RequestClass:
                    case RequestLocation:
                        var item = string.IsNullOrEmpty(data.GetStringExtra("model")) ? null : JsonConvert.DeserializeObject<TreeVM>(data.GetStringExtra("model"));
                        // A missing item or an id of 0 or less leaves the asset unchanged.
                        if (item == null || item.id <= 0)
                        {
                            return;
                        }
                        // Both request codes share this case; the picker's "type" extra, not the
                        // request code, decides between class and location.
                        if (data.GetStringExtra("type") == "Class")
                        {
                            // Compared before the overwrite, so picking the same class again does
                            // not fetch a new number.
                            bool changed = asset.ClassID != item.id;
                            asset.ClassID = item.id;
                            asset.AMClass = item.text;
                            asset.PMRequired = item.PMRequired;
                            // A new asset is numbered in its class's series.
                            if (addNew && changed)
                            {
                                progress = ProgressBarLoader.show(this, "Please wait...");
                                await FetchNumber(item.id);
                                ProgressBarLoader.Dismiss(progress);
                            }
                        }
                        else
                        {
                            asset.CategoryID = item.id;
                            asset.Category = item.text;
                        }
                        ShowAsset();
                        break;
                    case RequestMasterAddress:
                        // A missing "masterAddress" passes null on to ApplyMasterAddress.
                        var master = string.IsNullOrEmpty(data.GetStringExtra("masterAddress")) ? null : JsonConvert.DeserializeObject<MasterAddressVM>(data.GetStringExtra("masterAddress"));
                        RecordScreenHelper.ApplyMasterAddress(asset.Address, master);
                        ShowAddress();
                        break;
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
