/*
 * Creates a new service request or edits the header of an existing one, with every step working on
 * one shared ServiceRequestVM. OnCreate decodes that request from the extras, loads the entity
 * captions and master lookups, fills the defaults of a new request, copies the request into the
 * form, binds the spinners and, for a type set in advance, loads its custom fields. Save runs
 * ReadAndValidate to copy the form back and gather rule messages, checks a typed street against
 * the master addresses, then creates or updates the request and finishes with the result.
 * OnActivityResult merges the master address and employee picks into the same request.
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
using FluentValidation.Results;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Creates a service request, or edits one's header.
    /// Callers and extras:
    /// - SR list + (request 470) and SRInfo edit (SREdit): "serviceRequest" as JSON (a new one
    ///   carries only its number);
    /// - SRLinkedSR (request 450): a new chained request under "serviceRequest" (ParentSRID set
    ///   from GetLastChainedServiceRequest) and the current request's id under "SRID";
    /// - the map's address sheet (request 712): a bundle "data" holding "serviceRequest",
    ///   "selectedSRAddress" and "isGisModule".
    /// A new request without a number gets GetNextNumber; a chained one without a parent gets
    /// GetLastChainedServiceRequest. A typed street is checked with IsValidMasterAddress. Save
    /// calls CreateServiceRequest or UpdateServiceRequest and returns Result.Ok with
    /// "servicerequest" (lower case, as every caller reads it): the saved request, or for a chained
    /// request the current request reloaded, so its chain shows the new one.
    /// </summary>
    [Activity(Label = "ServiceRequestAddActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class ServiceRequestAddActivity : AppCompatActivity
    {
        /// <summary>
        /// The three request codes must stay distinct, since OnActivityResult picks its case by
        /// requestCode alone.
        /// </summary>
        const int RequestMasterAddress = 100;
        const int RequestAssignedTo = 230;
        const int RequestCompletedBy = 240;
        /// <summary>
        /// LoadCustomFields adds the fields fragment under this tag, and ReadAndValidate finds it
        /// again by the same tag.
        /// </summary>
        const string CustomFieldsTag = "SRCustomFields";

        ServiceRequestService serviceRequestService;
        LookupService lookupService;
        ServiceRequestVM serviceRequest;
        /// <summary>
        /// Null when the caller supplied the number or GetNextNumber failed; ShowServiceRequest
        /// treats null as an unlocked format, so the number stays editable.
        /// </summary>
        AutoNumberFormatVM autoNumber;
        /// <summary>
        /// Starts empty and is replaced in OnCreate; an empty list means the server adds no field
        /// rules.
        /// </summary>
        List<EntityCaptionVM> captions = new List<EntityCaptionVM>();
        /// <summary>
        /// The lists SetPicker returns are in spinner row order, so RecordScreenHelper.Selected can
        /// index them by the selected position.
        /// </summary>
        List<LookupVM> srTypes = new List<LookupVM>();
        List<LookupVM> priorities = new List<LookupVM>();
        List<LookupVM> statuses = new List<LookupVM>();
        /// <summary>
        /// Rebuilt by LoadCustomFields each time the type changes, so it only holds rules for the
        /// fields now shown.
        /// </summary>
        CustomFieldValidator customFieldValidator = new CustomFieldValidator();
        /// <summary>
        /// True when the request has no SRID yet (SRID 0); it decides create versus update and
        /// whether status, type changes and custom fields are handled.
        /// </summary>
        bool isAddNew;
        bool isGisModule;
        /// <summary>
        /// Custom fields are validated only when the current type has at least one.
        /// </summary>
        bool hasCustomFields;
        /// <summary>
        /// The "SRID" extra; a value above 0 marks a chained request added from that request.
        /// </summary>
        int currentSRID;
        /// <summary>
        /// The type whose priority and custom fields are on screen, so a selection event for that
        /// same type does not reload them.
        /// </summary>
        int shownTypeId;
        /// <summary>The street last taken from the master list; it needs no further check.</summary>
        string masterStreet;
        /// <summary>
        /// The one dialog field for every wait in this screen; each show overwrites it, and
        /// ProgressBarLoader hands back the dialog already up for this screen.
        /// </summary>
        ProgressDialog progress;

        EditText edtNumber, edtDate, edtAddress1, edtCity, edtZip, edtDescription;
        Spinner spnType, spnPriority, spnStatus;
        TextView txtAssignedTo, txtCompletedBy;
        FrameLayout customFieldFrame;

        public ServiceRequestAddActivity()
        {
            serviceRequestService = ServiceRequestService.Instance;
            lookupService = LookupService.Instance;
        }

        /// <summary>
        /// This is async void, so the try block must catch everything itself; an exception left
        /// uncaught here would not be seen by any caller.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // The layout has to be set before InitViews looks up its views.
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_servicerequest_add);
                string gisAddress = null;
                string json = Intent.GetStringExtra("serviceRequest");
                Bundle data = Intent.GetBundleExtra("data");
                // The map's bundle takes priority: its "serviceRequest" replaces the plain extra
                // only when it is not empty.
                if (data != null)
                {
                    isGisModule = data.GetBoolean("isGisModule", false);
                    gisAddress = data.GetString("selectedSRAddress");
                    json = string.IsNullOrEmpty(data.GetString("serviceRequest")) ? json : data.GetString("serviceRequest");
                }
                // After these lines the request and its IncidentAddress are never null, so
                // ShowAddress, ReadAddress and ApplyDefaults can use them without checks.
                serviceRequest = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<ServiceRequestVM>(json);
                serviceRequest = serviceRequest ?? new ServiceRequestVM();
                serviceRequest.IncidentAddress = serviceRequest.IncidentAddress ?? new AddressVM();
                currentSRID = Intent.GetIntExtra("SRID", 0);
                // Must be set before InitViews, which hides the status row for a new request.
                isAddNew = serviceRequest.SRID == 0;

                RecordScreenHelper.SetToolbar(this, Resource.Id.srAddToolbar, isAddNew
                    ? RecordScreenHelper.Caption(this, "ServiceRequest", "TitleNewServiceRequest", Resource.String.rec_title_new_sr)
                    : RecordScreenHelper.Caption(this, "ServiceRequest", "TitleEditServiceRequest", Resource.String.rec_title_edit_sr));
                InitViews();

                progress = ProgressBarLoader.show(this, "Please wait...");
                // The captions and lookups are loaded before SetNewDefaults reads
                // Config.MasterLookups for the default priority and before BindPickers fills the
                // spinners.
                captions = lookupService.FetchEntityCaptions("ServiceRequest") ?? new List<EntityCaptionVM>();
                await lookupService.FetchMasterLookups(false, new string[] { "SRTypes", "SRPriority", "SRStatus", "Employees" });
                if (isAddNew)
                {
                    // Defaults come before ShowServiceRequest so the form displays them, and so
                    // autoNumber is known when the number field's Enabled state is worked out.
                    await SetNewDefaults(gisAddress);
                }
                ShowServiceRequest();
                BindPickers();
                // A type set by the caller gets its fields now; BindPickers has already recorded
                // that type in shownTypeId, so the spinner's event for it does not load them a
                // second time.
                if (isAddNew && serviceRequest.SRTypeID.HasValue)
                {
                    await LoadCustomFields(serviceRequest.SRTypeID.Value);
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Number, status, date, priority, requester and department of a new request, plus the
        /// map's address and the chain parent when the caller did not fill them in.
        /// </summary>
        private async Task SetNewDefaults(string gisAddress)
        {
            // A number that came in with the request is kept as it is.
            if (string.IsNullOrEmpty(serviceRequest.SRNumber))
            {
                try
                {
                    autoNumber = await serviceRequestService.GetNextNumber();
                    // A reply without a number leaves SRNumber null, which ReadAndValidate later
                    // reports as required.
                    serviceRequest.SRNumber = autoNumber != null ? autoNumber.NextID : null;
                }
                catch (Exception ex)
                {
                    // Reported, and the number is typed instead, as on the assessment screen.
                    autoNumber = null;
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            }
            // The chain parent is looked up only for a chained add and only when the caller did
            // not set one.
            if (currentSRID > 0 && !serviceRequest.ParentSRID.HasValue)
            {
                serviceRequest.ParentSRID = await serviceRequestService.GetLastChainedServiceRequest(currentSRID);
            }
            // For example, an empty status becomes "New", while "Open" from the caller is left
            // alone.
            serviceRequest.SRStatus = string.IsNullOrEmpty(serviceRequest.SRStatus) ? "New" : serviceRequest.SRStatus;
            serviceRequest.SRDate = serviceRequest.SRDate ?? DateTime.Now;
            // The first priority marked IsDefault is used; when none is marked the priority stays
            // null and must be picked.
            if (string.IsNullOrEmpty(serviceRequest.SRPriority) && Config.MasterLookups.SRPriority != null)
            {
                var priority = Config.MasterLookups.SRPriority.FirstOrDefault(p => p.IsDefault);
                serviceRequest.SRPriority = priority != null ? priority.PriorityText : null;
            }
            LoggedInEmployeeVM employee = Config.MasterLookups.LoggedInEmployee;
            // The requester is filled only when missing, and the four division values are copied
            // together, so a request never gets a mix of the caller's division and the employee's.
            if (employee != null && employee.EmployeeID > 0)
            {
                serviceRequest.InitiatedBy = serviceRequest.InitiatedBy ?? employee.EmployeeID;
                if (!serviceRequest.ParentDivisionID.HasValue)
                {
                    serviceRequest.ParentDivisionID = employee.ParentDivisionID;
                    serviceRequest.ParentDivision = employee.ParentDivision;
                    serviceRequest.DivisionID = employee.DivisionID;
                    serviceRequest.Division = employee.Division;
                }
            }
            // Only a label from the map overwrites the street; without one the caller's address
            // stays.
            if (!string.IsNullOrEmpty(gisAddress))
            {
                // The map's reverse-geocoded label is the street as the map knows it.
                serviceRequest.IncidentAddress.AddressText = null;
                serviceRequest.IncidentAddress.Address1 = gisAddress;
            }
            // Runs last, so it only fills a city, state or country that is still empty after the
            // map address.
            RecordScreenHelper.ApplyDefaults(serviceRequest.IncidentAddress);
        }

        private void InitViews()
        {
            edtNumber = FindViewById<EditText>(Resource.Id.edtSRNumber);
            edtDate = FindViewById<EditText>(Resource.Id.edtSRDate);
            spnType = FindViewById<Spinner>(Resource.Id.spnSRType);
            spnPriority = FindViewById<Spinner>(Resource.Id.spnSRPriority);
            spnStatus = FindViewById<Spinner>(Resource.Id.spnSRStatus);
            txtAssignedTo = FindViewById<TextView>(Resource.Id.txtSRAssignedTo);
            txtCompletedBy = FindViewById<TextView>(Resource.Id.txtSRCompletedBy);
            edtAddress1 = FindViewById<EditText>(Resource.Id.edtSRAddress1);
            edtCity = FindViewById<EditText>(Resource.Id.edtSRCity);
            edtZip = FindViewById<EditText>(Resource.Id.edtSRZip);
            edtDescription = FindViewById<EditText>(Resource.Id.edtSRDescription);
            customFieldFrame = FindViewById<FrameLayout>(Resource.Id.srCustomFieldFragment);
            // Stays hidden until LoadCustomFields finds fields for the chosen type.
            customFieldFrame.Visibility = ViewStates.Gone;

            FindViewById<TextView>(Resource.Id.lblSRType).Text = FieldCaption("SRTypeID", Resource.String.rec_lbl_type);
            FindViewById<TextView>(Resource.Id.lblSRPriority).Text = FieldCaption("SRPriority", Resource.String.rec_lbl_priority);
            FindViewById<TextView>(Resource.Id.lblSRStatus).Text = FieldCaption("SRStatus", Resource.String.rec_lbl_status);
            // A new request always starts as "New"; the status is changed on an existing one.
            FindViewById<TextView>(Resource.Id.lblSRStatus).Visibility = spnStatus.Visibility = isAddNew ? ViewStates.Gone : ViewStates.Visible;

            // With no input type the keyboard does not open, so the date can only be set through
            // the picker below.
            edtDate.InputType = Android.Text.InputTypes.Null;
            edtDate.Click += (sender, e) =>
            {
                DatePickerHelper picker = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    // The picker writes the model at once; ReadAndValidate does not read the date
                    // back from the text.
                    serviceRequest.SRDate = time;
                    edtDate.Text = RecordScreenHelper.FormatDate(time);
                }, false);
                picker.Show(SupportFragmentManager, null);
            };
            // Assigned-to offers the supervisors and completed-by offers the lead workers; the
            // current pick is passed so the list can mark it, and the field's hint becomes the
            // list's title.
            txtAssignedTo.Click += (sender, e) => RecordScreenHelper.OpenEmployeePicker(this, RequestAssignedTo, lookupService.GetSupervisors("ServiceRequest"), serviceRequest.AssignedTo, txtAssignedTo.Hint);
            txtCompletedBy.Click += (sender, e) => RecordScreenHelper.OpenEmployeePicker(this, RequestCompletedBy, lookupService.GetLeadWorkers("ServiceRequest"), serviceRequest.CompletedBy, txtCompletedBy.Hint);
            FindViewById<Button>(Resource.Id.btnSRPickAddress).Click += (sender, e) =>
            {
                try
                {
                    Intent intent = new Intent(this, typeof(AddressPickerActivity));
                    intent.PutExtra("entity", "ServiceRequest");
                    StartActivityForResult(intent, RequestMasterAddress);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            // Exceptions from SaveAsync end up here, and the wait dialog is closed first so it
            // does not stay on screen over the error.
            FindViewById<Button>(Resource.Id.btnSaveSR).Click += async (sender, e) =>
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
        /// The server's entity caption for the field, or the app's string when there is none.
        /// </summary>
        private string FieldCaption(string field, int fallbackResId)
        {
            return WOFormHelper.Caption(captions, field, GetString(fallbackResId));
        }

        private void ShowServiceRequest()
        {
            edtNumber.Text = serviceRequest.SRNumber;
            // The number is typed only for a new request whose number format is not locked.
            edtNumber.Enabled = isAddNew && (autoNumber == null || !autoNumber.IsLocked) && !(serviceRequest.SRNumber ?? string.Empty).StartsWith("Offline-");
            edtDate.Text = RecordScreenHelper.FormatDate(serviceRequest.SRDate);
            txtAssignedTo.Text = serviceRequest.AssignedToEmployee;
            txtCompletedBy.Text = serviceRequest.CompletedByEmployee;
            edtDescription.Text = serviceRequest.SRDescription;
            ShowAddress();
        }

        private void ShowAddress()
        {
            var address = serviceRequest.IncidentAddress;
            // The separate street is preferred; the composed AddressText is shown only when
            // Address1 is empty.
            edtAddress1.Text = string.IsNullOrEmpty(address.Address1) ? address.AddressText : address.Address1;
            edtCity.Text = address.City;
            edtZip.Text = address.Zip;
        }

        private void ReadAddress()
        {
            var address = serviceRequest.IncidentAddress;
            string street = edtAddress1.Text?.Trim();
            // A changed street drops the composed AddressText, so the address is built from the
            // parts again; an unchanged street keeps it.
            if (street != address.Address1)
            {
                address.AddressText = null;
            }
            // Text that is empty stays an empty string after Trim, and a null Text becomes null.
            address.Address1 = street;
            address.City = edtCity.Text?.Trim();
            address.Zip = edtZip.Text?.Trim();
        }

        private void BindPickers()
        {
            // Inactive types are left out unless one is already the request's type, so an existing
            // request still shows its own type.
            srTypes = new AndroidPickerView(this).SetPicker(spnType, lookupService.GetSRTypes(t => t.IsActive || t.SRTypeID == serviceRequest.SRTypeID).ToList(), serviceRequest.SRType, true, false);
            priorities = new AndroidPickerView(this).SetPicker(spnPriority, lookupService.GetOptions("SRPriority").ToList(), serviceRequest.SRPriority, true, true);
            statuses = new AndroidPickerView(this).SetPicker(spnStatus, lookupService.GetOptions("SRStatus").ToList(), serviceRequest.SRStatus, false, true);
            shownTypeId = serviceRequest.SRTypeID ?? 0;
            spnType.ItemSelected += async (sender, e) =>
            {
                try
                {
                    // A position outside the list counts as no type, which gives typeId 0.
                    var type = e.Position >= 0 && e.Position < srTypes.Count ? srTypes[e.Position] : null;
                    int typeId = type != null ? type.Id : 0;
                    // Only a new request follows its type: the type's priority and its custom
                    // fields. An edit keeps both (custom fields are edited on the UDF tab).
                    if (!isAddNew || typeId == shownTypeId)
                    {
                        return;
                    }
                    shownTypeId = typeId;
                    // The blank row (typeId 0) leaves the priority as it is but still goes on to
                    // LoadCustomFields, which clears the fields.
                    if (typeId > 0)
                    {
                        SRPriorityVM priority = lookupService.GetSRPriority(typeId);
                        // The type's priority is matched by OptionID against PriorityText; when
                        // there is no match the current selection is kept.
                        int index = priority != null ? priorities.FindIndex(p => p.OptionID == priority.PriorityText) : -1;
                        if (index >= 0)
                        {
                            spnPriority.SetSelection(index);
                        }
                    }
                    await LoadCustomFields(typeId);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        /// <summary>
        /// The custom fields of the chosen type (the type goes where the service reads the task,
        /// as the work-order screens ask for an SR's fields).
        /// </summary>
        private async Task LoadCustomFields(int typeId)
        {
            // No type, or a null reply from the fetch, gives an empty list, so the frame is hidden
            // and no custom field rules are set.
            List<CustomFieldVM> fields = typeId > 0
                ? (await lookupService.FetchCustomFields("ServiceRequest", serviceRequest.SRID, typeId, serviceRequest.ParentDivisionID, null) ?? new List<CustomFieldVM>()).ToList()
                : new List<CustomFieldVM>();
            serviceRequest.CustomFields = fields;
            hasCustomFields = fields.Any();
            // A new validator each time, so rules from the previous type are dropped along with
            // its fields.
            customFieldValidator = new CustomFieldValidator();
            foreach (CustomFieldVM field in fields)
            {
                customFieldValidator.AddCustomFieldValidations(x => x.CustomFieldData[0].FieldValue, field);
            }
            customFieldFrame.Visibility = hasCustomFields ? ViewStates.Visible : ViewStates.Gone;
            var transaction = SupportFragmentManager.BeginTransaction();
            // Replacing under the fixed tag swaps out the previous type's fragment, even when the
            // new list is empty.
            transaction.Replace(Resource.Id.srCustomFieldFragment, new CustomFieldsFragment(fields, true), CustomFieldsTag);
            transaction.Commit();
        }

        /// <summary>
        /// Copies the form into the request and returns the messages of every rule it breaks: the
        /// number, type and priority are always required; the description and the others follow
        /// the server's entity captions; custom fields follow their own rules.
        /// </summary>
        private List<string> ReadAndValidate()
        {
            var errors = new List<string>();
            serviceRequest.SRNumber = edtNumber.Text?.Trim();
            serviceRequest.SRDescription = edtDescription.Text?.Trim();
            // Selected returns null for the blank row, so an unpicked type or priority clears the
            // model and is then reported as required.
            var type = RecordScreenHelper.Selected(spnType, srTypes, false);
            serviceRequest.SRTypeID = type != null ? type.Id : (int?)null;
            serviceRequest.SRType = type != null ? type.Text : null;
            var priority = RecordScreenHelper.Selected(spnPriority, priorities, true);
            serviceRequest.SRPriority = priority != null ? priority.OptionID : null;
            serviceRequest.SRPriorityValue = priority != null ? priority.Text : null;
            // Status is read only when editing; a blank status row keeps the status the request
            // already had.
            if (!isAddNew)
            {
                var status = RecordScreenHelper.Selected(spnStatus, statuses, true);
                serviceRequest.SRStatus = status != null ? status.OptionID : serviceRequest.SRStatus;
            }
            // Must run before the address checks in SaveAsync, which read Address1 from the model.
            ReadAddress();

            if (string.IsNullOrEmpty(serviceRequest.SRNumber))
                errors.Add(RecordScreenHelper.Required(this, FieldCaption("SRNumber", Resource.String.rec_hint_sr_number)));
            if (type == null)
                errors.Add(RecordScreenHelper.Required(this, FieldCaption("SRTypeID", Resource.String.rec_lbl_type)));
            if (priority == null)
                errors.Add(RecordScreenHelper.Required(this, FieldCaption("SRPriority", Resource.String.rec_lbl_priority)));

            // Null texts become empty strings, so the caption rules see "" rather than null.
            var info = new ServiceRequestBasicInfoVM
            {
                SRDescription = serviceRequest.SRDescription ?? string.Empty,
                AssignedToEmployee = serviceRequest.AssignedToEmployee ?? string.Empty,
                CompletedByEmployee = serviceRequest.CompletedByEmployee ?? string.Empty,
                IncidentAddress = serviceRequest.IncidentAddress
            };
            var validator = new QuarevikValidator<ServiceRequestBasicInfoVM>();
            RecordScreenHelper.AddRule(validator, s => s.SRDescription, captions, "SRDescription");
            RecordScreenHelper.AddRule(validator, s => s.AssignedToEmployee, captions, "AssignedTo");
            RecordScreenHelper.AddRule(validator, s => s.CompletedByEmployee, captions, "CompletedBy");
            ValidationResult result = validator.Validate(info);
            errors.AddRange(RecordScreenHelper.Messages(result));

            // Custom fields are checked only on a new request, since an existing one's fields are
            // edited on the UDF tab.
            if (isAddNew && hasCustomFields)
            {
                var fragment = SupportFragmentManager.FindFragmentByTag(CustomFieldsTag) as CustomFieldsFragment;
                if (fragment != null)
                {
                    var updated = fragment.GetUpdatedCustomFields(customFieldValidator);
                    if (updated.Any())
                    {
                        // The first entry pairs the edited fields with their errors; the fields
                        // are copied into the request only when that error list is empty.
                        if (updated.First().Value.Any())
                            errors.AddRange(updated.First().Value.Select(v => v.ErrorMessage));
                        else
                            serviceRequest.CustomFields = updated.First().Key;
                    }
                }
            }
            return errors;
        }

        private async Task SaveAsync()
        {
            var errors = ReadAndValidate();
            // Any rule message stops the save before the network is used, and the form is left as
            // it is.
            if (errors.Any())
            {
                DialogAlert.ShowErrorMessages(this, errors, () => { });
                return;
            }
            string street = serviceRequest.IncidentAddress.Address1;
            // An empty street, or one still equal to the last master pick, skips the check;
            // editing the street after a pick makes it differ, so it is checked again.
            if (!string.IsNullOrEmpty(street) && street != masterStreet)
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                bool known = await lookupService.IsValidMasterAddress(street);
                ProgressBarLoader.Dismiss(progress);
                // An unknown street asks for confirmation; cancelling returns with the form
                // unchanged, and OK goes on to save it.
                if (!known && !await RecordScreenHelper.Confirm(this, GetString(Resource.String.rec_msg_address_not_master), GetString(Resource.String.rec_title_address_check)))
                {
                    return;
                }
            }

            progress = ProgressBarLoader.show(this, "Please wait...");
            ServiceRequestVM saved = isAddNew
                ? await serviceRequestService.CreateServiceRequest(serviceRequest)
                : await serviceRequestService.UpdateServiceRequest(serviceRequest);
            // A null reply shows the common MsgNoExist caption; a reply that carries ErrorMessage
            // shows that message; in both cases the screen stays open.
            if (saved == null || !string.IsNullOrEmpty(saved.ErrorMessage))
            {
                ProgressBarLoader.Dismiss(progress);
                DialogAlert.ShowErrorMessages(this, new List<string> { saved != null ? saved.ErrorMessage : QuarevikAMCaption.Get("Common", "MsgNoExist") }, () => { });
                return;
            }
            // A chained request is shown from the request it was added to, so that one comes back
            // with the new link in its chain.
            ServiceRequestVM result = saved;
            // Only a chained add made online reloads the request it was added to; otherwise the
            // saved request itself is returned.
            if (isAddNew && currentSRID > 0 && !Config.IS_OFFLINE)
            {
                // If the reload returns null, the saved request is returned instead.
                result = await serviceRequestService.GetServiceRequest(currentSRID) ?? saved;
            }
            ProgressBarLoader.Dismiss(progress);
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success(isAddNew ? "Create" : "Update", "Service Request"), ToastLength.Short).Show();
            Intent intent = new Intent();
            intent.PutExtra("servicerequest", JsonConvert.SerializeObject(result));
            SetResult(Result.Ok, intent);
            Finish();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // A cancelled pick or a result with no data leaves the request unchanged.
                if (resultCode != Result.Ok || data == null)
                {
                    return;
                }
                switch (requestCode)
                {
                    case RequestMasterAddress:
                        var master = string.IsNullOrEmpty(data.GetStringExtra("masterAddress")) ? null : JsonConvert.DeserializeObject<MasterAddressVM>(data.GetStringExtra("masterAddress"));
                        if (master != null && master.MasterAddressID > 0)
                        {
                            // The typed fields are read in first so the master address is applied
                            // over them; a city or zip the master lacks keeps the typed value.
                            ReadAddress();
                            RecordScreenHelper.ApplyMasterAddress(serviceRequest.IncidentAddress, master);
                            // Remembered so SaveAsync does not check a street that was just taken
                            // from the master list.
                            masterStreet = serviceRequest.IncidentAddress.Address1;
                            ShowAddress();
                        }
                        break;
                    case RequestAssignedTo:
                        // A missing "employee" extra becomes an empty string, which deserializes
                        // to null, so the current assignment is kept.
                        var assignedTo = JsonConvert.DeserializeObject<LookupVM>(data.GetStringExtra("employee") ?? string.Empty);
                        if (assignedTo != null)
                        {
                            serviceRequest.AssignedTo = assignedTo.Id;
                            // The model and the label are set together, so validation and the
                            // screen show the same employee.
                            serviceRequest.AssignedToEmployee = txtAssignedTo.Text = assignedTo.Text;
                        }
                        break;
                    case RequestCompletedBy:
                        var completedBy = JsonConvert.DeserializeObject<LookupVM>(data.GetStringExtra("employee") ?? string.Empty);
                        if (completedBy != null)
                        {
                            serviceRequest.CompletedBy = completedBy.Id;
                            serviceRequest.CompletedByEmployee = txtCompletedBy.Text = completedBy.Text;
                        }
                        break;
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
