/*
 * Edits one free-text field of a record handed over as JSON, then saves it through the matching
 * service and returns the updated record to the caller. OnCreate reads a "data" bundle from the
 * launching intent, takes its "module" string, builds that module's validator, deserializes the
 * record from a module-specific key and reads a "title" that is both the toolbar text and the
 * selector for which field is edited. InItViews copies the current field value into the text box,
 * and the save button routes the text to the Update method for the module. Only the model and
 * validator for the current module are ever set, so every step branches on module in the same way,
 * and the steps in OnCreate must run in their present order. On a successful save the returned
 * record is serialized into the result intent before the activity finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Services;
using System.Threading.Tasks;
using Android.Graphics;

namespace WelveVo.Droid
{
    /// <summary>
    /// Declaring ScreenSize as handled keeps Android from recreating the activity on that change,
    /// so the model, validator and typed text set up in OnCreate stay in place; portrait lock keeps
    /// orientation from changing at all.
    /// </summary>
    [Activity(Label = "EditDescNoteActivity", ConfigurationChanges = ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditDescNoteActivity : AppCompatActivity
    {
        /// <summary>
        /// Caption rows for the current module; they are used only to look up per-field rules when
        /// the validators are built.
        /// </summary>
        List<EntityCaptionVM> entityCaptions;

        /// <summary>
        /// Service singletons taken in the constructor; lookupService supplies captions, and each
        /// of the others is used only when module names its record type.
        /// </summary>
        WorkOrderService workOrderService;
        LookupService lookupService;
        ServiceRequestService serviceRequestService;
        AssetInventoryService assetService;
        InspectionService inspectionService;
        ConditionAssessmentService assessmentService;

        /// <summary>
        /// At most one validator is created, in GetEntityCaptions, for the current module; the rest
        /// stay null. Only the work-order and service-request validators get rules added here.
        /// </summary>
        QuarevikValidator<AssetVM> assetValidator;
        QuarevikValidator<WorkOrderVM> woValidator;
        QuarevikValidator<ServiceRequestVM> srValidator;
        QuarevikValidator<InspectionVM> inspectionValidator;
        QuarevikValidator<ConditionAssessmentVM> assessmentValidator;

        /// <summary>
        /// Only the model for the current module is deserialized; the others remain null, so any
        /// code reading them must first check module.
        /// </summary>
        WorkOrderVM workOrderVM;
        ServiceRequestVM serviceRequestVM;
        InspectionVM inspectionVM;
        ConditionAssessmentVM assessmentVM;
        AssetVM assetVM;

        /// <summary>
        /// Shared between methods so the save path that shows the loader and the catch blocks that
        /// close it refer to the same dialog; each Update method replaces it with a new loader.
        /// </summary>
        Android.App.ProgressDialog progress;

        /// <summary>
        /// Compared with case-sensitive Equals against five exact strings, so the caller must send
        /// one of them as written; any other value leaves every model and validator null and the
        /// save button does nothing.
        /// </summary>
        string module;

        Button btn_Save;
        EditText et_description;

        /// <summary>
        /// The launching intent and its "data" bundle, which carries module, title and the
        /// serialized record.
        /// </summary>
        Intent IntentData;
        Bundle editBundle;
        private Android.Support.V7.Widget.Toolbar toolbar;

        /// <summary>
        /// "Description" or "Notes" picks the field for work orders and assets; the inspection and
        /// assessment save paths write the text only when the title is "Comment".
        /// </summary>
        string title;

        /// <summary>
        /// Services are fetched here rather than in OnCreate, so they are in place before any
        /// lifecycle callback runs.
        /// </summary>
        public EditDescNoteActivity()
        {
            lookupService = LookupService.Instance;
            workOrderService = WorkOrderService.Instance;
            serviceRequestService = ServiceRequestService.Instance;
            assetService = AssetInventoryService.Instance;
            inspectionService = InspectionService.Instance;
            assessmentService = ConditionAssessmentService.Instance;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {
                // Create your application here
                SetContentView(Resource.Layout.fragment_editdescnote);

                // If the intent has no "data" bundle, editBundle is null and the next line throws,
                // which the catch below turns into an error dialog.
                IntentData = Intent;
                editBundle = IntentData.GetBundleExtra("data");
                module = editBundle.GetString("module");

                // Must follow the read of module, which it uses for both the caption lookup and
                // the choice of validator.
                GetEntityCaptions();

                // Each module keeps its record under its own bundle key; for example module
                // "ServiceRequest" reads "srmodel", while "WorkOrder" reads plain "model".
                if (module.Equals("WorkOrder"))
                {
                    workOrderVM = JsonConvert.DeserializeObject<WorkOrderVM>(editBundle.GetString("model"));
                }
                else if (module.Equals("AssetDetailInfo"))
                {
                    assetVM = JsonConvert.DeserializeObject<AssetVM>(editBundle.GetString("assetmodel"));
                }
                else if (module.Equals("ServiceRequest"))
                {
                    serviceRequestVM = JsonConvert.DeserializeObject<ServiceRequestVM>(editBundle.GetString("srmodel"));
                }
                else if (module.Equals("Inspection"))
                {
                    inspectionVM = JsonConvert.DeserializeObject<InspectionVM>(editBundle.GetString("inspectionmodel"));
                }
                else if (module.Equals("ConditionAssesment"))
                {
                    assessmentVM = JsonConvert.DeserializeObject<ConditionAssessmentVM>(editBundle.GetString("assessmentmodel"));
                }

                // Read before SetToolBar and InItViews, since both use title.
                title = editBundle.GetString("title");

                SetToolBar();

                InItViews();

                SetOnClickListener();
            }
            catch (Exception ex)
            {
                // No save has run yet at this point, so progress holds no loader from this
                // activity.
                ProgressBarLoader.Dismiss(progress);
                string Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void GetEntityCaptions()
        {
            try
            {
                // If no caption row exists for a field, FirstOrDefault passes null to
                // AddValidations. What that does depends on QuarevikValidator.
                entityCaptions = lookupService.FetchEntityCaptions(module);
                // Work orders get rules for both fields the screen can edit and service requests
                // for their description; the remaining three modules get a validator with no rules
                // added here.
                if (module.Equals("WorkOrder"))
                {
                    woValidator = new QuarevikValidator<WorkOrderVM>();
                    woValidator.AddValidations(s => s.WODescription, entityCaptions.FirstOrDefault(s => s.Field == "WODescription"), null);
                    woValidator.AddValidations(s => s.Comments, entityCaptions.FirstOrDefault(s => s.Field == "Comments"), null);
                }
                else if (module.Equals("ServiceRequest"))
                {
                    srValidator = new QuarevikValidator<ServiceRequestVM>();
                    srValidator.AddValidations(s => s.SRDescription, entityCaptions.FirstOrDefault(s => s.Field == "SRDescription"), null);
                }
                else if (module.Equals("AssetDetailInfo"))
                {
                    assetValidator = new QuarevikValidator<AssetVM>();
                }
                else if (module.Equals("Inspection"))
                {
                    inspectionValidator = new QuarevikValidator<InspectionVM>();
                }
                else if (module.Equals("ConditionAssesment"))
                {
                    assessmentValidator = new QuarevikValidator<ConditionAssessmentVM>();
                }

            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void SetToolBar()
        {
            try
            {
                // The toolbar must exist in fragment_editdescnote; its title and colours are set
                // before it becomes the support action bar.
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.sal_toolbar);
                toolbar.SetTitleTextColor(Color.White);
                toolbar.Title = title;
                toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.dotsBlack);
                SetSupportActionBar(toolbar);

                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }

                // The up arrow finishes without calling SetResult, so the caller receives a
                // cancelled result and the record stays unchanged on its side.
                toolbar.NavigationClick += (sender, e) =>
                {
                    Finish();
                };

                // Background colour is applied last, after the toolbar is installed as the action
                // bar.
                CustomColor.SetToolbarBgColor(this, Resource.Color.toolbar_icon_BackgroundColor, toolbar);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void InItViews()
        {
            try
            {
                btn_Save = FindViewById<Button>(Resource.Id.btn_Save);

                et_description = FindViewById<EditText>(Resource.Id.et_description);

                // This WorkOrder check stands apart from the if/else chain that follows, so a work
                // order matches here and then matches none of the later branches.
                if (module.Equals("WorkOrder"))
                {
                    // A title other than "Description" or "Notes" leaves the text box empty.
                    if (title.Equals("Description"))
                    {
                        et_description.Text = workOrderVM.WODescription;
                    }
                    else if (title.Equals("Notes"))
                    {
                        et_description.Text = workOrderVM.Comments;
                    }
                }
                if (module.Equals("AssetDetailInfo"))
                {
                    // For assets, "Description" maps to SecondaryName rather than a description
                    // property.
                    if (title.Equals("Description"))
                    {
                        et_description.Text = assetVM.SecondaryName;
                    }
                    else if (title.Equals("Notes"))
                    {
                        et_description.Text = assetVM.Notes;
                    }
                }
                else if (module.Equals("ServiceRequest"))
                {
                    // Service requests, inspections and assessments each show one fixed field
                    // whatever the title.
                    et_description.Text = serviceRequestVM.SRDescription;
                }
                else if (module.Equals("Inspection"))
                {
                    et_description.Text = inspectionVM.Comments;
                }
                else if (module.Equals("ConditionAssesment"))
                {
                    et_description.Text = assessmentVM.Comments;
                }
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        private void SetOnClickListener()
        {
            try
            {
                // The try around this only covers attaching the handler; errors during a save are
                // caught inside each Update method, which then return false.
                btn_Save.Click += async delegate
                {
                    if (module.Equals("WorkOrder"))
                    {
                        var update = await UpdateWorkOrderAsync(title, et_description.Text);
                        // On false the activity stays open with the typed text intact, so the user
                        // can correct it and press save again.
                        if (update)
                        {
                            var intent = new Intent(this, typeof(MainActivity));
                            // The result carries the record returned by the service, since the
                            // Update method replaced workOrderVM with it before returning true.
                            intent.PutExtra("model", JsonConvert.SerializeObject(workOrderVM));
                            SetResult(Android.App.Result.Ok, intent);
                            Finish();
                        }
                    }
                    else if (module.Equals("AssetDetailInfo"))
                    {
                        var update = await UpdateAsset(title, et_description.Text);
                        if (update)
                        {
                            var intent = new Intent(this, typeof(MainActivity));
                            // Result keys differ per module and from the incoming keys:
                            // "Assetmodel" here versus "assetmodel" on the way in, and later
                            // "inspection" and "conditionAssessment".
                            intent.PutExtra("Assetmodel", JsonConvert.SerializeObject(assetVM));
                            SetResult(Android.App.Result.Ok, intent);
                            Finish();
                        }
                    }
                    else if (module.Equals("ServiceRequest"))
                    {
                        var update = await UpdateServiceRequestAsync(title, et_description.Text);
                        if (update)
                        {
                            var intent = new Intent(this, typeof(MainActivity));
                            intent.PutExtra("srmodel", JsonConvert.SerializeObject(serviceRequestVM));
                            SetResult(Android.App.Result.Ok, intent);
                            Finish();
                        }
                    }
                    else if (module.Equals("Inspection"))
                    {
                        var update = await UpdateInspectionAsync(title, et_description.Text);
                        if (update)
                        {
                            var intent = new Intent(this, typeof(MainActivity));
                            intent.PutExtra("inspection", JsonConvert.SerializeObject(inspectionVM));
                            SetResult(Android.App.Result.Ok, intent);
                            Finish();
                        }
                    }
                    else if (module.Equals("ConditionAssesment"))
                    {
                        var update = await UpdateAssessmentAsync(title, et_description.Text);
                        if (update)
                        {
                            var intent = new Intent(this, typeof(MainActivity));
                            intent.PutExtra("conditionAssessment", JsonConvert.SerializeObject(assessmentVM));
                            SetResult(Android.App.Result.Ok, intent);
                            Finish();
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Writes the text into the field chosen by fieldName, validates the whole record, then
        /// awaits the service; for example fieldName "Notes" sets Comments, and an unknown name
        /// changes nothing before validation.
        /// </summary>
        private async Task<bool> UpdateWorkOrderAsync(string fieldName, string data)
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                var workOrder = workOrderVM;
                switch (fieldName)
                {
                    case "Notes":
                        workOrder.Comments = data;
                        break;
                    case "Description":
                        workOrder.WODescription = data;
                        break;
                }

                var validateResult = woValidator.Validate(workOrder);
                if (validateResult.IsValid)
                {
                    // The service's returned record replaces workOrderVM, and that is what the
                    // click handler serializes into the result.
                    workOrderVM = await workOrderService.UpdateWorkOrder(workOrder);
                    return true;
                }
                // Refuse closes the loader and lists the validator's messages, and its false keeps
                // the screen open.
                return Refuse(validateResult);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }

        /// <summary>
        /// Only "Description" updates a field; any other fieldName sends the record unchanged after
        /// validation.
        /// </summary>
        private async Task<bool> UpdateServiceRequestAsync(string fieldName, string data)
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                var serviceRequest = serviceRequestVM;
                switch (fieldName)
                {
                    case "Description":
                        serviceRequest.SRDescription = data;
                        break;
                }

                var validateResult = srValidator.Validate(serviceRequest);
                if (validateResult.IsValid)
                {
                    serviceRequestVM = await serviceRequestService.UpdateServiceRequest(serviceRequest);
                    return true;
                }
                return Refuse(validateResult);
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }

        /// <summary>A failed validation closes the loader and lists the validator's messages.</summary>
        private bool Refuse(FluentValidation.Results.ValidationResult validateResult)
        {
            ProgressBarLoader.Dismiss(progress);
            // The empty callback means closing the dialog does nothing further; messages appear in
            // the order the validator reported them.
            DialogAlert.ShowErrorMessages(this, validateResult.Errors.Select(e => e.ErrorMessage).ToList(), () => { });
            return false;
        }

        /// <summary>
        /// Sets Comments only when fieldName is "Comment", then validates and saves; an invalid
        /// result returns false without going through Refuse, so no message list is shown.
        /// </summary>
        private async Task<bool> UpdateInspectionAsync(string fieldName, string data)
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                switch (fieldName)
                {
                    case "Comment":
                        inspectionVM.Comments = data;
                        break;
                }

                var valid = inspectionValidator.Validate(inspectionVM).IsValid;
                if (valid)
                {
                    // On success the saved record from the service replaces inspectionVM before
                    // the caller serializes it.
                    inspectionVM = await inspectionService.UpdateInspection(inspectionVM);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }

        /// <summary>
        /// Same flow as the inspection save: "Comment" sets Comments, the record is validated, and
        /// a valid one is sent to the assessment service whose result replaces assessmentVM.
        /// </summary>
        private async Task<bool> UpdateAssessmentAsync(string fieldName, string data)
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                switch (fieldName)
                {
                    case "Comment":
                        assessmentVM.Comments = data;
                        break;
                }

                var valid = assessmentValidator.Validate(assessmentVM).IsValid;
                if (valid)
                {
                    assessmentVM = await assessmentService.UpdateConditionAssessment(assessmentVM);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }

        /// <summary>
        /// Unlike the other save methods this one is public, and on success it closes the loader
        /// itself and shows a toast naming the updated field, for example fieldName "Notes" with
        /// the "Update" action.
        /// </summary>
        public async Task<bool> UpdateAsset(string fieldName, string data)
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                var asset = assetVM;
                // "Notes" sets Notes and "Description" sets SecondaryName, matching the fields
                // InItViews displayed for assets.
                switch (fieldName)
                {
                    case "Notes":
                        asset.Notes = data;
                        break;
                    case "Description":
                        asset.SecondaryName = data;
                        break;
                }

                var validateResult = assetValidator.Validate(asset);
                if (validateResult.IsValid)
                {
                    assetVM = await assetService.UpdateAsset(asset);
                    ProgressBarLoader.Dismiss(progress);
                    Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Update", fieldName), ToastLength.Short).Show();
                    return true;
                }

                ProgressBarLoader.Dismiss(progress);
                List<string> messages = new List<string>();
                // Error messages are gathered by hand here instead of through Refuse, so this path
                // can title the dialog "Error".
                foreach (var error in validateResult.Errors)
                {
                    messages.Add(error.ErrorMessage);
                }

                // The dialog opens only if the validator supplied at least one message; with none,
                // the method just returns false.
                if (messages.Any())
                {
                    DialogAlert.ShowErrorMessages(this, messages, () =>
                    {

                    }, "Error");
                }

                ProgressBarLoader.Dismiss(progress);
                return false;
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                var Message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, Message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                return false;
            }
        }
    }
}
