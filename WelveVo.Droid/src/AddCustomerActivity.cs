/*
 * Edits three pieces of state: srCustomer (the service request's link to the customer), address
 * (its address, also given to a new customer record) and autoNumber. OnCreate decodes the extras,
 * decides between add and edit, wires the views, then loads the lookups and, for a new customer,
 * the next number before ShowCustomer fills the fields. SaveAsync validates the raw field text
 * before anything is copied. It then reads the address and names into srCustomer, builds a
 * CustomerVM on the add path, and returns the service request. An address picked from the master
 * list is merged into the values already typed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Adds a new customer to a service request, or edits one of its customers
    /// (SRCustomerFragment, request 300). Extras: "SRID", and "customer" (an SRCustomerVM as JSON)
    /// when editing. A new customer gets the next customer number (GetCustomerNextNumber) and is
    /// created and attached with CreateSRCustomer; an edit goes through UpdateSRCustomer. Both
    /// return the whole service request, which goes back as JSON under "serviceRequest" with
    /// Result.Ok.
    /// </summary>
    [Activity(Label = "AddCustomerActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class AddCustomerActivity : AppCompatActivity
    {
        /// <summary>
        /// The only request this activity starts; OnActivityResult ignores every other code.
        /// </summary>
        const int RequestMasterAddress = 100;
        ServiceRequestService serviceRequestService;
        LookupService lookupService;
        /// <summary>
        /// The service request id from the "SRID" extra, 0 when absent. SaveAsync writes it onto
        /// srCustomer again before saving.
        /// </summary>
        int srID;
        /// <summary>
        /// Set once in OnCreate. It decides which fields are visible, which checks run and which
        /// service call saves.
        /// </summary>
        bool isAddNew;
        SRCustomerVM srCustomer;
        /// <summary>
        /// The same object becomes srCustomer.Address and the only entry of a new customer's
        /// CustomerAddress list.
        /// </summary>
        CustomerAddressVM address;
        AutoNumberFormatVM autoNumber;
        /// <summary>
        /// Item lists returned by SetPicker. Selected maps spinner positions through them, and they
        /// stay empty until the lookups have loaded.
        /// </summary>
        List<LookupVM> customerTypes = new List<LookupVM>();
        List<LookupVM> addressTypes = new List<LookupVM>();
        ProgressDialog progress;
        EditText edtNumber, edtFirstName, edtLastName, edtCompany, edtAddress1, edtAddress2, edtCity, edtState, edtZip, edtPhone, edtEmail;
        Spinner spnCustomerType, spnAddressType;
        CheckBox chkIncident;

        public AddCustomerActivity()
        {
            serviceRequestService = ServiceRequestService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_add_customer);
                srID = Intent.GetIntExtra("SRID", 0);
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("customer")))
                {
                    srCustomer = JsonConvert.DeserializeObject<SRCustomerVM>(Intent.GetStringExtra("customer"));
                }
                // A customer is new when none was passed or its SRCustomerID is 0.
                isAddNew = srCustomer == null || srCustomer.SRCustomerID == 0;
                if (srCustomer == null)
                {
                    srCustomer = new SRCustomerVM { SRID = srID };
                }
                address = srCustomer.Address ?? new CustomerAddressVM();
                RecordScreenHelper.SetToolbar(this, Resource.Id.addCustomerToolbar, isAddNew
                    ? RecordScreenHelper.Caption(this, "ServiceRequest", "TitleAddCustomer", Resource.String.rec_title_add_customer)
                    : RecordScreenHelper.Caption(this, "ServiceRequest", "TitleEditCustomer", Resource.String.rec_title_edit_customer));
                // Runs before the lookups load because its field visibility depends on isAddNew,
                // which is already set.
                InitViews();

                progress = ProgressBarLoader.show(this, "Please wait...");
                await lookupService.FetchMasterLookups(false, new string[] { "CustomerType", "CustomerAddressType" });
                // The address type spinner is preselected with the address's current AddressType.
                addressTypes = new AndroidPickerView(this).SetPicker(spnAddressType, lookupService.GetOptions("CustomerAddressType").ToList(), address.AddressType, true, true);
                if (isAddNew)
                {
                    // Customer types are loaded only for a new customer, with nothing preselected.
                    customerTypes = new AndroidPickerView(this).SetPicker(spnCustomerType, lookupService.GetOptions("CustomerType").ToList(), string.Empty, true, true);
                    autoNumber = await serviceRequestService.GetCustomerNextNumber();
                    if (autoNumber != null)
                    {
                        edtNumber.Text = autoNumber.NextID;
                        // A locked number format leaves the number to the server.
                        edtNumber.Enabled = !autoNumber.IsLocked;
                    }
                    // Defaults are applied only when no street is set. Only city, state and
                    // country are copied from the defaults.
                    if (string.IsNullOrEmpty(address.Address1))
                    {
                        var defaults = new AddressVM();
                        RecordScreenHelper.ApplyDefaults(defaults);
                        address.City = defaults.City;
                        address.State = defaults.State;
                        address.Country = defaults.Country;
                    }
                }
                // Filled after the lookups and number arrive. If any load throws, the catch
                // dismisses the progress dialog and the fields stay unfilled.
                ShowCustomer();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void InitViews()
        {
            edtNumber = FindViewById<EditText>(Resource.Id.edtCustomerNumber);
            edtFirstName = FindViewById<EditText>(Resource.Id.edtCustomerFirstName);
            edtLastName = FindViewById<EditText>(Resource.Id.edtCustomerLastName);
            edtCompany = FindViewById<EditText>(Resource.Id.edtCustomerCompany);
            spnCustomerType = FindViewById<Spinner>(Resource.Id.spnCustomerType);
            spnAddressType = FindViewById<Spinner>(Resource.Id.spnCustomerAddressType);
            edtAddress1 = FindViewById<EditText>(Resource.Id.edtCustomerAddress1);
            edtAddress2 = FindViewById<EditText>(Resource.Id.edtCustomerAddress2);
            edtCity = FindViewById<EditText>(Resource.Id.edtCustomerCity);
            edtState = FindViewById<EditText>(Resource.Id.edtCustomerState);
            edtZip = FindViewById<EditText>(Resource.Id.edtCustomerZip);
            edtPhone = FindViewById<EditText>(Resource.Id.edtCustomerPhone);
            edtEmail = FindViewById<EditText>(Resource.Id.edtCustomerEmail);
            chkIncident = FindViewById<CheckBox>(Resource.Id.chkCustomerIncidentAddress);
            FindViewById<TextView>(Resource.Id.lblCustomerType).Text = RecordScreenHelper.Caption(this, "ServiceRequest", "LblCustomerType", Resource.String.rec_lbl_customer_type);
            FindViewById<TextView>(Resource.Id.lblCustomerAddressType).Text = RecordScreenHelper.Caption(this, "ServiceRequest", "LblAddressType", Resource.String.rec_lbl_address_type);

            // The number, company and customer type belong to the customer record, which only a
            // new customer creates; an existing SR customer edits its name and address.
            ViewStates newOnly = isAddNew ? ViewStates.Visible : ViewStates.Gone;
            edtNumber.Visibility = edtCompany.Visibility = spnCustomerType.Visibility = newOnly;
            FindViewById<TextView>(Resource.Id.lblCustomerType).Visibility = newOnly;

            FindViewById<Button>(Resource.Id.btnPickCustomerAddress).Click += (sender, e) =>
            {
                try
                {
                    Intent intent = new Intent(this, typeof(AddressPickerActivity));
                    intent.PutExtra("entity", "Customer");
                    StartActivityForResult(intent, RequestMasterAddress);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            FindViewById<Button>(Resource.Id.btnSaveCustomer).Click += async (sender, e) =>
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
        /// Number and company are not filled here, since they are shown only for a new customer and
        /// start from the fetched number or empty.
        /// </summary>
        private void ShowCustomer()
        {
            edtFirstName.Text = srCustomer.CustomerFirstName;
            edtLastName.Text = srCustomer.CustomerLastName;
            chkIncident.Checked = srCustomer.IncidentAddress;
            ShowAddress();
        }

        private void ShowAddress()
        {
            edtAddress1.Text = address.Address1;
            edtAddress2.Text = address.Address2;
            edtCity.Text = address.City;
            edtState.Text = address.State;
            edtZip.Text = address.Zip;
            edtPhone.Text = address.Phone1;
            edtEmail.Text = address.Email;
        }

        /// <summary>
        /// Copies the address fields into the shared address. A spinner with no usable choice keeps
        /// the previous AddressType.
        /// </summary>
        private void ReadAddress()
        {
            address.Address1 = edtAddress1.Text?.Trim();
            address.Address2 = edtAddress2.Text?.Trim();
            address.City = edtCity.Text?.Trim();
            address.State = edtState.Text?.Trim();
            address.Zip = edtZip.Text?.Trim();
            address.Phone1 = edtPhone.Text?.Trim();
            address.Email = edtEmail.Text?.Trim();
            var addressType = Selected(spnAddressType, addressTypes);
            address.AddressType = addressType != null ? addressType.OptionID : address.AddressType;
        }

        /// <summary>
        /// Returns null for a position outside the list or an item whose OptionID is empty. For
        /// example, with no selection (position -1) the result is null.
        /// </summary>
        private static LookupVM Selected(Spinner spinner, List<LookupVM> items)
        {
            int position = spinner.SelectedItemPosition;
            return position >= 0 && position < items.Count && !string.IsNullOrEmpty(items[position].OptionID) ? items[position] : null;
        }

        /// <summary>
        /// Works on the raw field text, because it runs before ReadAddress has copied anything into
        /// the model.
        /// </summary>
        private List<string> Validate()
        {
            var errors = new List<string>();
            // A number is required only for a new customer whose format is not locked; a locked
            // format lets an empty field through.
            if (isAddNew && string.IsNullOrWhiteSpace(edtNumber.Text) && (autoNumber == null || !autoNumber.IsLocked))
            {
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_customer_number)));
            }
            // Any one of last name, first name or company is enough. When the company field is
            // hidden on edit, its text is empty, so a first or last name is needed.
            if (string.IsNullOrWhiteSpace(edtLastName.Text) && string.IsNullOrWhiteSpace(edtFirstName.Text) && string.IsNullOrWhiteSpace(edtCompany.Text))
            {
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_last_name)));
            }
            if (string.IsNullOrWhiteSpace(edtAddress1.Text))
            {
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_address1)));
            }
            // The email is checked only when one is typed.
            if (!string.IsNullOrWhiteSpace(edtEmail.Text) && !new QuarevikValidator<CustomerVM>().EmailValidator(edtEmail.Text.Trim()))
            {
                // If the caption lookup returns the key itself, a message built from the email
                // hint is shown instead.
                errors.Add(QuarevikAMCaption.Get("Common", "MsgInvalidEmail") == "MsgInvalidEmail" ? "Enter a valid " + GetString(Resource.String.rec_hint_email) : QuarevikAMCaption.Get("Common", "MsgInvalidEmail"));
            }
            return errors;
        }

        private async System.Threading.Tasks.Task SaveAsync()
        {
            // Validation comes first, so a rejected form leaves address and srCustomer untouched.
            var errors = Validate();
            if (errors.Any())
            {
                DialogAlert.ShowErrorMessages(this, errors, () => { });
                return;
            }
            ReadAddress();
            srCustomer.SRID = srID;
            srCustomer.CustomerFirstName = edtFirstName.Text?.Trim();
            srCustomer.CustomerLastName = edtLastName.Text?.Trim();
            srCustomer.IncidentAddress = chkIncident.Checked;
            srCustomer.Address = address;
            // Empty name parts are dropped before joining: a first name alone gives just that
            // name, and two empty names fall back to the company text.
            string name = string.Join(" ", new[] { srCustomer.CustomerFirstName, srCustomer.CustomerLastName }.Where(s => !string.IsNullOrEmpty(s)));
            srCustomer.Customer = string.IsNullOrEmpty(name) ? edtCompany.Text?.Trim() : name;

            progress = ProgressBarLoader.show(this, "Please wait...");
            ServiceRequestVM serviceRequest;
            if (isAddNew)
            {
                var customerType = Selected(spnCustomerType, customerTypes);
                // A new customer record is built only on the add path and is created together with
                // its link to the service request.
                var customer = new CustomerVM
                {
                    CustomerNumber = edtNumber.Text?.Trim(),
                    CustomerFirstName = srCustomer.CustomerFirstName,
                    CustomerLastName = srCustomer.CustomerLastName,
                    CompanyName = edtCompany.Text?.Trim(),
                    CustomerName = srCustomer.Customer,
                    CustomerType = customerType != null ? customerType.OptionID : null,
                    StatusValue = true,
                    Status = "Active",
                    CustomerAddress = new List<CustomerAddressVM> { address }
                };
                serviceRequest = await serviceRequestService.CreateSRCustomer(srID, srCustomer, customer);
            }
            else
            {
                // An edit saves only the service request link, keyed by SRCustomerID.
                serviceRequest = await serviceRequestService.UpdateSRCustomer(srCustomer.SRCustomerID, srCustomer);
            }
            ProgressBarLoader.Dismiss(progress);
            // A null answer or one carrying an ErrorMessage keeps the form open without setting a
            // result.
            if (serviceRequest == null || !string.IsNullOrEmpty(serviceRequest.ErrorMessage))
            {
                DialogAlert.ShowErrorMessages(this, new List<string> { serviceRequest != null ? serviceRequest.ErrorMessage : QuarevikAMCaption.Get("Common", "MsgNoExist") }, () => { });
                return;
            }
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success(isAddNew ? "Create" : "Update", "Customer"), ToastLength.Short).Show();
            Intent result = new Intent();
            // The caller reads the whole service request back under "serviceRequest".
            result.PutExtra("serviceRequest", JsonConvert.SerializeObject(serviceRequest));
            SetResult(Result.Ok, result);
            Finish();
        }

        /// <summary>
        /// Merges a master address picked through RequestMasterAddress; any other answer is
        /// ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (requestCode == RequestMasterAddress && resultCode == Result.Ok && data != null && !string.IsNullOrEmpty(data.GetStringExtra("masterAddress")))
                {
                    var master = JsonConvert.DeserializeObject<MasterAddressVM>(data.GetStringExtra("masterAddress"));
                    // A master address with an id of 0 or less is ignored.
                    if (master != null && master.MasterAddressID > 0)
                    {
                        // Read first, so that the other typed fields survive ShowAddress.
                        ReadAddress();
                        // The street is always replaced, while city and zip are replaced only when
                        // the master address has them. For example, a master address with an empty
                        // zip keeps the typed zip.
                        address.Address1 = master.Address;
                        address.City = string.IsNullOrEmpty(master.City) ? address.City : master.City;
                        address.Zip = string.IsNullOrEmpty(master.Zip) ? address.Zip : master.Zip;
                        ShowAddress();
                    }
                }
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
