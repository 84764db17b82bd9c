/*
 * Shows a form for one labour, equipment or contractor line and saves it through WorkOrderService
 * or ServiceRequestService, depending on "module". OnCreate reads the extras and makes a default
 * Labor line when none is passed. It copies the line into working fields (type, role, name, pay
 * type, trip) that the pickers change and the save reads. InItViews finds the views, hides fields
 * that do not apply and attaches the handlers, then BindFormAsync fills the pickers in dependency
 * order while isBinding keeps those handlers quiet. Afterwards, a type change rebinds roles, names
 * and pay types; a role change rebinds names; and a name or pay type change can set the unit cost.
 * SaveResourceAsync validates, builds a work order or service request line, and on success hands
 * the returned record back.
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
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Adds or edits a labour, equipment or contractor line of a work order or a service request.
    /// Callers pass "module" ("WorkOrder" or "ServiceRequest"), the record id under "entityID",
    /// its department under "departmentID" and, to edit, the line as a ResourceVM under "resource".
    /// A work order line is saved with CreateWOResource/UpdateWOResource and the order goes back
    /// under "workOrder"; a service request line with CreateSRResource/UpdateSRResource and the
    /// request goes back under "serviceRequest"; both with Result.Ok.
    /// </summary>
    [Activity(Label = "AddResourceActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = ConfigChanges.Orientation)]
    public class AddResourceActivity : AppCompatActivity
    {
        /// <summary>
        /// These raw values are stored in OptionID of the type rows and sent as ResourceType, and
        /// their order is the picker's order; TypeCaption supplies the displayed text.
        /// </summary>
        private static readonly string[] ResourceTypes = { "Labor", "Equipment", "Contractor" };

        private WorkOrderService workOrderService;
        private ServiceRequestService serviceRequestService;
        private LookupService lookupService;
        private string module;
        private int entityID;
        private int departmentID;
        private ResourceVM resource;
        private bool isAddNew;
        /// <summary>
        /// True for any module other than "ServiceRequest", including a missing module, which
        /// OnCreate turns into "WorkOrder".
        /// </summary>
        private bool isWorkOrder;
        /// <summary>
        /// Comes from the Employee ShowRates permission. When false, unit cost and total are
        /// hidden, but role and employee rates still fill etUnitCost and the value is still saved.
        /// </summary>
        private bool showRates;
        /// <summary>
        /// Starts true so that selection events raised by BindPicker during BindFormAsync do not
        /// start the type/role/name cascade; it is cleared through Post.
        /// </summary>
        private bool isBinding = true;
        private ProgressDialog progress;

        /// <summary>
        /// Working selection, seeded from the line in OnCreate and changed only by the picker
        /// handlers. The Bind methods and the save read it, and each id is null when nothing is
        /// chosen.
        /// </summary>
        private string resourceType;
        private int? roleID;
        private string roleName;
        private int? resourceID;
        private string resourceName;
        private string payType;
        private int? tripID;
        private string tripName;
        /// <summary>
        /// Rate per role id, rebuilt by each BindRolesAsync; choosing a role fills the unit cost
        /// from it.
        /// </summary>
        private Dictionary<int, double?> roleRates = new Dictionary<int, double?>();

        /// <summary>
        /// Rows currently bound to each picker; RowAt maps a selected position back to its row.
        /// tripRows stays null for a service request.
        /// </summary>
        private List<LookupVM> typeRows, roleRows, nameRows, payTypeRows, tripRows;

        private Android.Support.V7.Widget.Toolbar toolbar;
        private Button btnSave;
        private Spinner spnType, spnRole, spnName, spnPayType, spnTrip;
        private EditText etDate, etEstimatedUnits, etUnits, etUnitCost, etComments;
        private TextView lblType, lblRole, lblName, lblPayType, lblTrip, txtTotalCost;

        public AddResourceActivity()
        {
            workOrderService = WorkOrderService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_add_resource);

                module = Intent.GetStringExtra("module") ?? "WorkOrder";
                isWorkOrder = module != "ServiceRequest";
                // Both ids are 0 when their extra is absent.
                entityID = Intent.GetIntExtra("entityID", 0);
                departmentID = Intent.GetIntExtra("departmentID", 0);
                string json = Intent.GetStringExtra("resource");
                // An empty or missing "resource" extra means a new line.
                resource = !string.IsNullOrWhiteSpace(json) ? JsonConvert.DeserializeObject<ResourceVM>(json) : null;
                // A line counts as new either when none was passed or when its id is 0.
                isAddNew = resource == null || resource.EntityResourceID == 0;
                if (resource == null)
                {
                    // A new line starts as Labor, dated now, on the passed entity.
                    resource = new ResourceVM { EntityID = entityID, ResourceType = "Labor", ResourceDate = DateTime.Now };
                }
                showRates = QuarevikAMPermission.IsUserAllowed("Employee", Config.ACTION_SHOWRATES);

                // A passed line with an empty type also falls back to Labor.
                resourceType = string.IsNullOrEmpty(resource.ResourceType) ? "Labor" : resource.ResourceType;
                roleID = resource.ResourceRoleID;
                roleName = resource.ResourceRole;
                // A ResourceID of 0 or less becomes null, which means no name is chosen.
                resourceID = resource.ResourceID > 0 ? (int?)resource.ResourceID : null;
                resourceName = resource.ResourceName;
                payType = resource.PayType;
                tripID = resource.TripID;
                tripName = resource.TripName;

                // InItViews needs resource and isAddNew, and BindFormAsync binds the views it
                // found. BindFormAsync is async void, so it keeps running after OnCreate returns
                // and handles its own errors.
                SetToolBar();
                InItViews();
                BindFormAsync();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        private void SetToolBar()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.addResourceToolbar);
            toolbar.SetTitleTextColor(Color.White);
            toolbar.Title = isAddNew ? GetString(Resource.String.wo_resource_title_new) : GetString(Resource.String.wo_resource_title_edit);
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
            btnSave = FindViewById<Button>(Resource.Id.btnSaveResource);
            spnType = FindViewById<Spinner>(Resource.Id.ddlResourceType);
            spnRole = FindViewById<Spinner>(Resource.Id.ddlResourceRole);
            spnName = FindViewById<Spinner>(Resource.Id.ddlResourceName);
            spnPayType = FindViewById<Spinner>(Resource.Id.ddlResourcePayType);
            spnTrip = FindViewById<Spinner>(Resource.Id.ddlResourceTrip);
            etDate = FindViewById<EditText>(Resource.Id.etResourceDate);
            etEstimatedUnits = FindViewById<EditText>(Resource.Id.etResourceEstimatedUnits);
            etUnits = FindViewById<EditText>(Resource.Id.etResourceUnits);
            etUnitCost = FindViewById<EditText>(Resource.Id.etResourceUnitCost);
            etComments = FindViewById<EditText>(Resource.Id.etResourceComments);
            lblPayType = FindViewById<TextView>(Resource.Id.lblResourcePayType);
            lblTrip = FindViewById<TextView>(Resource.Id.lblResourceTrip);
            lblType = FindViewById<TextView>(Resource.Id.lblResourceType);
            lblRole = FindViewById<TextView>(Resource.Id.lblResourceRole);
            lblName = FindViewById<TextView>(Resource.Id.lblResourceName);
            txtTotalCost = FindViewById<TextView>(Resource.Id.txtResourceTotalCost);

            // A line without a date always shows today, whether it is new or being edited.
            etDate.Text = WOFormHelper.FormatDate(resource.ResourceDate ?? DateTime.Now);
            etEstimatedUnits.Text = WOFormHelper.FormatNumber(resource.EstimatedUnits);
            etUnits.Text = WOFormHelper.FormatNumber(resource.Units);
            etUnitCost.Text = WOFormHelper.FormatNumber(resource.UnitCost);
            etComments.Text = resource.Comments;

            // Picker labels follow the company's captions for the resource fields.
            var captions = lookupService.FetchEntityCaptions(module) ?? new List<EntityCaptionVM>();
            // Each label's layout text is passed as the fallback when its field has no caption.
            lblType.Text = WOFormHelper.Caption(captions, "ResourceType", lblType.Text);
            lblRole.Text = WOFormHelper.Caption(captions, "ResourceRoleID", lblRole.Text);
            lblName.Text = WOFormHelper.Caption(captions, "ResourceID", lblName.Text);
            lblPayType.Text = WOFormHelper.Caption(captions, "PayType", lblPayType.Text);
            lblTrip.Text = WOFormHelper.Caption(captions, "TripID", lblTrip.Text);

            // A service request line has no estimate, trip or comments.
            var woOnly = isWorkOrder ? ViewStates.Visible : ViewStates.Gone;
            etEstimatedUnits.Visibility = woOnly;
            lblTrip.Visibility = spnTrip.Visibility = woOnly;
            etComments.Visibility = woOnly;
            // Rates are shown only to users allowed to see them.
            var rates = showRates ? ViewStates.Visible : ViewStates.Gone;
            // Hidden rate fields are still filled by the rate handlers and are still read by the
            // save.
            etUnitCost.Visibility = txtTotalCost.Visibility = rates;
            // The type of a saved line stays as it is.
            spnType.Enabled = isAddNew;

            etDate.Click += (sender, e) =>
            {
                DatePickerHelper fragment = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    etDate.Text = WOFormHelper.FormatDate(time);
                }, false);
                fragment.Show(SupportFragmentManager, null);
            };
            // Both fields re-run ShowTotalCost on each change, so the total follows either edit.
            etUnits.TextChanged += (sender, e) => WOFormHelper.ShowTotalCost(etUnits, etUnitCost, txtTotalCost);
            etUnitCost.TextChanged += (sender, e) => WOFormHelper.ShowTotalCost(etUnits, etUnitCost, txtTotalCost);
            btnSave.Click += async (sender, e) => await SaveResourceAsync();
            // Handlers are attached before BindFormAsync fills the pickers; isBinding keeps them
            // quiet until binding ends.
            BindPickerEvents();
        }

        /// <summary>
        /// Fills the pickers in dependency order: type, roles of the type, names of the role,
        /// then pay types and the work order's trips.
        /// </summary>
        private async void BindFormAsync()
        {
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                isBinding = true;
                // Each type row carries the raw type in OptionID and the caption in Text; the row
                // whose OptionID equals resourceType is selected.
                typeRows = WOFormHelper.BindPicker(this, spnType, ResourceTypes.Select(t => new LookupVM { Text = TypeCaption(t), OptionID = t }), r => r.OptionID == resourceType);
                // The order matters: names need the resourceType and roleID in force after roles
                // are bound, and pay types depend on resourceType.
                await BindRolesAsync();
                await BindNamesAsync();
                await BindPayTypesAsync();
                // Trips exist only for work orders; for a service request the trip picker stays
                // hidden and unbound.
                if (isWorkOrder)
                {
                    var trips = await lookupService.GetWOTrips(entityID) ?? new List<LookupVM>();
                    tripRows = WOFormHelper.BindPicker(this, spnTrip, trips, r => r.Id == tripID);
                }
                // Refreshed after binding so the total matches the loaded line.
                WOFormHelper.ShowTotalCost(etUnits, etUnitCost, txtTotalCost);
                // Posting defers the clear past selection events already queued by the binding
                // above.
                spnType.Post(() => isBinding = false);
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                // The flag is cleared on failure too, so the pickers respond to the user
                // afterwards.
                spnType.Post(() => isBinding = false);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Any value other than Equipment or Contractor gets the Labor caption.
        /// </summary>
        private string TypeCaption(string type)
        {
            switch (type)
            {
                case "Equipment": return GetString(Resource.String.wo_resource_type_equipment);
                case "Contractor": return GetString(Resource.String.wo_resource_type_contractor);
                default: return GetString(Resource.String.wo_resource_type_labor);
            }
        }

        private async Task BindRolesAsync()
        {
            var tree = await lookupService.GetResourceRoles(resourceType);
            var items = tree?.Items ?? new List<TreeVM>();
            // Grouping by id keeps the first rate for a repeated id, where a plain ToDictionary
            // would throw on a duplicate key.
            roleRates = items.GroupBy(i => i.id).ToDictionary(g => g.Key, g => g.First().RoleRate);
            roleRows = WOFormHelper.BindPicker(this, spnRole, items.Select(i => new LookupVM { Id = i.id, Text = i.text }), r => r.Id == roleID);
        }

        /// <summary>
        /// With a role, the names come from the service for that role; without one, from the
        /// lookups of the record's department.
        /// </summary>
        private async Task BindNamesAsync()
        {
            IList<LookupVM> names;
            // A null or zero role counts as no role.
            if (roleID.GetValueOrDefault() > 0)
            {
                // The department is sent only when it is positive; otherwise null is passed.
                names = await lookupService.GetResourceNames(resourceType, roleID.Value, departmentID > 0 ? (int?)departmentID : null);
            }
            else
            {
                switch (resourceType)
                {
                    case "Equipment":
                        names = lookupService.GetEquipmentLookupVM(departmentID);
                        break;
                    case "Contractor":
                        names = lookupService.GetVendorContractorLookupVM("Contractor", departmentID);
                        break;
                    default:
                        names = lookupService.GetEmployeeLookupVM(departmentID);
                        break;
                }
            }
            // ToList gives a new list, so the insert below leaves the service's list as it is.
            var list = (names ?? new List<LookupVM>()).ToList();
            // A saved line keeps its name even when the list no longer offers it.
            if (resourceID.HasValue && !list.Any(n => n.Id == resourceID.Value))
            {
                // For example, a saved line on resource 17 whose list offers 5 other names gets 6
                // rows, with 17 first.
                list.Insert(0, new LookupVM { Id = resourceID.Value, Text = resourceName });
            }
            nameRows = WOFormHelper.BindPicker(this, spnName, list, r => r.Id == resourceID);
        }

        /// <summary>
        /// Pay types apply to labour only; the record's module picks them, falling back to all.
        /// </summary>
        private async Task BindPayTypesAsync()
        {
            bool isLabor = resourceType == "Labor";
            // Visibility is set before the early return, so switching from Labor to another type
            // hides the picker and also clears payType.
            lblPayType.Visibility = spnPayType.Visibility = isLabor ? ViewStates.Visible : ViewStates.Gone;
            if (!isLabor)
            {
                payType = null;
                return;
            }
            var payTypes = (await lookupService.GetPayTypes(module) ?? new List<PayTypeMasterVM>()).ToList();
            List<LookupVM> rows = payTypes.Select(p => new LookupVM { Id = p.PayTypeMasterID, Text = p.PayType, OptionID = p.PayType }).ToList();
            // When the module has no pay types, the general lookup list is used. The default below
            // is taken only from payTypes, which is then empty, so it comes out null.
            if (!rows.Any())
            {
                rows = lookupService.GetPayTypeLookupVM().ToList();
            }
            // Only a new line without a pay type takes the default; an edited line keeps its
            // value, even an empty one.
            if (string.IsNullOrEmpty(payType) && isAddNew)
            {
                payType = payTypes.FirstOrDefault(p => p.IsDefault == true)?.PayType;
            }
            // Rows are matched by Text because payType holds the pay type's name, not its id.
            payTypeRows = WOFormHelper.BindPicker(this, spnPayType, rows, r => r.Text == payType);
        }

        private void BindPickerEvents()
        {
            spnType.ItemSelected += async (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(typeRows, e.Position);
                // A position with no row is treated as Labor.
                string type = row?.OptionID ?? "Labor";
                // Reselecting the current type does nothing, so the rebinding runs only on a real
                // change.
                if (type == resourceType) return;
                try
                {
                    resourceType = type;
                    // A new type makes the old role and name invalid. They are cleared before
                    // rebinding so the pickers do not reselect stale ids.
                    roleID = null; roleName = null;
                    resourceID = null; resourceName = null;
                    await BindRolesAsync();
                    await BindNamesAsync();
                    await BindPayTypesAsync();
                }
                catch (Exception ex)
                {
                    string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            spnRole.ItemSelected += async (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(roleRows, e.Position);
                int? id = row != null ? (int?)row.Id : null;
                // Reselecting the current role leaves the chosen name and the cost untouched.
                if (id == roleID) return;
                try
                {
                    roleID = id;
                    roleName = row?.Text;
                    // Names depend on the role, so the chosen name is dropped and rebound below.
                    resourceID = null; resourceName = null;
                    // The cost is overwritten only when the role has a rate; otherwise the typed
                    // value stays.
                    if (id.HasValue && roleRates.TryGetValue(id.Value, out double? rate) && rate.HasValue)
                    {
                        etUnitCost.Text = WOFormHelper.FormatNumber(rate);
                    }
                    await BindNamesAsync();
                }
                catch (Exception ex)
                {
                    string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            spnName.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(nameRows, e.Position);
                resourceID = row != null ? (int?)row.Id : null;
                resourceName = row?.Text;
                // Choosing a name may overwrite the unit cost with that employee's rate.
                SetEmployeeRate();
            };
            spnPayType.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(payTypeRows, e.Position);
                payType = row?.Text;
                // Changing pay type re-derives the rate, for example switching between regular and
                // overtime.
                SetEmployeeRate();
            };
            spnTrip.ItemSelected += (sender, e) =>
            {
                if (isBinding) return;
                var row = WOFormHelper.RowAt(tripRows, e.Position);
                tripID = row != null ? (int?)row.Id : null;
                tripName = row?.Text;
            };
        }

        /// <summary>
        /// A labour line with a person takes that person's rate for the pay type (overtime or
        /// regular).
        /// </summary>
        private void SetEmployeeRate()
        {
            try
            {
                // Only a labour line with a chosen person has an employee rate.
                if (resourceType != "Labor" || !resourceID.HasValue) return;
                var employee = lookupService.GetEmployee(emp => emp.EmployeeID == resourceID.Value).FirstOrDefault();
                if (employee == null) return;
                // Any pay type whose name contains "over", ignoring case, counts as overtime; for
                // example "Overtime" does, while "Regular" does not.
                bool isOvertime = !string.IsNullOrEmpty(payType) && payType.IndexOf("over", StringComparison.OrdinalIgnoreCase) >= 0;
                // Overtime without an OverTimeRate falls back to HourlyRate. For example, overtime
                // pay with OverTimeRate null and HourlyRate 25 gives 25.
                double? rate = isOvertime && employee.OverTimeRate.HasValue ? employee.OverTimeRate : employee.HourlyRate;
                // When the employee has no rate at all, the current unit cost is left unchanged.
                if (rate.HasValue) etUnitCost.Text = WOFormHelper.FormatNumber(rate);
            }
            catch (Exception)
            {
                // The rate is only a suggestion; the user can type one.
            }
        }

        private async Task SaveResourceAsync()
        {
            var messages = new List<string>();
            bool unitsValid, estimateValid, costValid;
            double? units = WOFormHelper.ParseDouble(etUnits.Text, out unitsValid);
            // For a service request the hidden estimate field is not read; null is parsed in its
            // place.
            double? estimate = WOFormHelper.ParseDouble(isWorkOrder ? etEstimatedUnits.Text : null, out estimateValid);
            double? unitCost = WOFormHelper.ParseDouble(etUnitCost.Text, out costValid);
            DateTime? date = WOFormHelper.ParseDate(etDate.Text);

            // A work order line needs a positive role or a positive name; a service request line,
            // on the next check, needs a name.
            if (isWorkOrder && roleID.GetValueOrDefault() <= 0 && resourceID.GetValueOrDefault() <= 0)
                messages.Add(GetString(Resource.String.wo_resource_msg_role_or_name));
            if (!isWorkOrder && resourceID.GetValueOrDefault() <= 0)
                messages.Add(GetString(Resource.String.wo_resource_lbl_name) + " " + GetString(Resource.String.wo_msg_is_required));
            if (!date.HasValue)
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_resource_lbl_date));
            // With null units, units < 0 is false, so empty units pass here and are caught below
            // only when the estimate is also not above zero.
            if (!unitsValid || units < 0)
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_resource_lbl_units));
            if (!estimateValid || estimate < 0)
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_resource_lbl_estimated_units));
            // At least one of units or estimate must be above zero once both have parsed. Units 0
            // with estimate 2 passes; both empty fails, since each defaults to 0.
            if (unitsValid && estimateValid && units.GetValueOrDefault() <= 0 && estimate.GetValueOrDefault() <= 0)
                messages.Add(GetString(Resource.String.wo_resource_msg_units_required));
            if (!costValid || unitCost < 0)
                messages.Add(GetString(Resource.String.wo_msg_enter_valid) + " " + GetString(Resource.String.wo_resource_lbl_unit_cost));
            // Pay type is required only for a visible labour picker offering more than one row;
            // with one row or none, an empty pay type is allowed.
            if (resourceType == "Labor" && spnPayType.Visibility == ViewStates.Visible && payTypeRows != null && payTypeRows.Count > 1 && string.IsNullOrEmpty(payType))
                messages.Add(GetString(Resource.String.wo_resource_lbl_pay_type) + " " + GetString(Resource.String.wo_msg_is_required));
            if (messages.Any())
            {
                DialogAlert.ShowErrorMessages(this, messages, () => { });
                return;
            }

            // The total is set only when both values are known, and rounded to 2 places. For
            // example, 7 × 1.111 gives 7.78; empty units give a null total.
            double? totalCost = unitCost.HasValue && units.HasValue ? (double?)Math.Round(unitCost.Value * units.Value, 2) : null;
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                Intent intent = new Intent(this, typeof(MainActivity));
                if (isWorkOrder)
                {
                    // IsRole is true when no person is chosen, which is the role-only case
                    // validation allows for work orders. OriginalEstimatedUnits keeps the line's
                    // earlier value and takes the current estimate only when that value is null.
                    var line = new WorkOrderResourceVM
                    {
                        WOID = entityID,
                        WOResourceID = resource.EntityResourceID,
                        ResourceType = resourceType,
                        ResourceID = resourceID,
                        ResourceName = resourceName,
                        ResourceRoleID = roleID,
                        ResourceRole = roleName,
                        IsRole = !resourceID.HasValue,
                        Units = units,
                        EstimatedUnits = estimate,
                        OriginalEstimatedUnits = resource.OriginalEstimatedUnits ?? estimate,
                        UnitCost = unitCost,
                        TotalCost = totalCost,
                        PayType = payType,
                        ResourceDate = date,
                        TripID = tripID,
                        TripName = tripName,
                        Comments = etComments.Text,
                        AssetID = resource.AssetID,
                        AssetName = resource.AssetName
                    };
                    WorkOrderVM result = isAddNew
                        ? await workOrderService.CreateWOResource(line)
                        : await workOrderService.UpdateWOResource(line);
                    ProgressBarLoader.Dismiss(progress);
                    if (result == null || !string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        DialogAlert.Show(this, result?.ErrorMessage ?? QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                        return;
                    }
                    intent.PutExtra("workOrder", JsonConvert.SerializeObject(result));
                }
                else
                {
                    // resourceID has a value here because validation requires a positive id for
                    // service requests.
                    var line = new ServiceRequestResourceVM
                    {
                        SRID = entityID,
                        SRResourceID = resource.EntityResourceID,
                        ResourceType = resourceType,
                        ResourceID = resourceID.Value,
                        ResourceName = resourceName,
                        Units = units,
                        UnitCost = unitCost,
                        TotalCost = totalCost,
                        PayType = payType,
                        ResourceDate = date,
                        AssetName = resource.AssetName
                    };
                    ServiceRequestVM result = isAddNew
                        ? await serviceRequestService.CreateSRResource(line)
                        : await serviceRequestService.UpdateSRResource(line);
                    ProgressBarLoader.Dismiss(progress);
                    // In this branch only a null result is treated as a failure.
                    if (result == null)
                    {
                        DialogAlert.Show(this, QuarevikAMCaption.Get("Common", "MsgNoExist").ToLabel("MsgNoExist", GetString(Resource.String.wo_msg_not_saved)), QuarevikAMCaption.Get("Common", "TitleError"));
                        return;
                    }
                    intent.PutExtra("serviceRequest", JsonConvert.SerializeObject(result));
                }
                // Reached only after a successful save in either branch, because each failure
                // returns first.
                Toast.MakeText(this, QuarevikAMExceptionHelper.Success(isAddNew ? "Create" : "Update", "Resource"), ToastLength.Short).Show();
                // The extra is "workOrder" or "serviceRequest", depending on the branch taken
                // above.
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
