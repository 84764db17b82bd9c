using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using FluentValidation.Results;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Edits the custom fields (UDFs) of one record and saves the record through its service.
    /// The record comes as JSON under the key of its caller:
    /// - "workOrder" (WOUDFFragment and WODetailFragment, request 234),
    /// - "serviceRequest" (SRDetailFragment, request 233),
    /// - "ConditionAssessment" (CAUDFFragment, RequestCode.RequestRefreshData),
    /// - "Assetmodel" (AssetUDFFragment, request 233),
    /// - "Inspection" (InspectionUDFFragment, request 543).
    /// Work orders, service requests and assessments are edited with CustomFieldsFragment; assets
    /// and inspections, whose fields come in attribute zones, with CustomAttributeFragment.
    /// "status" (work order, service request, assessment) is the status the record is to have:
    /// fields whose status list names it are required, and the saved record takes that status,
    /// as the detail screens do when they change it. Ok returns the saved record under the keys
    /// the callers read; Cancel returns Canceled, on which the detail screens put their status
    /// spinner back.
    /// </summary>
    [Activity(Label = "EditUDFActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize, ConfigurationChanges = ConfigChanges.Orientation)]
    public class EditUDFActivity : AppCompatActivity
    {
        /// <summary>
        /// Save finds the fields fragment again by this tag, so ShowFields must add it under the
        /// same tag.
        /// </summary>
        const string FieldsTag = "EditUDFFields";

        WorkOrderVM workOrder;
        ServiceRequestVM serviceRequest;
        ConditionAssessmentVM conditionAssessment;
        AssetVM asset;
        InspectionVM inspection;
        string status;

        /// <summary>
        /// Holds the record's own field objects. Values the fragment writes into them are what the
        /// update call sends and what goes back to the caller.
        /// </summary>
        List<CustomFieldVM> customFields = new List<CustomFieldVM>();
        List<AssetAttributesVM> attributeCells = new List<AssetAttributesVM>();
        CustomFieldValidator customFieldValidator = new CustomFieldValidator();
        bool usesAttributeZones;

        TextView txtUdfRecord, txtUdfEmpty;
        Button btnUdfSave, btnUdfCancel;

        WorkOrderService workOrderService;
        ServiceRequestService serviceRequestService;
        ConditionAssessmentService conditionAssessmentService;
        AssetInventoryService assetInventoryService;
        InspectionService inspectionService;

        public EditUDFActivity()
        {
            workOrderService = WorkOrderService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            conditionAssessmentService = ConditionAssessmentService.Instance;
            assetInventoryService = AssetInventoryService.Instance;
            inspectionService = InspectionService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Called outside the try so that the activity is always set up, even when reading the
            // record fails.
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_edit_udf);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                toolbar.Title = GetString(Resource.String.acct_udf_title);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                toolbar.NavigationClick += (sender, e) => OnBackPressed();

                txtUdfRecord = FindViewById<TextView>(Resource.Id.txtUdfRecord);
                txtUdfEmpty = FindViewById<TextView>(Resource.Id.txtUdfEmpty);
                btnUdfSave = FindViewById<Button>(Resource.Id.btnUdfSave);
                btnUdfCancel = FindViewById<Button>(Resource.Id.btnUdfCancel);
                btnUdfSave.Click += async (sender, e) => await Save();
                btnUdfCancel.Click += (sender, e) => OnBackPressed();

                // Runs after the views are found, because it writes the record number into
                // txtUdfRecord. It also runs before ShowFields, which depends on customFields and
                // usesAttributeZones being set.
                ReadRecord();
                ShowFields();
            }
            catch (Exception ex)
            {
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Takes the record from the key its caller used, and the fields to edit from it.
        /// </summary>
        void ReadRecord()
        {
            status = Intent.GetStringExtra("status");
            // Only the first key that is present is used. With no key at all, the field list stays
            // empty, so ShowFields shows the empty text and disables Save.
            if (!string.IsNullOrEmpty(Intent.GetStringExtra("workOrder")))
            {
                workOrder = JsonConvert.DeserializeObject<WorkOrderVM>(Intent.GetStringExtra("workOrder"));
                // A null list is replaced and stored back on the record, so customFields is the
                // record's list and edits reach the saved JSON.
                workOrder.CustomFields = workOrder.CustomFields ?? new List<CustomFieldVM>();
                customFields = workOrder.CustomFields;
                txtUdfRecord.Text = workOrder.WONumber;
            }
            else if (!string.IsNullOrEmpty(Intent.GetStringExtra("serviceRequest")))
            {
                serviceRequest = JsonConvert.DeserializeObject<ServiceRequestVM>(Intent.GetStringExtra("serviceRequest"));
                serviceRequest.CustomFields = serviceRequest.CustomFields ?? new List<CustomFieldVM>();
                customFields = serviceRequest.CustomFields;
                txtUdfRecord.Text = serviceRequest.SRNumber;
            }
            else if (!string.IsNullOrEmpty(Intent.GetStringExtra("ConditionAssessment")))
            {
                conditionAssessment = JsonConvert.DeserializeObject<ConditionAssessmentVM>(Intent.GetStringExtra("ConditionAssessment"));
                // The copy is assigned back to the record, so the record and customFields again
                // share one list.
                customFields = (conditionAssessment.CustomFields ?? new List<CustomFieldVM>()).ToList();
                conditionAssessment.CustomFields = customFields;
                txtUdfRecord.Text = conditionAssessment.AssesmentNumber;
            }
            else if (!string.IsNullOrEmpty(Intent.GetStringExtra("Assetmodel")))
            {
                asset = JsonConvert.DeserializeObject<AssetVM>(Intent.GetStringExtra("Assetmodel"));
                asset.AttributeZones = (asset.AttributeZones ?? new List<ClassAttributeZoneVM>()).ToList();
                usesAttributeZones = true;
                // A zone heading, then its fields, zone by zone, as the asset's UDF tab shows them.
                int i = 0;
                foreach (var zone in asset.AttributeZones)
                {
                    AddZone(zone.ZoneLabel, zone.CustomFields, i++);
                }
                txtUdfRecord.Text = asset.AssetNumber;
            }
            else if (!string.IsNullOrEmpty(Intent.GetStringExtra("Inspection")))
            {
                inspection = JsonConvert.DeserializeObject<InspectionVM>(Intent.GetStringExtra("Inspection"));
                inspection.AttributeZones = (inspection.AttributeZones ?? new List<TypeAttributeZoneVM>()).ToList();
                usesAttributeZones = true;
                int i = 0;
                foreach (var zone in inspection.AttributeZones)
                {
                    AddZone(zone.Zone, zone.CustomFields, i++);
                }
                txtUdfRecord.Text = inspection.InspectionNumber;
            }

            // Must run before the validations below are added, so each field is passed with its
            // required flag already set for the status.
            SetMandatoryForStatus();
            // Replaces the validator from the field initializer. Only this record's fields get
            // validations.
            customFieldValidator = new CustomFieldValidator();
            foreach (CustomFieldVM field in customFields)
            {
                // Each field is validated on the first entry of its CustomFieldData.
                customFieldValidator.AddCustomFieldValidations(x => x.CustomFieldData[0].FieldValue, field);
            }
        }

        /// <summary>
        /// Adds a heading cell, then one cell per field, and also appends each field to
        /// customFields. For example, zone A with 2 fields and zone B with none give 4 cells (A,
        /// A1, A2, B) and 2 fields. If every zone is empty, the screen counts as having no fields.
        /// </summary>
        void AddZone(string zoneName, List<CustomFieldVM> fields, int zoneIndex)
        {
            attributeCells.Add(new AssetAttributesVM { IsZone = true, Name = zoneName, ZoneIndex = zoneIndex });
            foreach (CustomFieldVM field in fields ?? new List<CustomFieldVM>())
            {
                attributeCells.Add(new AssetAttributesVM { IsZone = false, Name = zoneName, Field = field, ZoneIndex = zoneIndex });
                customFields.Add(field);
            }
        }

        /// <summary>
        /// A field with a status list is required exactly when the list names the record's target
        /// status ("Close,Cancel" and "Close"); fields without a list keep their own setting.
        /// </summary>
        void SetMandatoryForStatus()
        {
            // Without a target status, every field keeps the required flag it came with.
            if (string.IsNullOrEmpty(status))
                return;
            foreach (CustomFieldVM field in customFields)
            {
                if (!string.IsNullOrWhiteSpace(field.strStatus))
                {
                    // A field whose list does not name the status becomes optional, even if it
                    // came required. Entries are compared whole and case-sensitively, without
                    // trimming.
                    field.IsMandatory = field.strStatus.Split(',').Contains(status);
                }
            }
        }

        void ShowFields()
        {
            // When there are no fields, no fragment is added and Save cannot be pressed, so Save
            // never runs with no fragment.
            if (!customFields.Any())
            {
                txtUdfEmpty.Visibility = ViewStates.Visible;
                btnUdfSave.Enabled = false;
                return;
            }
            txtUdfEmpty.Visibility = ViewStates.Gone;
            Android.Support.V4.App.Fragment fieldsFragment = usesAttributeZones
                ? (Android.Support.V4.App.Fragment)new CustomAttributeFragment(attributeCells, true)
                : new CustomFieldsFragment(customFields, true);
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.udfFieldsContainer, fieldsFragment, FieldsTag).Commit();
        }

        /// <summary>
        /// Reads the entered values back (they go into the record's own field objects), stops on
        /// validation failures, and otherwise saves the record through its update call.
        /// </summary>
        async Task Save()
        {
            // Maps a field list to its failures. Only the first entry is checked below.
            Dictionary<List<CustomFieldVM>, List<ValidationFailure>> updated = null;
            var fragment = SupportFragmentManager.FindFragmentByTag(FieldsTag);
            if (fragment is CustomFieldsFragment fieldsFragment)
                updated = fieldsFragment.GetUpdatedCustomFields(customFieldValidator);
            else if (fragment is CustomAttributeFragment attributeFragment)
                updated = attributeFragment.GetUpdatedCustomFields(customFieldValidator);

            if (updated != null && updated.Any() && updated.First().Value.Any())
            {
                // Several fields can fail with the same message, and Distinct shows each message
                // once.
                DialogAlert.ShowErrorMessages(this, updated.First().Value.Select(v => v.ErrorMessage).Distinct().ToList(), delegate { }, QuarevikAMCaption.Get("Common", "TitleError"));
                return;
            }

            ProgressDialog progress = ProgressBarLoader.show(this, GetString(Resource.String.acct_please_wait));
            try
            {
                var result = new Intent();
                string errorMessage = null;
                if (workOrder != null)
                {
                    // Both status properties are set, and only when the status actually changes.
                    if (!string.IsNullOrEmpty(status) && status != workOrder.WOStatus)
                    {
                        workOrder.WOStatusValue = status;
                        workOrder.WOStatus = status;
                    }
                    WorkOrderVM saved = await workOrderService.UpdateWorkOrder(workOrder);
                    // The service reports a rejected update through ErrorMessage on the record it
                    // returns, not by throwing.
                    errorMessage = saved?.ErrorMessage;
                    string json = JsonConvert.SerializeObject(saved);
                    // WOUDFFragment reads "workOrder"; WODetailFragment reads "workorder" (and asks
                    // for meter readings when the work order was closed).
                    result.PutExtra("workOrder", json);
                    // Both spellings are put, because the two callers read different keys.
                    result.PutExtra("workorder", json);
                }
                else if (serviceRequest != null)
                {
                    if (!string.IsNullOrEmpty(status))
                        serviceRequest.SRStatus = status;
                    ServiceRequestVM saved = await serviceRequestService.UpdateServiceRequest(serviceRequest);
                    errorMessage = saved?.ErrorMessage;
                    string json = JsonConvert.SerializeObject(saved);
                    // Sent under both casings, like the work order keys.
                    result.PutExtra("servicerequest", json);
                    result.PutExtra("serviceRequest", json);
                }
                else if (conditionAssessment != null)
                {
                    if (!string.IsNullOrEmpty(status))
                        conditionAssessment.CAStatus = status;
                    ConditionAssessmentVM saved = await conditionAssessmentService.UpdateConditionAssessment(conditionAssessment);
                    errorMessage = saved?.ErrorMessage;
                    result.PutExtra("ConditionAssessment", JsonConvert.SerializeObject(saved));
                }
                else if (asset != null)
                {
                    AssetVM saved = await assetInventoryService.UpdateAsset(asset);
                    errorMessage = saved?.ErrorMessage;
                    result.PutExtra("Assetmodel", JsonConvert.SerializeObject(saved));
                }
                else if (inspection != null)
                {
                    InspectionVM saved = await inspectionService.UpdateInspection(inspection);
                    errorMessage = saved?.ErrorMessage;
                    string json = JsonConvert.SerializeObject(saved);
                    result.PutExtra("inspection", json);
                    result.PutExtra("Inspection", json);
                }
                // Dismissed before any error dialog. The catch below dismisses it on the exception
                // path.
                ProgressBarLoader.Dismiss(progress);

                // On a rejected update no result is set and the screen stays open. The entered
                // values stay in the record, so Save can be pressed again.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    return;
                }
                SetResult(Result.Ok, result);
                Finish();
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        public override void OnBackPressed()
        {
            // The Cancel button and the toolbar arrow both end up here. Canceled tells the detail
            // screens to put their status spinner back.
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
