/*
 * Runs as a single form in two modes: editing one inspection held in the inspection field, or,
 * when isCreateFromAssets is set, asking only for a type to apply to moduleAssets. OnCreate reads
 * the extras, builds the views, loads the lookups and, for a new single inspection, the next
 * number, default date, status and division, and only then fills the fields, pickers and attribute
 * fragment, since each of these reads lookups or autoNumber. Pickers and OnActivityResult write
 * into inspection as values change, and ReadAndValidate copies the typed fields in before
 * SaveAsync sends it. The progress field is shared so any failing path can dismiss whichever
 * dialog is open.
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
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Creates or edits an inspection: its number, type, date, status, supervisor and lead, its
    /// assets and the attribute zones of its type.
    /// Extras: "inspection" (InspectionVM as JSON; InspectionID 0 for a new one) from the
    /// inspection list + (request 470), the inspection info edit (496) and the asset detail
    /// (101, with "isAssetEditable" false so the asset stays). With a "module" extra (and the
    /// assets under "assets" or the map's selection) it creates one inspection per asset through
    /// CreateFromAsset, as the assessment screen does.
    /// A new inspection gets GetNextNumber; picking its type loads FetchAttributeZones. Save calls
    /// CreateInspection or UpdateInspection and returns the saved inspection as JSON under
    /// "inspection" with Result.Ok.
    /// </summary>
    [Activity(Label = "InspectionAddEditActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class InspectionAddEditActivity : AppCompatActivity
    {
        /// <summary>
        /// Request codes for the asset, supervisor and lead pickers; OnActivityResult tells their
        /// answers apart by these.
        /// </summary>
        const int RequestAsset = 101;
        const int RequestSupervisor = 230;
        const int RequestLead = 240;
        /// <summary>
        /// Tag under which the attribute fragment is committed, so ReadAndValidate can find it
        /// again.
        /// </summary>
        const string AttributesTag = "InsAddAttributes";

        InspectionService inspectionService;
        LookupService lookupService;
        InspectionVM inspection;
        AutoNumberFormatVM autoNumber;
        /// <summary>
        /// Assets the inspections are made for in the create-from-assets mode; left empty
        /// otherwise.
        /// </summary>
        List<AssetListVM> moduleAssets = new List<AssetListVM>();
        List<LookupVM> types = new List<LookupVM>();
        List<LookupVM> statuses = new List<LookupVM>();
        bool isAddNew;
        /// <summary>
        /// False when the caller sends "isAssetEditable" false: the add button is hidden and list
        /// taps no longer remove assets.
        /// </summary>
        bool isAssetEditable = true;
        bool isCreateFromAssets;
        /// <summary>
        /// Type whose zones are on screen; lets the type picker ignore a selection of the type
        /// already shown.
        /// </summary>
        int shownTypeId;
        /// <summary>
        /// Kept in a field so the save handler's catch can dismiss whichever dialog is open.
        /// </summary>
        ProgressDialog progress;

        EditText edtNumber, edtDate, edtComments;
        Spinner spnType, spnStatus;
        TextView txtSupervisor, txtLead, txtNoAssets, lblAttributes;
        ListView lvAssets;
        Button btnAddAsset;
        FrameLayout attributeFrame;

        public InspectionAddEditActivity()
        {
            inspectionService = InspectionService.Instance;
            lookupService = LookupService.Instance;
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_inspection_add_edit);
                // Defaults to true, so callers that do not send the extra can edit assets.
                isAssetEditable = Intent.GetBooleanExtra("isAssetEditable", true);
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("inspection")))
                {
                    inspection = JsonConvert.DeserializeObject<InspectionVM>(Intent.GetStringExtra("inspection"));
                }
                // A missing or null extra starts a blank inspection with InspectionID 0, which
                // makes it a new one below.
                inspection = inspection ?? new InspectionVM();
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("module")))
                {
                    isCreateFromAssets = true;
                    // Assets sent with the intent take precedence; without them the shared
                    // GisHelper.gisAssets selection is used.
                    moduleAssets = !string.IsNullOrEmpty(Intent.GetStringExtra("assets"))
                        ? JsonConvert.DeserializeObject<List<AssetListVM>>(Intent.GetStringExtra("assets"))
                        : (GisHelper.gisAssets ?? new List<AssetListVM>());
                }
                isAddNew = inspection.InspectionID == 0;
                // From here on both lists are non-null, so later code enumerates them without
                // checks.
                inspection.InspectionAssets = inspection.InspectionAssets ?? new List<InspectionAssetVM>();
                inspection.AttributeZones = inspection.AttributeZones ?? new List<TypeAttributeZoneVM>();
                // An inspection opened from an asset starts with that asset.
                if (!inspection.InspectionAssets.Any() && inspection.AssetID > 0)
                {
                    inspection.InspectionAssets.Add(new InspectionAssetVM
                    {
                        AssetID = inspection.AssetID,
                        AssetName = inspection.Asset != null ? inspection.Asset.AssetName : inspection.AssetName,
                        AssetNumber = inspection.Asset?.AssetNumber,
                        AMClass = inspection.Asset?.AMClass,
                        Category = inspection.Asset?.Category,
                        Address = inspection.Asset?.Address
                    });
                }
                // Asset mode gets the plural new-inspections title; otherwise the title says new
                // or edit.
                RecordScreenHelper.SetToolbar(this, Resource.Id.inspectionAddToolbar, isCreateFromAssets
                    ? GetString(Resource.String.rec_title_new_inspections)
                    : isAddNew ? RecordScreenHelper.Caption(this, "Inspection", "TitleNewInspection", Resource.String.rec_title_new_inspection)
                               : RecordScreenHelper.Caption(this, "Inspection", "TitleEditInspection", Resource.String.rec_title_edit_inspection));
                // The views must exist before anything below fills them or hides them.
                InitViews();

                progress = ProgressBarLoader.show(this, "Please wait...");
                // Loaded before BindPickers and the employee pickers, which read their type,
                // status and employee lists from these lookups.
                await lookupService.FetchMasterLookups(false, new string[] { "InspectionTypes", "InspectionStatus", "Employees" });
                if (isAddNew && !isCreateFromAssets)
                {
                    // Fetched before ShowInspection, which locks the number field when the number
                    // format is locked.
                    await FetchNextNumber();
                    // The number comes from the format only when the format generates or locks it;
                    // with AutoGenerate and IsLocked both false the field stays empty and editable
                    // for the user to type.
                    if (string.IsNullOrEmpty(inspection.InspectionNumber) && autoNumber != null && (autoNumber.AutoGenerate || autoNumber.IsLocked))
                    {
                        inspection.InspectionNumber = autoNumber.NextID;
                    }
                    // Only a missing date is set; a date passed in with the extra stays.
                    inspection.InspectionDate = inspection.InspectionDate ?? DateTime.Now;
                    SetDefaultStatus();
                    LoggedInEmployeeVM employee = Config.MasterLookups.LoggedInEmployee;
                    // Division defaults come from the signed-in employee only when the inspection
                    // has no parent division yet.
                    if (employee != null && employee.EmployeeID > 0 && !inspection.ParentDivisionID.HasValue)
                    {
                        inspection.ParentDivisionID = employee.ParentDivisionID;
                        inspection.ParentDivision = employee.ParentDivision;
                        inspection.DivisionID = employee.DivisionID;
                        inspection.Division = employee.Division;
                    }
                }
                // Filled only after the lookups and number are loaded, so each step sees final
                // data.
                ShowInspection();
                BindPickers();
                ShowAttributes();
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception ex)
            {
                // The dialog is closed before the error is shown, whatever step threw.
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// As on the assessment screen, a number that cannot be fetched is reported and the
        /// number is typed instead.
        /// </summary>
        private async Task FetchNextNumber()
        {
            try
            {
                autoNumber = await inspectionService.GetNextNumber();
            }
            catch (Exception ex)
            {
                // A null autoNumber fills no number and leaves the number field editable.
                autoNumber = null;
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// A status the lookups do not know (a new inspection's "New", or none) becomes the default
        /// inspection status.
        /// </summary>
        private void SetDefaultStatus()
        {
            var options = Config.MasterLookups.InspectionStatus ?? new List<OptionVM>();
            // Example: a status of 0 with options Open (SortOrder 2) and Draft (SortOrder 1),
            // neither marked default, becomes Draft; with no options at all the status stays as it
            // was.
            if (!options.Any(o => o.OptionID == inspection.InspectionStatus))
            {
                var status = options.FirstOrDefault(o => o.IsDefault) ?? options.OrderBy(o => o.SortOrder).FirstOrDefault();
                inspection.InspectionStatus = status != null ? status.OptionID : inspection.InspectionStatus;
            }
        }

        private void InitViews()
        {
            edtNumber = FindViewById<EditText>(Resource.Id.edtInspectionNumber);
            edtDate = FindViewById<EditText>(Resource.Id.edtInspectionDate);
            edtComments = FindViewById<EditText>(Resource.Id.edtInspectionComments);
            spnType = FindViewById<Spinner>(Resource.Id.spnInspectionType);
            spnStatus = FindViewById<Spinner>(Resource.Id.spnInspectionStatus);
            txtSupervisor = FindViewById<TextView>(Resource.Id.txtInspectionSupervisor);
            txtLead = FindViewById<TextView>(Resource.Id.txtInspectionLead);
            txtNoAssets = FindViewById<TextView>(Resource.Id.txtInspectionNoAssets);
            lvAssets = FindViewById<ListView>(Resource.Id.lvInspectionAssets);
            btnAddAsset = FindViewById<Button>(Resource.Id.btnAddInspectionAsset);
            lblAttributes = FindViewById<TextView>(Resource.Id.lblInspectionAttributes);
            attributeFrame = FindViewById<FrameLayout>(Resource.Id.inspectionAttributeFragment);
            FindViewById<TextView>(Resource.Id.lblInspectionType).Text = RecordScreenHelper.Caption(this, "Inspection", "LblInspectionType", Resource.String.rec_lbl_type);
            FindViewById<TextView>(Resource.Id.lblInspectionStatus).Text = RecordScreenHelper.Caption(this, "Inspection", "LblStatus", Resource.String.rec_lbl_status);
            FindViewById<TextView>(Resource.Id.lblInspectionAssets).Text = RecordScreenHelper.Caption(this, "Common", "LblAssets", Resource.String.rec_lbl_assets);

            // Only the type is asked when inspections are made for a set of assets.
            if (isCreateFromAssets)
            {
                // These views are hidden rather than removed, so the handlers below can still be
                // wired to them.
                foreach (var view in new View[] { edtNumber, edtDate, edtComments, spnStatus, txtSupervisor, txtLead, btnAddAsset, lblAttributes, attributeFrame,
                    FindViewById<TextView>(Resource.Id.lblInspectionStatus) })
                {
                    view.Visibility = ViewStates.Gone;
                }
            }
            // Shown only when assets may change and a single inspection is being edited.
            btnAddAsset.Visibility = isAssetEditable && !isCreateFromAssets ? ViewStates.Visible : ViewStates.Gone;

            // The keyboard is kept off; the date is set only through the picker opened on click.
            edtDate.InputType = Android.Text.InputTypes.Null;
            edtDate.Click += (sender, e) =>
            {
                DatePickerHelper picker = DatePickerHelper.NewInstance(delegate (DateTime time)
                {
                    // The picked date goes into inspection at once, not on save.
                    inspection.InspectionDate = time;
                    edtDate.Text = RecordScreenHelper.FormatDate(time);
                }, false);
                picker.Show(SupportFragmentManager, null);
            };
            // The current supervisor is passed so the picker can show it; the choice arrives in
            // OnActivityResult under RequestSupervisor.
            txtSupervisor.Click += (sender, e) => RecordScreenHelper.OpenEmployeePicker(this, RequestSupervisor, lookupService.GetSupervisors("Inspection"), inspection.Supervisor, txtSupervisor.Hint);
            txtLead.Click += (sender, e) => RecordScreenHelper.OpenEmployeePicker(this, RequestLead, lookupService.GetLeadWorkers("Inspection"), inspection.AssignedTo, txtLead.Hint);
            btnAddAsset.Click += (sender, e) =>
            {
                try
                {
                    Intent intent = new Intent(this, typeof(AttachAssetActivity));
                    intent.PutExtra("isMultiSelect", false);
                    // The IDs already attached go along with the request; a returned asset already
                    // in the list is ignored in OnActivityResult as well.
                    intent.PutExtra("WorkOrderAssetIds", inspection.InspectionAssets.Select(a => a.AssetID).ToArray());
                    intent.PutExtra("moduleName", "Inspection");
                    StartActivityForResult(intent, RequestAsset);
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            lvAssets.ItemClick += async (sender, e) =>
            {
                try
                {
                    // In asset mode the list shows moduleAssets, whose positions do not match
                    // InspectionAssets, so taps are ignored.
                    if (!isAssetEditable || isCreateFromAssets)
                    {
                        return;
                    }
                    if (await RecordScreenHelper.Confirm(this, GetString(Resource.String.rec_msg_remove_asset), GetString(Resource.String.rec_lbl_assets)))
                    {
                        // The tapped position equals the index in InspectionAssets because
                        // ShowAssets builds the rows from that list in order.
                        inspection.InspectionAssets.RemoveAt(e.Position);
                        ShowAssets();
                    }
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
            FindViewById<Button>(Resource.Id.btnSaveInspection).Click += async (sender, e) =>
            {
                try
                {
                    // Asset mode sends one request for all assets; otherwise the single inspection
                    // is validated and saved.
                    if (isCreateFromAssets)
                        await CreateFromAssetsAsync();
                    else
                        await SaveAsync();
                }
                catch (Exception ex)
                {
                    // A throw from a service call would otherwise leave the progress dialog open.
                    ProgressBarLoader.Dismiss(progress);
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        private void ShowInspection()
        {
            edtNumber.Text = inspection.InspectionNumber;
            // The number is typed only for a new inspection whose number format is not locked.
            edtNumber.Enabled = isAddNew && (autoNumber == null || !autoNumber.IsLocked);
            // The date is formatted through the shared helper, the same way the date picker writes
            // it.
            edtDate.Text = RecordScreenHelper.FormatDate(inspection.InspectionDate);
            txtSupervisor.Text = inspection.SupervisorName;
            // The lead shows LeadWorkerName, falling back to Employee when that is empty.
            txtLead.Text = !string.IsNullOrEmpty(inspection.LeadWorkerName) ? inspection.LeadWorkerName : inspection.Employee;
            edtComments.Text = inspection.Comments;
            ShowAssets();
        }

        private void ShowAssets()
        {
            // Number and name are joined with " - " and empty parts skipped: "A-12" with "Pump"
            // gives "A-12 - Pump", and with no name just "A-12".
            IEnumerable<string> rows = isCreateFromAssets
                ? moduleAssets.Select(a => string.Join(" - ", new[] { a.AssetNumber, a.AssetName }.Where(s => !string.IsNullOrEmpty(s))))
                : inspection.InspectionAssets.Select(a => string.Join(" - ", new[] { a.AssetNumber, a.AssetName }.Where(s => !string.IsNullOrEmpty(s))));
            var list = rows.ToList();
            // A new adapter is set on every call, so the list is rebuilt in full after each add or
            // removal.
            lvAssets.Adapter = new ArrayAdapter<string>(this, Resource.Layout.row_record_item, Resource.Id.txtRecordItem, list);
            // The no-assets text shows only while the list is empty.
            txtNoAssets.Visibility = list.Any() ? ViewStates.Gone : ViewStates.Visible;
        }

        private void BindPickers()
        {
            // The type of an existing inspection stays; its zones were filled for that type.
            spnType.Enabled = isAddNew;
            // Inactive types are left out except the inspection's own, so an existing inspection
            // keeps showing a type that is no longer active.
            types = new AndroidPickerView(this).SetPicker(spnType, lookupService.GetInspectionTypes(t => t.IsActive != false || t.InspectionTypeID == inspection.InspectionTypeID).ToList(), inspection.InspectionTypeName, true, false);
            statuses = new AndroidPickerView(this).SetPicker(spnStatus, lookupService.GetOptions("InspectionStatus").ToList(), inspection.InspectionStatus, false, true);
            // Seeded with the current type, e.g. a new inspection starts at 0; picking type 12
            // sets 12 and fetches its zones, and picking 12 again does nothing.
            shownTypeId = inspection.InspectionTypeID;
            spnType.ItemSelected += async (sender, e) =>
            {
                try
                {
                    // A position outside the list counts as no type (0), which clears the zones.
                    var type = e.Position >= 0 && e.Position < types.Count ? types[e.Position] : null;
                    int typeId = type != null ? type.Id : 0;
                    // Zones reload only for a new single inspection; an edit keeps the zones
                    // already filled for its type.
                    if (!isAddNew || isCreateFromAssets || typeId == shownTypeId)
                    {
                        return;
                    }
                    shownTypeId = typeId;
                    // Replacing the zones drops any values typed into the previous type's fields.
                    inspection.AttributeZones = typeId > 0
                        ? (await inspectionService.FetchAttributeZones(typeId) ?? new List<TypeAttributeZoneVM>()).ToList()
                        : new List<TypeAttributeZoneVM>();
                    ShowAttributes();
                }
                catch (Exception ex)
                {
                    string message = QuarevikAMExceptionHelper.Handle(ex);
                    DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            };
        }

        /// <summary>
        /// One header cell per zone followed by its fields, as the inspection's UDF tab lays them
        /// out; the cells hold the zones' own field objects, so the fragment's edits land in them.
        /// </summary>
        private void ShowAttributes()
        {
            var cells = new List<AssetAttributesVM>();
            // Zones without a SortOrder go last; ZoneIndex is the position in this sorted order,
            // not in AttributeZones.
            var zones = inspection.AttributeZones.OrderBy(z => z.SortOrder ?? int.MaxValue).ToList();
            for (int i = 0; i < zones.Count; i++)
            {
                cells.Add(new AssetAttributesVM { IsZone = true, Name = zones[i].Zone, ZoneIndex = i });
                foreach (CustomFieldVM field in zones[i].CustomFields ?? new List<CustomFieldVM>())
                {
                    cells.Add(new AssetAttributesVM { IsZone = false, Name = zones[i].Zone, Field = field, ZoneIndex = i });
                }
            }
            // A zone header alone does not show the section; at least one field must exist, and
            // asset mode always hides it.
            bool hasAttributes = cells.Any(c => !c.IsZone) && !isCreateFromAssets;
            lblAttributes.Visibility = attributeFrame.Visibility = hasAttributes ? ViewStates.Visible : ViewStates.Gone;
            var transaction = SupportFragmentManager.BeginTransaction();
            // Replace rather than add, so after a type change only one fragment sits under
            // AttributesTag.
            transaction.Replace(Resource.Id.inspectionAttributeFragment, new CustomAttributeFragment(cells, true), AttributesTag);
            transaction.Commit();
        }

        private List<string> ReadAndValidate()
        {
            var errors = new List<string>();
            // Typed values are copied into inspection before the checks, so they are kept when a
            // check fails.
            inspection.InspectionNumber = edtNumber.Text?.Trim();
            inspection.Comments = edtComments.Text?.Trim();
            var type = RecordScreenHelper.Selected(spnType, types, false);
            // The type is read only for a new inspection, since the type picker is disabled for an
            // edit.
            if (isAddNew)
            {
                inspection.InspectionTypeID = type != null ? type.Id : 0;
                inspection.InspectionTypeName = type != null ? type.Text : null;
            }
            var status = RecordScreenHelper.Selected(spnStatus, statuses, true);
            // With no status selected the current one is kept.
            inspection.InspectionStatus = status != null ? status.OptionID : inspection.InspectionStatus;
            var firstAsset = inspection.InspectionAssets.FirstOrDefault();
            // The first asset in the list becomes the inspection's main asset; with no assets
            // AssetID becomes 0 and Asset null.
            inspection.AssetID = firstAsset != null ? firstAsset.AssetID : 0;
            inspection.AssetName = firstAsset?.AssetName;
            inspection.Asset = firstAsset == null ? null : new CommonAssetVM
            {
                AssetID = firstAsset.AssetID,
                AssetName = firstAsset.AssetName,
                AssetNumber = firstAsset.AssetNumber,
                AMClass = firstAsset.AMClass,
                Category = firstAsset.Category,
                UniqueValue = firstAsset.UniqueValue,
                ShapeFileId = firstAsset.ShapeFileId,
                Address = firstAsset.Address
            };

            // All failed checks are collected so they can be shown together.
            if (string.IsNullOrEmpty(inspection.InspectionNumber))
                errors.Add(RecordScreenHelper.Required(this, GetString(Resource.String.rec_hint_inspection_number)));
            if (inspection.InspectionTypeID <= 0)
                errors.Add(RecordScreenHelper.Required(this, FindViewById<TextView>(Resource.Id.lblInspectionType).Text));
            if (!inspection.InspectionAssets.Any())
                errors.Add(RecordScreenHelper.Required(this, FindViewById<TextView>(Resource.Id.lblInspectionAssets).Text));

            // Each custom field is given a rule on the value of its first data entry.
            var validator = new CustomFieldValidator();
            var fields = inspection.AttributeZones.SelectMany(z => z.CustomFields ?? new List<CustomFieldVM>()).ToList();
            foreach (CustomFieldVM field in fields)
            {
                validator.AddCustomFieldValidations(x => x.CustomFieldData[0].FieldValue, field);
            }
            var fragment = SupportFragmentManager.FindFragmentByTag(AttributesTag) as CustomAttributeFragment;
            // Fields are checked through the fragment only when there are fields and the fragment
            // is found under its tag.
            if (fields.Any() && fragment != null)
            {
                var updated = fragment.GetUpdatedCustomFields(validator);
                if (updated.Any())
                {
                    // Only the messages under the first returned entry are added.
                    errors.AddRange(updated.First().Value.Select(v => v.ErrorMessage));
                }
            }
            // An empty list means the inspection may be saved.
            return errors;
        }

        private async Task SaveAsync()
        {
            var errors = ReadAndValidate();
            if (errors.Any())
            {
                // Nothing is sent while any check fails.
                DialogAlert.ShowErrorMessages(this, errors, () => { });
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            InspectionVM saved = isAddNew
                ? await inspectionService.CreateInspection(inspection)
                : await inspectionService.UpdateInspection(inspection);
            ProgressBarLoader.Dismiss(progress);
            // A null result or one carrying ErrorMessage counts as a failure; the server's message
            // is shown when present, else a generic one.
            if (saved == null || !string.IsNullOrEmpty(saved.ErrorMessage))
            {
                DialogAlert.ShowErrorMessages(this, new List<string> { saved != null ? saved.ErrorMessage : QuarevikAMCaption.Get("Common", "MsgNoExist") }, () => { });
                return;
            }
            Toast.MakeText(this, QuarevikAMExceptionHelper.Success(isAddNew ? "Create" : "Update", "Inspection"), ToastLength.Short).Show();
            Intent result = new Intent();
            // The server's copy is returned, so the caller shows the saved values.
            result.PutExtra("inspection", JsonConvert.SerializeObject(saved));
            SetResult(Result.Ok, result);
            Finish();
        }

        /// <summary>
        /// One inspection of the chosen type per asset; the screen closes once the server made at
        /// least one.
        /// </summary>
        private async Task CreateFromAssetsAsync()
        {
            // The type is the only input in this mode.
            var type = RecordScreenHelper.Selected(spnType, types, false);
            var errors = new List<string>();
            if (type == null)
                errors.Add(RecordScreenHelper.Required(this, FindViewById<TextView>(Resource.Id.lblInspectionType).Text));
            if (!moduleAssets.Any())
                errors.Add(RecordScreenHelper.Required(this, FindViewById<TextView>(Resource.Id.lblInspectionAssets).Text));
            if (errors.Any())
            {
                DialogAlert.ShowErrorMessages(this, errors, () => { });
                return;
            }
            progress = ProgressBarLoader.show(this, "Please wait...");
            // A single request covers every asset ID.
            var created = await inspectionService.CreateFromAsset(new CAInsFromAssetVM
            {
                TypeID = type.Id,
                Type = type.Text,
                AssetIDs = moduleAssets.Select(a => a.AssetID).ToList()
            });
            ProgressBarLoader.Dismiss(progress);
            // When the server returns none, the screen stays open with no message.
            if (created != null && created.Any())
            {
                // The count fills "{0}", e.g. three created inspections give "3".
                Toast.MakeText(this, GetString(Resource.String.rec_msg_created_count).Replace("{0}", created.Count.ToString()), ToastLength.Short).Show();
                // The caller gets only Result.Ok, with no inspection in the intent.
                SetResult(Result.Ok, new Intent());
                Finish();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // A cancelled picker or an empty answer changes nothing.
                if (resultCode != Result.Ok || data == null)
                {
                    return;
                }
                switch (requestCode)
                {
                    case RequestAsset:
                        var asset = string.IsNullOrEmpty(data.GetStringExtra("asset")) ? null : JsonConvert.DeserializeObject<AssetListVM>(data.GetStringExtra("asset"));
                        // An asset without an ID or already on the inspection with the same
                        // AssetID is ignored.
                        if (asset != null && asset.AssetID > 0 && !inspection.InspectionAssets.Any(a => a.AssetID == asset.AssetID))
                        {
                            inspection.InspectionAssets.Add(new InspectionAssetVM
                            {
                                InspectionID = inspection.InspectionID,
                                AssetID = asset.AssetID,
                                AssetNumber = asset.AssetNumber,
                                AssetName = asset.AssetName,
                                AMClass = asset.AMClass,
                                ClassID = asset.ClassID,
                                Category = asset.Category,
                                CategoryID = asset.CategoryID,
                                Department = asset.Department,
                                UniqueValue = asset.UniqueValue,
                                ShapeFileId = asset.ShapeFileId,
                                Address = asset.Address
                            });
                            ShowAssets();
                        }
                        break;
                    case RequestSupervisor:
                        // A missing extra is read as an empty string, which deserializes to null
                        // and leaves the supervisor unchanged.
                        var supervisor = JsonConvert.DeserializeObject<LookupVM>(data.GetStringExtra("employee") ?? string.Empty);
                        if (supervisor != null)
                        {
                            inspection.Supervisor = supervisor.Id;
                            inspection.SupervisorName = txtSupervisor.Text = supervisor.Text;
                        }
                        break;
                    case RequestLead:
                        var lead = JsonConvert.DeserializeObject<LookupVM>(data.GetStringExtra("employee") ?? string.Empty);
                        if (lead != null)
                        {
                            inspection.AssignedTo = lead.Id;
                            // The lead's name is written to both LeadWorkerName and Employee, the
                            // two fields ShowInspection reads.
                            inspection.LeadWorkerName = inspection.Employee = txtLead.Text = lead.Text;
                            // Like the assessment screen, a lead brings their supervisor when none
                            // is set.
                            if ((inspection.Supervisor ?? 0) <= 0)
                            {
                                // A null or zero Supervisor counts as unset; when no supervisor is
                                // found for the lead, it stays unset.
                                var leadSupervisor = lookupService.GetSupervisor(lead.Id);
                                if (leadSupervisor != null)
                                {
                                    inspection.Supervisor = leadSupervisor.EmployeeID;
                                    inspection.SupervisorName = txtSupervisor.Text = leadSupervisor.FullName;
                                }
                            }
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
