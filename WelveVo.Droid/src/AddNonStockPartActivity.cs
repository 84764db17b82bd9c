/*
 * Collects a new non-stock part and saves it through WarehouseInventoryService. OnCreate wires the
 * toolbar, finds the views, starts SetEntityCaptionsAsync without waiting for it and registers the
 * validation rules. That async step prefills the part number from the server, sets the labels and
 * the vendor picker, and makes the category field open AddCategoryActivity, whose JSON result
 * OnActivityResult writes into the shared NSPartCreateVM. CreateNonStockPart copies the text
 * fields into the model at save time, checks for a duplicate number and for validation errors, and
 * finishes with Ok only when the server returns a positive NSPartID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using FluentValidation;
using FluentValidation.Results;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;
using WelveVo.Services;
using Newtonsoft.Json;

namespace WelveVo.Droid
{
    [Activity(Label = "AddNonStockPartActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class AddNonStockPartActivity : Android.Support.V7.App.AppCompatActivity
    {
        LookupService lookupService;
        WarehouseInventoryService warehouseService;

        TextView btnSave;
        TextView btnCancel;
        TextView lblPartNumber;
        TextView lblPartName;
        TextView lblVendor;
        TextView lblCategory;
        TextView txtTitle;

        EditText edtPartNumber;
        EditText edtPartName;
        EditText edtCategory;
        Spinner spnVendor;

        /// <summary>
        /// Kept from ConfigureValidations so CreateNonStockPart can reuse its CustomValMsg for the
        /// duplicate-number message.
        /// </summary>
        EntityCaptionVM NSPartNumberCaption;

        private readonly QuarevikValidator<NSPartCreateVM> validator = new QuarevikValidator<NSPartCreateVM>();
        /// <summary>
        /// Filled piece by piece: the spinner sets VendorID, the category result sets ClassID, and
        /// CreateNonStockPart sets the rest at save time. It lives as long as the activity, so
        /// earlier choices stay after a failed save.
        /// </summary>
        NSPartCreateVM NSPartCreateVM = new NSPartCreateVM();

        public AddNonStockPartActivity()
        {
            lookupService = LookupService.Instance;
            warehouseService = WarehouseInventoryService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.addNonStockActivity);

                SetToolbar();
                InItViews();
                // This is async void, so OnCreate goes on to ConfigureValidations while it awaits
                // the server. Its exceptions never reach the catch below, so it handles them
                // itself.
                SetEntityCaptionsAsync();
                ConfigureValidations();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void SetToolbar()
        {
            btnSave = FindViewById<TextView>(Resource.Id.quarevik_toolbar_save);
            btnSave.Text = QuarevikAMCaption.Get("Common", "BtnDone");
            btnSave.Click += async (sender, e) =>
            {
                try
                {
                    await CreateNonStockPart();
                }
                catch (Exception ex)
                {
                    var message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };

            btnCancel = FindViewById<TextView>(Resource.Id.quarevik_toolbar_cancel);
            btnCancel.Text = QuarevikAMCaption.Get("Common", "BtnCancel");
            btnCancel.Click += (sender, e) => { Finish(); };
        }

        void InItViews()
        {
            try
            {
                txtTitle = FindViewById<TextView>(Resource.Id.txt_warehouseEditInventory_title);

                lblPartNumber = FindViewById<TextView>(Resource.Id.lbl_nsPartNumber);
                lblPartName = FindViewById<TextView>(Resource.Id.lbl_nsPartName);
                lblVendor = FindViewById<TextView>(Resource.Id.lbl_nsVender);
                lblCategory = FindViewById<TextView>(Resource.Id.lbl_nsCategory);

                edtPartNumber = FindViewById<EditText>(Resource.Id.edit_nsPartName);
                edtPartName = FindViewById<EditText>(Resource.Id.edit_nsPartDescription);
                edtCategory = FindViewById<EditText>(Resource.Id.edit_nsCategory);
                spnVendor = FindViewById<Spinner>(Resource.Id.spinner_nsVender);
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sets ClassID and the shown text together so the stored class matches what the user sees.
        /// A null item leaves both unchanged.
        /// </summary>
        public void SetCategory(TreeVM selectedItem)
        {
            try
            {
                if (selectedItem != null)
                {
                    NSPartCreateVM.ClassID = selectedItem.id;
                    edtCategory.Text = selectedItem?.text;
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        async void SetEntityCaptionsAsync()
        {
            try
            {
                Android.App.ProgressDialog progress = ProgressBarLoader.show(this, "Please wait...");
                var serverNumber = await warehouseService.GetNSNextNumber();
                // The category field is filled only through the picker opened on click, not by
                // typing.
                edtCategory.Focusable = false;
                // A locked server number cannot be edited. A null reply leaves the field enabled
                // and empty.
                edtPartNumber.Enabled = serverNumber?.IsLocked == true ? false : true;
                edtPartNumber.Text = serverNumber?.NextID;

                // Each label is replaced only when its caption is non-empty, so the layout's own
                // text stays for missing captions.
                if (!string.IsNullOrEmpty(QuarevikAMCaption.Get("WarehouseInventory", "LblBasicPartNumber")))
                {
                    lblPartNumber.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblBasicPartNumber");
                }
                if (!string.IsNullOrEmpty(QuarevikAMCaption.Get("WarehouseInventory", "LblBasicPartName")))
                {
                    lblPartName.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblBasicPartName");
                }
                if (!string.IsNullOrEmpty(QuarevikAMCaption.Get("WarehouseInventory", "LblVendor")))
                {
                    lblVendor.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblVendor");
                }
                if (!string.IsNullOrEmpty(QuarevikAMCaption.Get("WarehouseInventory", "LblCategory")))
                {
                    lblCategory.Text = QuarevikAMCaption.Get("WarehouseInventory", "LblCategory");
                }

                txtTitle.Text = QuarevikAMCaption.Get("Common", "TitleAddNSParts");
                await lookupService.FetchMasterLookups(false, new string[] { "Vendors" });
                var vendors = lookupService.GetVendorContractor((t) => t.VendorType == "Vendor" && t.IsActive == true) as List<LookupVM>;
                vendors = new AndroidPickerView(this).SetPicker(spnVendor, vendors, string.Empty, true);

                // Positions index the list returned by SetPicker, not the filtered list passed in,
                // so VendorID follows the order of that returned list.
                spnVendor.ItemSelected += (sender, e) =>
                {
                    try
                    {
                        NSPartCreateVM.VendorID = vendors[e.Position].Id;
                    }
                    catch (Exception ex)
                    {
                        var message = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };

                edtCategory.Click += (sender, e) =>
                {
                    var intent = new Intent(this, typeof(AddCategoryActivity));
                    // The chosen category comes back in OnActivityResult under
                    // RequestCode.NonStock.
                    this.StartActivityForResult(intent, (int)RequestCode.NonStock);
                };
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                // The local dialog is out of scope in this catch, so the loader's own progress
                // field is dismissed instead.
                ProgressBarLoader.Dismiss(ProgressBarLoader.progress);
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        void ConfigureValidations()
        {
            try
            {

                NSPartNumberCaption = lookupService.GetEntityCaption("WarehouseInventory", "NSPartNumber");
                // Rules are registered once here, before any save, and each is built from the
                // entity caption for its field.
                validator.AddValidations(s => s.NSPartNumber, NSPartNumberCaption);
                validator.AddValidations(s => s.NSPartName, lookupService.GetEntityCaption("WarehouseInventory", "NSPartName"));
                validator.AddValidations(s => s.VendorID, lookupService.GetEntityCaption("WarehouseInventory", "VendorID"));
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        async System.Threading.Tasks.Task CreateNonStockPart()
        {
            try
            {
                Android.App.ProgressDialog progress = ProgressBarLoader.show(this, "Please wait...");
                List<string> errorMessages = new List<string>();
                NSPartCreateVM.IsActive = true;
                NSPartCreateVM.NSPartNumber = edtPartNumber.Text;
                NSPartCreateVM.NSPartName = edtPartName.Text;

                // The duplicate check is an exact, case-sensitive string match against the full
                // non-stock part list, which is fetched again on every save.
                if ((await lookupService.GetNSPartsList()).ToList().Where(p => p.PartNumber == NSPartCreateVM.NSPartNumber)
                    .FirstOrDefault() != null)
                {
                    // Uses the generic MsgNoExist text when no caption was found, and the
                    // caption's custom message otherwise.
                    errorMessages.Add(NSPartNumberCaption == null ? QuarevikAMCaption.Get("Common", "MsgNoExist") : NSPartNumberCaption?.CustomValMsg);
                }

                ValidationResult results = validator.Validate(NSPartCreateVM);

                // Creation needs both a valid model and no duplicate. A valid model with a
                // duplicate number falls to the else branch, which adds no failures, so the dialog
                // shows only the duplicate message.
                if (results.IsValid && !errorMessages.Any())
                {
                    var createdPart = await warehouseService.CreateNSPart(NSPartCreateVM);
                    // A null reply or an id of zero or less leaves the form open with no message,
                    // so the user can save again.
                    if (createdPart != null && createdPart.NSPartID > 0)
                    {
                        Toast.MakeText(this, "Non Stock Item " + QuarevikAMCaption.Get("WarehouseInventory", "MsgSuccesfulCreated"), ToastLength.Short).Show();
                        var intent = new Intent(this, typeof(NonStockListActivity));
                        SetResult(Result.Ok, intent);
                        Finish();
                    }
                }
                else
                {
                    foreach (ValidationFailure failure in results.Errors)
                    {
                        errorMessages.Add(failure.ErrorMessage);
                    }
                }

                if (errorMessages.Any())
                {
                    DialogAlert.ShowErrorMessages(this, errorMessages, () =>
                    {
                    }, "Error");
                }
                // Reached after an error dialog, after a silent failure and also after Finish,
                // because Finish does not end this method.
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(ProgressBarLoader.progress);
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        protected async override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // All four conditions must hold. A cancelled pick or a missing extra leaves
                // ClassID and the category text as they were.
                if ((int)resultCode == (int)Result.Ok && requestCode == (int)RequestCode.NonStock && data != null && !string.IsNullOrEmpty(data.GetStringExtra("selectedItem")))
                {

                    TreeVM _selectedItem = JsonConvert.DeserializeObject<TreeVM>(data.GetStringExtra("selectedItem"));
                    NSPartCreateVM.ClassID = _selectedItem.id;
                    edtCategory.Text = _selectedItem.text;
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
