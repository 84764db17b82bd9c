/*
 * Builds the work order header form and saves it. OnCreate calls ReadExtras, SetToolBar, InItViews
 * and InItFormAsync in that order: the toolbar title needs isAddNew from ReadExtras, and the async
 * form load needs the views. Editing happens on basicInfo, a copy of the header that the text
 * fields and pickers write into, while workOrder keeps its assets, its custom fields and every
 * field the form does not show. Picker handlers check isBinding and isInitialFill, so filling the
 * lists does not overwrite the model, and a department or type change clears values the new lists
 * do not offer. Saving reads the text fields, runs ValidateForm and the custom field checks,
 * copies basicInfo back with UpdateWO and sends the order to the service.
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
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using FluentValidation.Results;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Helpers.Extensions;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Creates a work order or edits the header of an existing one. Callers pass the model as JSON
    /// under "workOrder" (list +, WOInfo edit, SR, asset detail). The inspection and condition
    /// assessment detail screens pass "ModuleName" and the record's asset under "asset" instead,
    /// and link the new order themselves from the returned "workorder". A new order gets its
    /// number from WorkOrderService.GetNextNumber; the result goes back as JSON under "workorder"
    /// with Result.Ok.
    /// </summary>
    [Activity(Label = "WorkOrderAddActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class WorkOrderAddActivity : AppCompatActivity
    {
        /// <summary>
        /// Request code for the address picker, matched in OnActivityResult.
        /// </summary>
        private const int RequestAddress = 301;

        #region Fields
        private WorkOrderService workOrderService;
        private LookupService lookupService;
        /// <summary>
        /// The order being created or edited. After ReadExtras neither it nor its asset and custom
        /// field lists are null.
        /// </summary>
        private WorkOrderVM workOrder;
        /// <summary>
        /// Edit copy of the header. Pickers and text fields write here, and SaveWorkOrderAsync
        /// copies it into workOrder.
        /// </summary>
        private WorkOrderBasicInfoVM basicInfo = new WorkOrderBasicInfoVM();
        /// <summary>
        /// Gets its text rules once, in ConfigureValidation, after the captions are loaded.
        /// </summary>
        private QuarevikValidator<WorkOrderBasicInfoVM> woValidator = new QuarevikValidator<WorkOrderBasicInfoVM>();
        /// <summary>
        /// Replaced on every custom field load, so the rules of a previous task's fields do not
        /// stay.
        /// </summary>
        private CustomFieldValidator customFieldValidator = new CustomFieldValidator();
        private List<EntityCaptionVM> entityCaptions = new List<EntityCaptionVM>();
        /// <summary>
        /// Null for edits, and until GetAutoNumberFormatAsync succeeds. SetFieldValues treats null
        /// as not locked.
        /// </summary>
        private AutoNumberFormatVM autoNumberFormat;
        private ProgressDialog progress;
        private string moduleName = string.Empty;
        /// <summary>
        /// True when the order has no WOID yet.
        /// </summary>
        private bool isAddNew;
        /// <summary>
        /// The add permission for new orders and the modify permission for edits. It controls both
        /// the save button and the save itself.
        /// </summary>
        private bool isUserAllowed;
        /// <summary>
        /// True only when a new order's task has custom fields. It tells the save to read the
        /// custom field fragment.
        /// </summary>
        private bool hasUDF;
        /// <summary>
        /// True while pickers are being filled. Selections raised by filling them are not user
        /// changes and leave the model as it is.
        /// </summary>
        private bool isBinding = true;
        /// <summary>True only while the form is first filled from the order.</summary>
        private bool isInitialFill = true;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private Button btnSave;
        private EditText etNumber, etDate, etStartDate, etEndDate, etDescription, etNotes;
        private Spinner spnPriority, spnDepartment, spnDivision, spnType, spnMainTask, spnCrew, spnSupervisor, spnLeadWorker, spnRequester;
        private TextView txtAddress, txtAddressPick, txtAssets, txtAssetsLabel, txtCustomFieldsLabel;
        private FrameLayout customFieldFrame;

        /// <summary>
        /// The rows behind each picker, kept so that a selected position maps back to its row
        /// through WOFormHelper.RowAt.
        /// </summary>
        private List<LookupVM> priorities, departments, divisions, types, mainTasks, crews, supervisors, leadWorkers, requesters;
        #endregion

        public WorkOrderAddActivity()
        {
            workOrderService = WorkOrderService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_workorder_add);

                ReadExtras();
                SetToolBar();
                InItViews();
                // InItFormAsync is async void, so an exception after its first await does not
                // reach the catch below; the method catches its own errors.
                InItFormAsync();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// "workOrder" carries the model to create or edit; without it a new order starts as New,
        /// Medium, dated now. An "asset" extra (inspection, condition assessment) becomes the
        /// order's asset and, when the order has no address yet, gives it the asset's address.
        /// </summary>
        private void ReadExtras()
        {
            string woJson = Intent.GetStringExtra("workOrder");
            if (!string.IsNullOrWhiteSpace(woJson))
            {
                // An empty or whitespace extra leaves workOrder null, and the defaults below are
                // used.
                workOrder = JsonConvert.DeserializeObject<WorkOrderVM>(woJson);
            }
            if (workOrder == null)
            {
                workOrder = new WorkOrderVM
                {
                    WOID = 0,
                    WOStatus = "New",
                    WODate = DateTime.Now,
                    WOPriority = "Medium"
                };
            }
            // Later steps add to, filter and count these lists, so null lists become empty ones.
            if (workOrder.WorkOrderAssets == null) workOrder.WorkOrderAssets = new List<WorkOrderAssetVM>();
            if (workOrder.CustomFields == null) workOrder.CustomFields = new List<CustomFieldVM>();

            moduleName = Intent.GetStringExtra("ModuleName") ?? string.Empty;
            string assetJson = Intent.GetStringExtra("asset");
            if (!string.IsNullOrWhiteSpace(assetJson))
            {
                // The inspection sends a CommonAssetVM and the assessment a CAAssetVM; both carry
                // the fields read here.
                var asset = JsonConvert.DeserializeObject<CommonAssetVM>(assetJson);
                // An asset without a positive AssetID is ignored.
                if (asset != null && asset.AssetID > 0)
                {
                    // The asset is skipped when the order already lists it, so it is not added
                    // twice.
                    if (!workOrder.WorkOrderAssets.Any(a => a.AssetID == asset.AssetID))
                    {
                        workOrder.WorkOrderAssets.Add(new WorkOrderAssetVM
                        {
                            AssetID = asset.AssetID,
                            AssetNumber = asset.AssetNumber,
                            AssetName = asset.AssetName,
                            AMClass = asset.AMClass,
                            AMCategory = asset.Category,
                            Department = asset.Department,
                            UniqueValue = asset.UniqueValue,
                            ShapeFileId = asset.ShapeFileId,
                            Address = asset.Address
                        });
                    }
                    // An address whose text is only whitespace counts as empty and is replaced as
                    // well.
                    if (asset.Address != null && IsAddressEmpty(workOrder.Address))
                    {
                        workOrder.Address = asset.Address;
                        // A positive asset address id is kept; 0 or less becomes null.
                        workOrder.AddressID = asset.Address.AddressID > 0 ? (int?)asset.Address.AddressID : null;
                    }
                }
            }
            isAddNew = workOrder.WOID == 0;
            // A passed-in new order that lacks a status, date or priority gets the same defaults
            // as a blank one.
            if (isAddNew)
            {
                if (string.IsNullOrEmpty(workOrder.WOStatus)) workOrder.WOStatus = "New";
                if (workOrder.WODate == null) workOrder.WODate = DateTime.Now;
                if (string.IsNullOrEmpty(workOrder.WOPriority)) workOrder.WOPriority = "Medium";
            }
        }

        private static bool IsAddressEmpty(AddressVM address)
        {
            // Only the Address text is checked. Other parts, such as city or zip, do not make an
            // address count as present.
            return address == null || string.IsNullOrWhiteSpace(address.Address);
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.woAddToolbar);
            btnSave = FindViewById<Button>(Resource.Id.btnSaveWorkOrder);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = isAddNew ? GetString(Resource.String.wo_add_title_new) : GetString(Resource.String.wo_add_title_edit);
            toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
            SetSupportActionBar(toolbar);
            if (SupportActionBar != null)
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // Leaving through the arrow returns no result, so the caller keeps its record.
            toolbar.NavigationClick += delegate
            {
                Finish();
            };
            // An error thrown by the save closes the progress dialog before the message appears,
            // so the form stays usable.
            btnSave.Click += async (sender, e) =>
            {
                try
                {
                    await SaveWorkOrderAsync();
                }
                catch (Exception ex)
                {
                    ProgressBarLoader.Dismiss(progress);
                    string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
        }

        private void InItViews()
        {
            etNumber = FindViewById<EditText>(Resource.Id.etWONumber);
            etDate = FindViewById<EditText>(Resource.Id.etWODate);
            etStartDate = FindViewById<EditText>(Resource.Id.etWOStartDate);
            etEndDate = FindViewById<EditText>(Resource.Id.etWOEndDate);
            etDescription = FindViewById<EditText>(Resource.Id.etWODescription);
            etNotes = FindViewById<EditText>(Resource.Id.etWONotes);
            spnPriority = FindViewById<Spinner>(Resource.Id.ddlWOPriority);
            spnDepartment = FindViewById<Spinner>(Resource.Id.ddlWODepartment);
            spnDivision = FindViewById<Spinner>(Resource.Id.ddlWODivision);
            spnType = FindViewById<Spinner>(Resource.Id.ddlWOType);
            spnMainTask = FindViewById<Spinner>(Resource.Id.ddlWOMainTask);
            spnCrew = FindViewById<Spinner>(Resource.Id.ddlWOCrew);
            spnSupervisor = FindViewById<Spinner>(Resource.Id.ddlWOSupervisor);
            spnLeadWorker = FindViewById<Spinner>(Resource.Id.ddlWOLeadWorker);
            spnRequester = FindViewById<Spinner>(Resource.Id.ddlWORequester);
            txtAddress = FindViewById<TextView>(Resource.Id.txtWOAddress);
            txtAddressPick = FindViewById<TextView>(Resource.Id.txtWOAddressPick);
            txtAssets = FindViewById<TextView>(Resource.Id.txtWOAssets);
            txtAssetsLabel = FindViewById<TextView>(Resource.Id.lblWOAssets);
            txtCustomFieldsLabel = FindViewById<TextView>(Resource.Id.lblWOCustomFields);
            customFieldFrame = FindViewById<FrameLayout>(Resource.Id.woAddCustomFieldFragment);

            // Each date field opens a picker when tapped and takes its text from the chosen date.
            etDate.Click += (sender, e) => PickDate(etDate);
            etStartDate.Click += (sender, e) => PickDate(etStartDate);
            etEndDate.Click += (sender, e) => PickDate(etEndDate);

            txtAddressPick.Click += (sender, e) =>
            {
                try
                {
                    // Only the picked master address comes back; OnActivityResult reads it.
                    Intent intent = new Intent(this, typeof(AddressPickerActivity));
                    intent.PutExtra("entity", "WorkOrder");
                    StartActivityForResult(intent, RequestAddress);
                }
                catch (Exception ex)
                {
                    string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        private void PickDate(EditText target)
        {
            DatePickerHelper fragment = DatePickerHelper.NewInstance(delegate (DateTime time)
            {
                // The date is written as text, and ReadTextFields and ValidateForm read it back
                // from the field.
                target.Text = WOFormHelper.FormatDate(time);
            }, false);
            fragment.Show(SupportFragmentManager, null);
        }

        /// <summary>
        /// Loads what the form needs, in order: lookups and captions, the next number for a new
        /// order, then the model's values, the pickers, the validation rules and, for a new order,
        /// the custom fields of its task.
        /// </summary>
        private async void InItFormAsync()
        {
            // Shown until the form is ready or a step fails; both paths dismiss it.
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // Lookups must be loaded before the pickers are built from them.
                await lookupService.FetchMasterLookups(false, new string[] { "WOPriority", "Employees", "Departments", "WOTypes", "Tasks", "Crews" });
                // Captions must be present before SetCaptions, ConfigureValidation and
                // ValidateForm read them. A null result becomes an empty list.
                entityCaptions = lookupService.FetchEntityCaptions("WorkOrder") ?? new List<EntityCaptionVM>();

                if (isAddNew)
                {
                    isUserAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_ADD);
                    // Runs before MapBasicInfo, so the fetched number reaches the form.
                    await GetAutoNumberFormatAsync();
                    // A new order without a department takes the signed-in employee's.
                    LoggedInEmployeeVM employee = Config.MasterLookups.LoggedInEmployee;
                    // Only a new order without a parent department takes the employee's. An order
                    // that already has one keeps its own division as well.
                    if (workOrder.ParentDivisionID == null && employee != null && employee.EmployeeID > 0)
                    {
                        workOrder.ParentDivisionID = employee.ParentDivisionID;
                        workOrder.ParentDivision = employee.ParentDivision;
                        workOrder.DivisionID = employee.DivisionID;
                        workOrder.Division = employee.Division;
                    }
                }
                else
                {
                    isUserAllowed = QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_MODIFY);
                }

                // MapBasicInfo must run before SetFieldValues and BindPickers, which both read
                // basicInfo.
                MapBasicInfo();
                SetCaptions();
                SetFieldValues();
                BindPickers();
                ConfigureValidation();
                if (isAddNew)
                {
                    // Loads the custom fields for the department, type and task selected at this
                    // point.
                    await SetCustomFieldsAsync();
                }
                else
                {
                    // Custom fields of an existing order are edited from its UDF tab.
                    hasUDF = false;
                    txtCustomFieldsLabel.Visibility = ViewStates.Gone;
                    customFieldFrame.Visibility = ViewStates.Gone;
                }
                // Without permission the form can still be viewed, but it cannot be saved from
                // this button.
                btnSave.Enabled = isUserAllowed;
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// A number the service cannot give is reported, and the form stays usable with the
        /// number typed by hand.
        /// </summary>
        private async Task GetAutoNumberFormatAsync()
        {
            try
            {
                // Asked for new orders only.
                autoNumberFormat = await workOrderService.GetNextNumber();
                // For example, with AutoGenerate on and an empty number, the form gets NextID. A
                // number already on the passed order is kept.
                if (autoNumberFormat != null && autoNumberFormat.AutoGenerate && string.IsNullOrWhiteSpace(workOrder.WONumber))
                {
                    workOrder.WONumber = autoNumberFormat.NextID;
                }
            }
            catch (Exception ex)
            {
                // Null makes the number field editable again in SetFieldValues.
                autoNumberFormat = null;
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Copies every header field into the edit form, so WorkOrderVM.UpdateWO later writes back
        /// the fields this screen does not show unchanged.
        /// </summary>
        private void MapBasicInfo()
        {
            // Dates become text in the form's format; every other field is copied as it is.
            basicInfo.ID = workOrder.ID;
            basicInfo.WOID = workOrder.WOID;
            basicInfo.WONumber = workOrder.WONumber;
            basicInfo.RequestedBy = workOrder.RequestedBy;
            basicInfo.Requester = workOrder.Requester;
            basicInfo.WOPriority = workOrder.WOPriority;
            basicInfo.WOStatus = workOrder.WOStatus;
            basicInfo.ReopenSR = workOrder.ReopenSR;
            basicInfo.WODate = WOFormHelper.FormatDate(workOrder.WODate);
            basicInfo.ParentDivisionID = workOrder.ParentDivisionID;
            basicInfo.ParentDivision = workOrder.ParentDivision;
            basicInfo.DivisionID = workOrder.DivisionID;
            basicInfo.Division = workOrder.Division;
            basicInfo.WOTypeID = workOrder.WOTypeID;
            basicInfo.WOType = workOrder.WOType;
            basicInfo.LeadWorkerID = workOrder.LeadWorkerID;
            basicInfo.LeadWorker = workOrder.LeadWorker;
            basicInfo.SupervisorID = workOrder.SupervisorID;
            basicInfo.Supervisor = workOrder.Supervisor;
            basicInfo.Address = workOrder.Address;
            basicInfo.AddressID = workOrder.AddressID;
            basicInfo.MainTaskID = workOrder.MainTaskID;
            basicInfo.MainTask = workOrder.MainTask;
            basicInfo.CrewID = workOrder.CrewID;
            basicInfo.Crew = workOrder.Crew;
            basicInfo.CauseID = workOrder.CauseID;
            basicInfo.Cause = workOrder.Cause;
            basicInfo.ProjectID = workOrder.ProjectID;
            basicInfo.Project = workOrder.Project;
            basicInfo.Downtime = workOrder.Downtime;
            basicInfo.ShutDown = workOrder.ShutDown;
            basicInfo.Lockout = workOrder.Lockout;
            basicInfo.InterruptService = workOrder.InterruptService;
            basicInfo.Safety = workOrder.Safety;
            basicInfo.WOStartDate = WOFormHelper.FormatDate(workOrder.WOStartDate);
            basicInfo.WOEndDate = WOFormHelper.FormatDate(workOrder.WOEndDate);
            basicInfo.Comments = workOrder.Comments;
            basicInfo.WODescription = workOrder.WODescription;
            basicInfo.DomainID = workOrder.DomainID;
            basicInfo.Location = workOrder.Location;
            basicInfo.CraftID = workOrder.CraftID;
            basicInfo.CraftName = workOrder.CraftName;
            basicInfo.ResolutionID = workOrder.ResolutionID;
            basicInfo.Resolution = workOrder.Resolution;
            basicInfo.RoleID = workOrder.RoleID;
            basicInfo.RoleName = workOrder.RoleName;
            basicInfo.BusinessImpact = workOrder.BusinessImpact;
            basicInfo.BILevel = workOrder.BILevel;
            basicInfo.BILevelValue = workOrder.BILevelValue;
            basicInfo.SafetyImpact = workOrder.SafetyImpact;
            basicInfo.SafetyImpactValue = workOrder.SafetyImpactValue;
        }

        /// <summary>
        /// Field labels come from the work order's entity captions when the company has them.
        /// </summary>
        private void SetCaptions()
        {
            // Each key is the model field that the caption belongs to, such as ParentDivisionID
            // for the department label.
            SetLabel(Resource.Id.lblWONumber, "WONumber");
            SetLabel(Resource.Id.lblWODate, "WODate");
            SetLabel(Resource.Id.lblWOPriority, "WOPriority");
            SetLabel(Resource.Id.lblWODepartment, "ParentDivisionID");
            SetLabel(Resource.Id.lblWODivision, "DivisionID");
            SetLabel(Resource.Id.lblWOType, "WOTypeID");
            SetLabel(Resource.Id.lblWOMainTask, "MainTaskID");
            SetLabel(Resource.Id.lblWOCrew, "CrewID");
            SetLabel(Resource.Id.lblWOSupervisor, "SupervisorID");
            SetLabel(Resource.Id.lblWOLeadWorker, "LeadWorkerID");
            SetLabel(Resource.Id.lblWORequester, "RequestedBy");
            SetLabel(Resource.Id.lblWOStartDate, "WOStartDate");
            SetLabel(Resource.Id.lblWOEndDate, "WOEndDate");
            SetLabel(Resource.Id.lblWOAddress, "AddressID");
            SetLabel(Resource.Id.lblWODescription, "WODescription");
            SetLabel(Resource.Id.lblWONotes, "Comments");
        }

        private void SetLabel(int labelId, string field)
        {
            TextView label = FindViewById<TextView>(labelId);
            // The layout's text is the fallback, so a label without an entity caption keeps its
            // default.
            label.Text = WOFormHelper.Caption(entityCaptions, field, label.Text);
        }

        private void SetFieldValues()
        {
            // For example, a new order with a locked format shows NextID and cannot be edited,
            // while an unlocked or missing format leaves the field editable.
            etNumber.Text = basicInfo.WONumber;
            // A locked auto number (and every offline number) is not typed by hand; an existing
            // order keeps its number.
            etNumber.Enabled = isAddNew && !(autoNumberFormat != null && autoNumberFormat.IsLocked);
            etDate.Text = basicInfo.WODate;
            etStartDate.Text = basicInfo.WOStartDate;
            etEndDate.Text = basicInfo.WOEndDate;
            etDescription.Text = basicInfo.WODescription;
            etNotes.Text = basicInfo.Comments;
            ShowAddress();

            // Null entries are left out of the list shown.
            var assets = workOrder.WorkOrderAssets.Where(a => a != null).ToList();
            // The label and the list hide together when the order has no assets.
            txtAssetsLabel.Visibility = txtAssets.Visibility = assets.Any() ? ViewStates.Visible : ViewStates.Gone;
            // One line per asset, such as "A-100 - Pump" when the asset has a number, or just the
            // name when it has none.
            txtAssets.Text = string.Join("\n", assets.Select(a => string.IsNullOrEmpty(a.AssetNumber) ? a.AssetName : a.AssetNumber + " - " + a.AssetName));
        }

        private void ShowAddress()
        {
            // Shows the address text trimmed, or the no-address string when the address is empty.
            txtAddress.Text = IsAddressEmpty(basicInfo.Address) ? GetString(Resource.String.wo_add_no_address) : basicInfo.Address.Address.Trim();
        }

        private List<int?> SelectedDepartmentIds()
        {
            var ids = new List<int?>();
            // For example, parent 4 with division 0 gives [4], parent 4 with division 9 gives [4,
            // 9], and neither gives an empty list.
            if (basicInfo.ParentDivisionID.GetValueOrDefault() > 0) ids.Add(basicInfo.ParentDivisionID);
            if (basicInfo.DivisionID.GetValueOrDefault() > 0) ids.Add(basicInfo.DivisionID);
            return ids;
        }

        /// <summary>
        /// Handlers are attached before the pickers are filled; isBinding keeps the selections
        /// raised while filling from changing the model, and it is cleared once the posted
        /// selections have run.
        /// </summary>
        private void BindPickers()
        {
            isBinding = true;
            // The handlers only check isBinding, so they can be attached before any list is set.
            BindPickerEvents();

            // Priority matches on OptionID or on Text, since the order may store either.
            priorities = WOFormHelper.BindPicker(this, spnPriority, lookupService.GetOptions("WOPriority"), r => r.OptionID == basicInfo.WOPriority || r.Text == basicInfo.WOPriority);
            departments = WOFormHelper.BindPicker(this, spnDepartment, lookupService.GetDepartments(), r => r.Id == basicInfo.ParentDivisionID);
            // Built after the departments so that the division, type, task and crew lists follow
            // the selected department.
            BindDepartmentChildren();
            supervisors = WOFormHelper.BindPicker(this, spnSupervisor, lookupService.GetSupervisors("WorkOrder"), r => r.Id == basicInfo.SupervisorID);
            leadWorkers = WOFormHelper.BindPicker(this, spnLeadWorker, lookupService.GetLeadWorkers("WorkOrder"), r => r.Id == basicInfo.LeadWorkerID);
            requesters = WOFormHelper.BindPicker(this, spnRequester, lookupService.GetEmployeeLookupVM(e => e.IsActive != false), r => r.Id == basicInfo.RequestedBy);
            // From here on, KeepOrClear clears held values instead of adding them to the lists.
            isInitialFill = false;

            // Posting to spnPriority's queue covers every picker, since all the views share the UI
            // thread's queue.
            spnPriority.Post(() => isBinding = false);
        }

        /// <summary>
        /// Division, type, task and crew lists depend on the department (and tasks on the type).
        /// While the form is first filled, the order's own values stay selected even when the
        /// lists no longer offer them; after the user changes a department or type, a held value
        /// that is not in the rebuilt list is cleared.
        /// </summary>
        private void BindDepartmentChildren()
        {
            // With no department there are no divisions to offer.
            var divisionList = basicInfo.ParentDivisionID.GetValueOrDefault() > 0 ? lookupService.GetDepartments(basicInfo.ParentDivisionID).ToList() : new List<LookupVM>();
            int? divisionID = basicInfo.DivisionID; string division = basicInfo.Division;
            // KeepOrClear may add the held division to the list, or clear it, before the picker is
            // filled.
            KeepOrClear(divisionList, ref divisionID, ref division);
            basicInfo.DivisionID = divisionID; basicInfo.Division = division;
            divisions = WOFormHelper.BindPicker(this, spnDivision, divisionList, r => r.Id == basicInfo.DivisionID);

            var deptIds = SelectedDepartmentIds();
            // Types depend on the department ids, so a department change can clear the held type.
            var typeList = lookupService.GetWOTypes(deptIds, false).ToList();
            int? typeID = basicInfo.WOTypeID; string type = basicInfo.WOType;
            KeepOrClear(typeList, ref typeID, ref type);
            basicInfo.WOTypeID = typeID; basicInfo.WOType = type;
            types = WOFormHelper.BindPicker(this, spnType, typeList, r => r.Id == basicInfo.WOTypeID);

            // Tasks depend on both the departments and the type settled just above, so they are
            // built after it.
            BindMainTasks();

            // Without a department, crews come from GetCrews(null, true) instead of a department
            // filter.
            var crewList = (deptIds.Any() ? lookupService.GetCrews(deptIds) : lookupService.GetCrews(null, true)).ToList();
            int? crewID = basicInfo.CrewID; string crew = basicInfo.Crew;
            KeepOrClear(crewList, ref crewID, ref crew);
            basicInfo.CrewID = crewID; basicInfo.Crew = crew;
            crews = WOFormHelper.BindPicker(this, spnCrew, crewList, r => r.Id == basicInfo.CrewID);
        }

        private void BindMainTasks()
        {
            // Rebuilt on its own when only the type changes.
            var taskList = lookupService.GetWOTasks(SelectedDepartmentIds(), basicInfo.WOTypeID).ToList();
            int? taskID = basicInfo.MainTaskID; string task = basicInfo.MainTask;
            KeepOrClear(taskList, ref taskID, ref task);
            basicInfo.MainTaskID = taskID; basicInfo.MainTask = task;
            mainTasks = WOFormHelper.BindPicker(this, spnMainTask, taskList, r => r.Id == basicInfo.MainTaskID);
        }

        /// <summary>
        /// Dependent pickers rebuilt after a user change raise selections of their own; those are
        /// not user changes either.
        /// </summary>
        private void RebindWithoutEvents(Action rebind)
        {
            isBinding = true;
            rebind();
            spnPriority.Post(() => isBinding = false);
        }

        private void KeepOrClear(List<LookupVM> list, ref int? id, ref string text)
        {
            // For example, held division 7 with list [3, 5]: on the first fill, 7 is added at the
            // top with its stored text; later it becomes null. A held value of 0 or null, or a 7
            // already listed, leaves everything as it is.
            int held = id.GetValueOrDefault();
            if (held <= 0 || list.Any(r => r.Id == held))
                return;
            if (isInitialFill)
            {
                // Putting it at index 0 keeps the order's own value visible and selectable.
                list.Insert(0, new LookupVM { Id = held, Text = text });
            }
            else
            {
                id = null;
                text = null;
            }
        }

        private void BindPickerEvents()
        {
            spnPriority.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(priorities, e.Position);
                // OptionID is stored when present, otherwise the row text. No row at the position
                // clears the priority.
                basicInfo.WOPriority = row != null ? (row.OptionID ?? row.Text) : null;
            };
            spnDepartment.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(departments, e.Position);
                int? id = row != null ? (int?)row.Id : null;
                // Reselecting the same department changes nothing, so its dependent pickers keep
                // their values.
                if (id == basicInfo.ParentDivisionID) return;
                basicInfo.ParentDivisionID = id;
                basicInfo.ParentDivision = row?.Text;
                // The division belongs to the old department, so it is cleared before the
                // dependent lists are rebuilt. Type, task and crew are cleared there only if the
                // new lists drop them.
                basicInfo.DivisionID = null;
                basicInfo.Division = null;
                // Rebuilding fires the dependent pickers' own selections, which
                // RebindWithoutEvents keeps out of the model.
                RebindWithoutEvents(BindDepartmentChildren);
            };
            spnDivision.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(divisions, e.Position);
                basicInfo.DivisionID = row != null ? (int?)row.Id : null;
                basicInfo.Division = row?.Text;
            };
            spnType.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(types, e.Position);
                int? id = row != null ? (int?)row.Id : null;
                // A type change rebuilds only the task list.
                if (id == basicInfo.WOTypeID) return;
                basicInfo.WOTypeID = id;
                basicInfo.WOType = row?.Text;
                RebindWithoutEvents(BindMainTasks);
            };
            // This handler is async void; SetCustomFieldsAsync catches its own errors.
            spnMainTask.ItemSelected += async (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(mainTasks, e.Position);
                int? id = row != null ? (int?)row.Id : null;
                if (id == basicInfo.MainTaskID) return;
                basicInfo.MainTaskID = id;
                basicInfo.MainTask = row?.Text;
                // The task decides which custom fields a new order has.
                if (isAddNew)
                {
                    // Custom fields already entered for the previous task are replaced by the new
                    // task's fields.
                    await SetCustomFieldsAsync();
                }
            };
            spnCrew.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(crews, e.Position);
                basicInfo.CrewID = row != null ? (int?)row.Id : null;
                basicInfo.Crew = row?.Text;
            };
            spnSupervisor.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(supervisors, e.Position);
                basicInfo.SupervisorID = row != null ? (int?)row.Id : null;
                basicInfo.Supervisor = row?.Text;
            };
            spnLeadWorker.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(leadWorkers, e.Position);
                basicInfo.LeadWorkerID = row != null ? (int?)row.Id : null;
                basicInfo.LeadWorker = row?.Text;
                // The lead worker is stored first, because PopulateSupervisor reads it from
                // basicInfo.
                PopulateSupervisor();
            };
            spnRequester.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(requesters, e.Position);
                basicInfo.RequestedBy = row != null ? (int?)row.Id : null;
                basicInfo.Requester = row?.Text;
            };
        }

        /// <summary>
        /// A lead worker brings their supervisor along, but only while no supervisor is chosen.
        /// </summary>
        private void PopulateSupervisor()
        {
            try
            {
                // For example, with no supervisor and lead worker 12, the supervisor of 12 is
                // looked up. A supervisor already chosen is kept.
                if (basicInfo.SupervisorID.GetValueOrDefault() <= 0 && basicInfo.LeadWorkerID.GetValueOrDefault() > 0)
                {
                    var supervisor = lookupService.GetSupervisorByLead(basicInfo.LeadWorkerID.Value);
                    if (supervisor != null)
                    {
                        basicInfo.SupervisorID = supervisor.EmployeeID;
                        basicInfo.Supervisor = supervisor.FullName;
                        // FindIndex gives -1 when the supervisor is not among the picker's rows;
                        // the model still holds the looked-up supervisor in that case.
                        int index = supervisors.FindIndex(r => r.Id == supervisor.EmployeeID);
                        // SetSelection later raises the supervisor picker's own handler, which
                        // writes the same row back into basicInfo.
                        if (index > 0) spnSupervisor.SetSelection(index);
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Text rules come from the work order captions (required, length, date). Picker fields
        /// are checked in ValidateForm against the same captions.
        /// </summary>
        private void ConfigureValidation()
        {
            // The rules check the text values that ReadTextFields copies into basicInfo at save
            // time.
            RecordScreenHelper.AddRule(woValidator, s => s.WONumber, entityCaptions, "WONumber");
            RecordScreenHelper.AddRule(woValidator, s => s.WODate, entityCaptions, "WODate");
            RecordScreenHelper.AddRule(woValidator, s => s.WOStartDate, entityCaptions, "WOStartDate");
            RecordScreenHelper.AddRule(woValidator, s => s.WOEndDate, entityCaptions, "WOEndDate");
            RecordScreenHelper.AddRule(woValidator, s => s.WODescription, entityCaptions, "WODescription");
            RecordScreenHelper.AddRule(woValidator, s => s.Comments, entityCaptions, "Comments");
        }

        private async Task SetCustomFieldsAsync()
        {
            try
            {
                // The division is used when it is positive; otherwise the parent department is
                // used, which may be null.
                int? deptId = basicInfo.DivisionID.GetValueOrDefault() > 0 ? basicInfo.DivisionID : basicInfo.ParentDivisionID;
                var fields = await lookupService.FetchCustomFields("WorkOrder", null, basicInfo.MainTaskID, deptId, basicInfo.WOTypeID);
                // Fields of a previous task are dropped with the old list.
                workOrder.CustomFields = fields != null ? fields.ToList() : new List<CustomFieldVM>();
                customFieldValidator = new CustomFieldValidator();
                foreach (CustomFieldVM cf in workOrder.CustomFields)
                {
                    // One set of rules per field, each reading the field's first data value.
                    customFieldValidator.AddCustomFieldValidations(x => x.CustomFieldData[0].FieldValue, cf);
                }
                hasUDF = workOrder.CustomFields.Any();
                // The label and the frame hide together when the task has no custom fields.
                txtCustomFieldsLabel.Visibility = customFieldFrame.Visibility = hasUDF ? ViewStates.Visible : ViewStates.Gone;
                Android.Support.V4.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                // The fragment is replaced even for an empty list. The tag is how
                // SaveWorkOrderAsync finds it, and ToList gives the fragment its own list.
                ft.Replace(Resource.Id.woAddCustomFieldFragment, new CustomFieldsFragment(workOrder.CustomFields.ToList(), true), "CustomFields");
                ft.Commit();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void ReadTextFields()
        {
            // Number and dates are trimmed, while description and notes keep their spaces. Null
            // text becomes empty.
            basicInfo.WONumber = etNumber.Text?.Trim() ?? string.Empty;
            basicInfo.WODate = etDate.Text?.Trim() ?? string.Empty;
            basicInfo.WOStartDate = etStartDate.Text?.Trim() ?? string.Empty;
            basicInfo.WOEndDate = etEndDate.Text?.Trim() ?? string.Empty;
            basicInfo.WODescription = etDescription.Text ?? string.Empty;
            basicInfo.Comments = etNotes.Text ?? string.Empty;
        }

        /// <summary>
        /// Collects every message: caption rules, the fields the form always needs (number, date,
        /// priority), picker fields the captions mark as required, and the date order.
        /// </summary>
        private List<string> ValidateForm()
        {
            var messages = new List<string>();
            // The caption rules from ConfigureValidation run first.
            ValidationResult result = woValidator.Validate(basicInfo);
            messages.AddRange(RecordScreenHelper.Messages(result));

            // Number, date and priority are always needed. The caption rule above already reports
            // an empty number or date when the company marks it required; the priority is a
            // picker and is checked here only.
            foreach (var (field, label, hasValue) in new[]
            {
                ("WONumber", Resource.String.wo_add_lbl_number, !string.IsNullOrWhiteSpace(basicInfo.WONumber)),
                ("WODate", Resource.String.wo_add_lbl_date, !string.IsNullOrWhiteSpace(basicInfo.WODate)),
                ("WOPriority", Resource.String.wo_add_lbl_priority, !string.IsNullOrWhiteSpace(basicInfo.WOPriority))
            })
            {
                bool captionRequired = entityCaptions.Any(c => c.Field == field && c.IsRequired);
                // For example, an empty number is reported here unless a caption marks WONumber
                // required, in which case the rule above already reported it. An empty priority is
                // reported here in every case.
                if (!hasValue && !(captionRequired && field != "WOPriority"))
                    messages.Add(WOFormHelper.Caption(entityCaptions, field, GetString(label)) + " " + GetString(Resource.String.wo_msg_is_required));
            }

            foreach (var (field, hasValue) in new[]
            {
                ("ParentDivisionID", basicInfo.ParentDivisionID.GetValueOrDefault() > 0),
                ("DivisionID", basicInfo.DivisionID.GetValueOrDefault() > 0),
                ("WOTypeID", basicInfo.WOTypeID.GetValueOrDefault() > 0),
                ("MainTaskID", basicInfo.MainTaskID.GetValueOrDefault() > 0),
                ("CrewID", basicInfo.CrewID.GetValueOrDefault() > 0),
                ("SupervisorID", basicInfo.SupervisorID.GetValueOrDefault() > 0),
                ("LeadWorkerID", basicInfo.LeadWorkerID.GetValueOrDefault() > 0),
                ("RequestedBy", basicInfo.RequestedBy.GetValueOrDefault() > 0),
                ("AddressID", !IsAddressEmpty(basicInfo.Address))
            })
            {
                // A null result adds nothing.
                string message = WOFormHelper.RequiredMessage(entityCaptions, field, hasValue);
                if (message != null) messages.Add(message);
            }

            // Each of the three date texts is checked, and a bad one is reported with that field's
            // label.
            foreach (var (text, label) in new[] { (basicInfo.WODate, Resource.String.wo_add_lbl_date), (basicInfo.WOStartDate, Resource.String.wo_add_lbl_start_date), (basicInfo.WOEndDate, Resource.String.wo_add_lbl_end_date) })
            {
                if (!WOFormHelper.IsValidDate(text))
                    messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(label));
            }
            var start = WOFormHelper.ParseDate(basicInfo.WOStartDate);
            var end = WOFormHelper.ParseDate(basicInfo.WOEndDate);
            // For example, a start on the 10th and an end on the 5th of the same month adds the
            // end-before-start message. A missing or unparsable date skips this comparison.
            if (start.HasValue && end.HasValue && end.Value < start.Value)
                messages.Add(GetString(Resource.String.wo_msg_end_before_start));
            // Distinct drops identical messages raised by more than one check.
            return messages.Distinct().ToList();
        }

        /// <summary>
        /// Validates, writes the form into the model and creates or updates it. On success the
        /// saved order goes back under "workorder" and the screen closes; otherwise the messages
        /// are shown and the screen stays.
        /// </summary>
        private async Task SaveWorkOrderAsync()
        {
            // Checked again here, although the button is already disabled without permission.
            if (!isUserAllowed)
            {
                DialogAlert.Show(this, QuarevikAMCaption.Get("Common", "MsgAccessDenied").ToLabel("MsgAccessDenied", GetString(Resource.String.wo_msg_access_denied)), QuarevikAMCaption.Get("Common", "TitleError"));
                return;
            }
            // The text fields are read into basicInfo first, since validation reads only
            // basicInfo.
            ReadTextFields();
            var messages = ValidateForm();
            if (messages.Any())
            {
                ShowErrorMessages(messages);
                return;
            }

            // Edits never reach the custom field step, because hasUDF stays false for them.
            if (isAddNew && hasUDF)
            {
                var customFieldFragment = SupportFragmentManager.FindFragmentByTag("CustomFields") as CustomFieldsFragment;
                if (customFieldFragment != null)
                {
                    // The first entry's key holds the edited fields, and its value holds their
                    // validation errors.
                    var updatedCustomFields = customFieldFragment.GetUpdatedCustomFields(customFieldValidator);
                    if (updatedCustomFields.Any())
                    {
                        // Any error shows all of that entry's messages and stops the save before
                        // the service is called.
                        if (updatedCustomFields.First().Value.Any())
                        {
                            ShowErrorMessages(updatedCustomFields.First().Value.Select(s => s.ErrorMessage).ToList());
                            return;
                        }
                        workOrder.CustomFields = updatedCustomFields.First().Key;
                    }
                }
            }

            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                // Copies the edited header into the order that is sent below.
                workOrder.UpdateWO(basicInfo);
                // UpdateWO takes the address but not its id; a picked master address is a new
                // address, so its id stays empty.
                workOrder.AddressID = basicInfo.AddressID;
                // A new order with DomainID 0 takes the configured domain when one is set.
                if (isAddNew && workOrder.DomainID == 0 && Config.DomainID.HasValue)
                {
                    workOrder.DomainID = Config.DomainID.Value;
                }

                WorkOrderVM saved = isAddNew
                    ? await workOrderService.CreateWorkOrder(workOrder)
                    : await workOrderService.UpdateWorkOrder(workOrder);
                // Closed before any result dialog, so the two do not overlap.
                ProgressBarLoader.Dismiss(progress);

                // No response is reported with the common not-found caption, or with the not-saved
                // text.
                if (saved == null)
                {
                    ShowErrorMessages(new List<string> { QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)) });
                    return;
                }
                // A server error message keeps the screen open, so the user can correct the form
                // and save again.
                if (!string.IsNullOrEmpty(saved.ErrorMessage))
                {
                    ShowErrorMessages(new List<string> { saved.ErrorMessage });
                    return;
                }

                Toast.MakeText(this, QuarevikAMExceptionHelper.Success(isAddNew ? "Create" : "Update", "Work Order"), ToastLength.Short).Show();
                Intent intent = new Intent(this, typeof(MainActivity));
                // The caller reads the saved order from "workorder" in lower case, unlike the
                // "workOrder" extra read in ReadExtras.
                intent.PutExtra("workorder", JsonConvert.SerializeObject(saved));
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

        private void ShowErrorMessages(List<string> messages)
        {
            // The empty callback means closing the dialog only returns to the form.
            DialogAlert.ShowErrorMessages(this, messages, () => { });
        }

        /// <summary>
        /// The address picker answers with the chosen master address under "masterAddress".
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // A cancelled pick or missing data leaves the address as it was.
                if (requestCode == RequestAddress && resultCode == Result.Ok && data != null)
                {
                    string json = data.GetStringExtra("masterAddress");
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        var master = JsonConvert.DeserializeObject<MasterAddressVM>(json);
                        // A master address with id -1 or blank text is ignored.
                        if (master != null && master.MasterAddressID != -1 && !string.IsNullOrWhiteSpace(master.Address))
                        {
                            // Only the street, city and zip are copied from the master address.
                            basicInfo.Address = new AddressVM
                            {
                                Address1 = master.Address,
                                City = master.City,
                                Zip = master.Zip
                            };
                            // Clearing the id keeps an old address id from being paired with the
                            // new text.
                            basicInfo.AddressID = null;
                            ShowAddress();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
    }
}
