/*
 * Provides the Android screen for creating or editing one condition assessment, or for creating
 * assessments in bulk for a set of assets. OnCreate reads the intent extras and picks a mode. The
 * full mode loads lookups, captions, auto-numbering and custom fields, then binds the form; the
 * bulk mode shows only a type picker. Spinner handlers and results from child choosers, routed
 * through a one-shot callback stored by StartActivity, collect the user's choices into
 * caBasicInfoVM. Saving validates that object, merges it and the custom fields into
 * conditionAssessment, calls the service and returns the saved model to the caller as JSON.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.Transitions;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using FluentValidation.Results;
using Newtonsoft.Json;
using WelveVo.CustomValidator;
using WelveVo.Droid.Adapters;
using WelveVo.Helpers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    /// <summary>
    /// Locked to portrait, and orientation is listed in ConfigurationChanges, so rotation does not
    /// recreate the activity and the loaded state in the fields is kept. AdjustResize with
    /// StateHidden resizes the layout for the keyboard and keeps the keyboard closed on entry.
    /// </summary>
    [Activity(Label = "ConditionAssessmentAddActivity",ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    public class ConditionAssessmentAddActivity : AppCompatActivity
    {
        #region Fields
        /// <summary>
        /// Only filled in the bulk, module-driven mode; holds just the IDs of the assets sent with
        /// the create-from-asset request.
        /// </summary>
        public List<int> assetIds;
        public List<AssetListVM> assets = new List<AssetListVM>();
        public LookupService lookupService;
        public ConditionAssessmentService conditionAssessmentService;
        /// <summary>
        /// Field metadata for the assessment entity; each entry ties a Field name to the caption
        /// used for labels and passed to the matching validation rule.
        /// </summary>
        public List<EntityCaptionVM> caEntityCaptions;
        public ConditionAssessmentVM conditionAssessment;
        public AutoNumberFormatVM autoNumberFormat;
        /// <summary>
        /// Editable copy of the header fields. Spinner handlers and chooser results write here,
        /// save validates this object, and only then is it copied into conditionAssessment by
        /// UpdateBasicInfo.
        /// </summary>
        public ConditionAssessmentBasicInfoVM caBasicInfoVM = new ConditionAssessmentBasicInfoVM();
        /// <summary>
        /// Rules are added by ConfigureValidation after captions load; until then the validator has
        /// none.
        /// </summary>
        QuarevikValidator<ConditionAssessmentBasicInfoVM> caValidator = new QuarevikValidator<ConditionAssessmentBasicInfoVM>();
        /// <summary>
        /// Created by SetCADetailView and OnSelectAsset; null until a detail list has been shown.
        /// </summary>
        CADetailListRecyclerAdapter caDetailListAdapter;
        ProgressDialog progress;
        /// <summary>
        /// Non-empty only when the caller passes a "module" extra; that switches the whole screen
        /// to the bulk create-from-asset mode, both at startup and on save.
        /// </summary>
        private string module = string.Empty;
        /// <summary>
        /// Assessment type currently chosen. It is used to fetch the detail template, the custom
        /// fields and any existing assessment for a selected asset; zero means no type.
        /// </summary>
        int typeID;
        IList<LookupVM> caTypes;
        IList<LookupVM> parentDepartments;
        IList<LookupVM> childDepartments;
        IList<LookupVM> supervisors;
        IList<LookupVM> leadWorkers;
        IList<LookupVM> statuses;
        IList<EmployeeVM> employeeList;
        /// <summary>
        /// Set by OnSelectAsset when the user picks an asset from the attach screen.
        /// </summary>
        CAAssetVM newAsset;
        /// <summary>
        /// Names of the master lookup groups requested before the lookup filter is reloaded.
        /// </summary>
        string[] lookupList = new string[] { };
        bool isUserAllowed = false;
        /// <summary>
        /// True when the incoming assessment has AssesmentID 0. It decides the title, which fields
        /// are editable and whether save creates or updates.
        /// </summary>
        bool isAddNew = false;
        /// <summary>
        /// Edit permission for an existing record: true only if the user may modify and the status
        /// is not "Close". It controls the enabled state of most fields and the read-only mode of
        /// the detail rows.
        /// </summary>
        public bool isEnable;
        /// <summary>
        /// Comes from the "isAssetEditable" extra and defaults to true; it can only narrow the
        /// asset name field's enabled state.
        /// </summary>
        public bool isAssetEditable = true;
        /// <summary>
        /// Starts true so the first department selection, raised while the pickers are being
        /// filled, keeps the mapped division instead of clearing it.
        /// </summary>
        public bool deptFirstLoad;
        public bool hasCADetails;
        public bool hasUDF;
        public int? departmentID, divisionID;
        Android.Support.V7.Widget.Toolbar toolbar;
        Button btnSave;
        public Spinner caTypePicker, statusPicker, deptPicker, divPicker;
        public TextView supervisorPicker, leadPicker;
        TextView caTypeTextView;
        View caTypeView;
        RecyclerView recyclerViewCAListDetails;
        LinearLayoutManager mLayoutManagerCADetails;
        /// <summary>
        /// Single pending result handler. StartActivity replaces it and OnActivityResult clears it
        /// after one OK result, so only the most recent launch gets a callback.
        /// </summary>
        private Action<int, int, Intent> _resultCallback;
        #endregion fields
        public ConditionAssessmentAddActivity()
        {
            // Both services are shared instances, taken once when the activity is constructed.
            lookupService = LookupService.Instance;
            conditionAssessmentService = ConditionAssessmentService.Instance;
            deptFirstLoad = true;
        }
        /// <summary>
        /// Wraps StartActivityForResult so each launch site supplies its own handler; the request
        /// code is handed back to that handler so one method can branch on it.
        /// </summary>
        public void StartActivity(Intent intent, Action<int, int, Intent> resultCallback, int requestCode = 0)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_conditionassessment_add);
               
                // Read before the toolbar and views are set up, because SetFieldValues combines it
                // with the edit-mode rules.
                isAssetEditable = Intent.GetBooleanExtra("isAssetEditable", true);
                // Both modes read AssesmentID from this deserialized model below, so callers are
                // expected to send it.
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("conditionAssessment")))
                {
                    conditionAssessment = JsonConvert.DeserializeObject<ConditionAssessmentVM>(Intent.GetStringExtra("conditionAssessment"));
                   
                }
                // In bulk mode the assets come from the JSON "assets" extra when present,
                // otherwise from the list held by GisHelper. If neither exists the empty default
                // list stays, so assetIds ends up empty.
                if (!string.IsNullOrEmpty(Intent.GetStringExtra("module")))
                {
                    module = Intent.GetStringExtra("module");
                    if (!string.IsNullOrEmpty(Intent.GetStringExtra("assets")))
                    {
                         assets = JsonConvert.DeserializeObject<List<AssetListVM>>(Intent.GetStringExtra("assets"));
                    }
                    else if (GisHelper.gisAssets != null)
                    {
                        assets = GisHelper.gisAssets;
                    }
                     assetIds = assets.Select(a => a.AssetID).ToList();
                }
                // An ID of 0 marks a record not yet saved; this must be set before SetToolBar,
                // which picks the title from it.
                isAddNew = conditionAssessment.AssesmentID == 0;       
                SetToolBar();
                // Both init methods are async void, so OnCreate returns before loading finishes;
                // each reports its own failures in its own catch block, which the catch here does
                // not see.
                if (string.IsNullOrWhiteSpace(module))
                {
                    InItViewsAsync();
                }
                else
                {
                    InitCreateFromAssetViewAsync();
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                // Any failure while reading extras or choosing the mode is shown as an error
                // dialog, and the activity stays open.
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Sets up the toolbar and wires the save button. The button handler checks module at click
        /// time to choose between the full save and the bulk create.
        /// </summary>
        private void SetToolBar()
        {
            try
            {
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.conditionassessmentAddToolbar);
                btnSave = FindViewById<Button>(Resource.Id.btnSaveConditionAssessment);
                toolbar.SetTitleTextColor(Color.White);
                // The title follows isAddNew, so it is fixed at startup and does not change after
                // a save.
                toolbar.Title = isAddNew ? QuarevikAMCaption.Get("ConditionAssessment", "TittleNewConditionAssessment") : QuarevikAMCaption.Get("ConditionAssessment", "TitleEditCA");
                toolbar.OverflowIcon = ContextCompat.GetDrawable(this, Resource.Drawable.icon_breadcrumb_back);
                SetSupportActionBar(toolbar);
                if (SupportActionBar != null)
                {
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    SupportActionBar.SetDisplayShowHomeEnabled(true);
                }
                // Back navigation closes without setting a result, so the caller sees a cancel.
                toolbar.NavigationClick += delegate
                {
                    Finish();
                };
                btnSave.Click += async (sender, e) =>
                {
                    try
                    {
                        // Same mode switch as in OnCreate: an empty module means the full form is
                        // showing.
                        if (string.IsNullOrWhiteSpace(module))
                        {
                            CreateUpdateCAAsync();
                        }
                        else
                        {
                            await CreateFromAssetCAAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
                // Applies the primary colour to the toolbar background once everything else is
                // wired.
                CustomColor.SetToolbarBgColor(this, Resource.Color.clrPrimary, toolbar);
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Loads and binds the full form in a required order. The detail list's RecyclerView is
        /// configured first because SetAndBindCAView may attach an adapter to it. Lookups and
        /// captions load before MapBasicInfo copies the prepared model. Views are found before
        /// BindSpinnerControls hooks handlers to them, and validation rules come last, once
        /// captions exist. The progress dialog is dismissed on both success and failure.
        /// </summary>
        private async void InItViewsAsync()
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                FindViewById<LinearLayout>(Resource.Id.layoutEmptyListCADetails).Visibility = ViewStates.Gone;
                SetRecyclerView();
                // Applies an already chosen asset to the model; an asset with ID 0 is ignored.
                if (newAsset != null)
                {
                    if (newAsset.AssetID != 0)
                    {
                        conditionAssessment.AssetID = newAsset.AssetID;
                        conditionAssessment.Asset = newAsset;
                    }
                }
              
                await SetAndBindCAView();
                MapBasicInfo();
                SetViews();
                BindSpinnerControls();
                ConfigureValidation();
                ProgressBarLoader.Dismiss(progress);

            }
            catch (System.Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// FindBindViews must run first so SetFieldValues and the later steps have the picker and
        /// text view references.
        /// </summary>
        private void SetViews()
        {
            FindBindViews();
            SetFieldValues();
        }
        /// <summary>
        /// Bulk mode hides the normal info and custom field sections and loads only the
        /// "AssesmentTypes" lookup group. It shows a single type picker labelled with the
        /// "AssesmentTypeID" caption. The chosen type is kept in caBasicInfoVM and typeID for
        /// CreateFromAssetCAAsync.
        /// </summary>
        private async void InitCreateFromAssetViewAsync()
        {
            try
            {
                progress = ProgressBarLoader.show(this, "Please wait...");
                caEntityCaptions = lookupService.FetchEntityCaptions("ConditionAssessment");
              
                FindViewById<RelativeLayout>(Resource.Id.defaultInfoFields).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.txtAssesmentCaption).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.txtAssesmentCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "AssesmentTypeID").Caption;
                FindViewById<FrameLayout>(Resource.Id.customFieldFragment).Visibility = ViewStates.Gone;
                caTypeTextView = FindViewById<EditText>(Resource.Id.etAssesmentType);
                caTypeTextView.Enabled = true;
                lookupList = new string[] { "AssesmentTypes" };
                // The master lookups are fetched first, then the filter reloads its lists from
                // them, so assesmentTypes reflects the fetched data.
                await lookupService.FetchMasterLookups(false, lookupList);
                new QuarevikAMFilter().LoadLookups("ConditionAssessment");
                caTypes = QuarevikAMFilter.assesmentTypes;
                caTypePicker = FindViewById<Spinner>(Resource.Id.ddlAssesmentType);
                caTypePicker.Enabled = true;
                // The list returned by SetPicker replaces caTypes because the handler below
                // indexes caTypes by spinner position; both must hold the same entries in the same
                // order.
                caTypes = new AndroidPickerView(this).SetPicker(caTypePicker, caTypes.ToList(), conditionAssessment.AssesmentTypeName, true, false);
                caTypePicker.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                 {
                     var caType = caTypes.ElementAt(e.Position);
                     // Entries with an Id of 0 or less count as "no type" and clear the selection.
                     // Example: picking an entry with Id 7 sets typeID and AssesmentTypeID to 7
                     // and the name to its Text; picking an entry with Id 0 resets them to 0 and
                     // empty.
                     if (caType != null && caType.Id > 0)
                     {
                         typeID = caType.Id;
                         caBasicInfoVM.AssesmentTypeName = caType.Text;
                         caBasicInfoVM.AssesmentTypeID = caType.Id;
                     }
                     else
                     {
                         caBasicInfoVM.AssesmentTypeName = string.Empty;
                         caBasicInfoVM.AssesmentTypeID = 0;
                         typeID = 0;
                     }

                 };
                ProgressBarLoader.Dismiss(progress);
            }
            catch (System.Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }
        /// <summary>
        /// Fetches the custom fields for this assessment and typeID, rebuilds the custom field
        /// validator from them, and shows or hides the section. It then replaces the fragment in
        /// customFieldFragment under the tag "CustomFields", which SaveUpdateCA uses to find it
        /// again, so the tag must match.
        /// </summary>
        private async Task SetCustomFields()
        {
            try
            {
                // Uses typeID, so callers set it first; a new record passes AssesmentID 0.
                conditionAssessment.CustomFields = (await lookupService.FetchCustomFields("ConditionAssesment", conditionAssessment.AssesmentID, null, null, typeID)) as List<CustomFieldVM>;
                // Runs after the fetch so the validator matches the fields the new fragment shows.
                ValidationForCustomFields();
                if (conditionAssessment.CustomFields.Any())
                {
                    this.hasUDF = true;
                    FindViewById<RelativeLayout>(Resource.Id.defaultCustomFields).Visibility = ViewStates.Visible;
                }
                else
                {
                    this.hasUDF = false;
                    FindViewById<RelativeLayout>(Resource.Id.defaultCustomFields).Visibility = ViewStates.Gone;
                }
                // The fragment is replaced even when the list is empty, so a fragment built for a
                // previously chosen type does not stay on screen.
                Android.Support.V4.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                ft.Replace(Resource.Id.customFieldFragment, new CustomFieldsFragment(conditionAssessment.CustomFields.ToList(), true), "CustomFields");
                ft.Commit();
                return;
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Runs the full save. Only when SaveUpdateCA returns true does it show a create or update
        /// toast, return the saved model as JSON under "conditionAssessment" with Result.Ok, and
        /// finish. On false the screen stays open with the dialog SaveUpdateCA already showed.
        /// </summary>
        private async void CreateUpdateCAAsync()
        {
            try
            {
                if (await SaveUpdateCA())
                {
                    if (isAddNew)
                    {
                        Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Create", "Condition Assessment"), ToastLength.Short).Show();
                    }
                    else
                    {
                        Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Update", "Condition Assessment"), ToastLength.Short).Show();
                    }
                    // The intent names MainActivity only as a carrier for the result extra;
                    // SetResult delivers it to whichever activity started this one.
                    Intent intent = new Intent(this, typeof(MainActivity));
                    intent.PutExtra("conditionAssessment", JsonConvert.SerializeObject(conditionAssessment));
                    SetResult(Result.Ok, intent);
                    Finish();
                }
                
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Bulk create sends the chosen type and every asset ID in one request. Nothing is sent
        /// when no type is chosen (empty name or ID 0); the dialog is just dismissed. The screen
        /// finishes with Result.Ok only when the service returns at least one item; a zero count
        /// leaves it open with no message.
        /// </summary>
        private async Task CreateFromAssetCAAsync()
        {
            // Shown before the try so both the normal path and the catch can dismiss it.
            progress = ProgressBarLoader.show(this, "Please wait...");
            try
            {
                if (!string.IsNullOrEmpty(caBasicInfoVM.AssesmentTypeName) && caBasicInfoVM.AssesmentTypeID != 0)
                {
                    CAInsFromAssetVM caInsFromAsset = new CAInsFromAssetVM()
                    {
                        TypeID = caBasicInfoVM.AssesmentTypeID,
                        Type = caBasicInfoVM.AssesmentTypeName,
                        AssetIDs = assetIds
                    };
                    if ((await conditionAssessmentService.CreateFromAsset(caInsFromAsset)).Count > 0)
                    {
                        Toast.MakeText(this, QuarevikAMExceptionHelper.Success("Create", "Condition Assessment"), ToastLength.Short).Show();
                        Intent intent = new Intent(this, typeof(MainActivity));
                        SetResult(Result.Ok, intent);
                        Finish();
                    }
                }
                ProgressBarLoader.Dismiss(progress);

            }
            catch (System.Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Validates and saves. It reads the text fields into caBasicInfoVM, validates it and
        /// copies it into conditionAssessment. It then collects custom field values and their
        /// errors from the "CustomFields" fragment, and either updates an existing record or
        /// creates a new one. Returns true only when the service call succeeded; each failure path
        /// shows a dialog and returns false, and the progress dialog is dismissed on every return
        /// path.
        /// </summary>
        public async Task<bool> SaveUpdateCA()
        {
            progress = ProgressBarLoader.show(this, "Please wait...");

            bool isValid = true;
            try
            {
                // Must run before validation so typed text is included; spinner and chooser values
                // were already written by their handlers.
                SetUpdatedCABasicInfo();
                List<string> errorMessages = new List<string>();
                ValidationResult validationResult = caValidator.Validate(caBasicInfoVM);
              
                if (validationResult.IsValid)
                {
                    // From here on conditionAssessment holds the edited header even if a later
                    // step stops the save.
                    conditionAssessment.UpdateBasicInfo(caBasicInfoVM);
                    if (errorMessages.Any())
                    {
                        isValid = ShowErrorMessages(errorMessages);
                    }
                    else
                    {
                        var customFieldFragment = (CustomFieldsFragment)SupportFragmentManager.FindFragmentByTag("CustomFields");
                        // The result pairs the collected fields (Key) with their validation
                        // failures (Value); only the first pair is read below.
                        var updatedCustomFields = customFieldFragment.GetUpdatedCustomFields(customFieldValidator);
                        if (isAddNew == false)
                        {
                            // Custom field values are taken only when the section is shown. Any
                            // failure message stops the save and keeps the previous custom field
                            // list.
                            if (hasUDF && updatedCustomFields.Any())
                            {
                                if (updatedCustomFields.First().Value.Any())
                                {
                                    isValid = ShowErrorMessages(updatedCustomFields.First().Value.Select(s => s.ErrorMessage).ToList());
                                }
                                else
                                {
                                    conditionAssessment.CustomFields = updatedCustomFields.First().Key;
                                }
                            }
                            // Closing a record that has details requires a non-zero total ACI.
                            // CalculateACI returns exactly "0.00" for a zero sum, which is why a
                            // string compare works. Example: details whose WeightedACI are all
                            // null give "0.00", so a status of "Close" is rejected with the
                            // MsgACIZero warning.
                            if (conditionAssessment.CAAssessmentDetails != null && conditionAssessment.CAAssessmentDetails.Count > 0 && conditionAssessment.CAStatus.Equals("Close") && (CalculateACI() == "0.00"))
                            {
                                DialogAlert.Show(this, QuarevikAMCaption.Get("ConditionAssessment", "MsgACIZero"), "Warning");
                                isValid = false;
                            }
                            if (isValid)
                            {
                                // The adapter's list replaces the model's details so edits made in
                                // the rows are sent; this happens only when the model already has
                                // details.
                                if (conditionAssessment.CAAssessmentDetails.Any())
                                {
                                    conditionAssessment.CAAssessmentDetails = caDetailListAdapter.GetCAAssessmentList();
                                }
                                ConditionAssessmentVM conditionAssessmentVM = await conditionAssessmentService.UpdateConditionAssessment(conditionAssessment);
                                // A non-empty ErrorMessage from the service is reported with the
                                // generic "MsgNoExist" caption rather than the service's own text.
                                if (!string.IsNullOrEmpty(conditionAssessmentVM.ErrorMessage))
                                {
                                    isValid = ShowErrorMessages(new List<string>() { QuarevikAMCaption.Get("Common", "MsgNoExist") });
                                }
                                else
                                {
                                    // The returned model becomes the current state, and the basic
                                    // info, detail list and custom field fragment are rebuilt from
                                    // it, so a later save starts from the server's data.
                                    conditionAssessment = conditionAssessmentVM;
                                    MapBasicInfo();
                                    SetCADetailView();
                                    if (conditionAssessment.CustomFields.Any())
                                    {
                                        this.hasUDF = true;
                                        FindViewById<RelativeLayout>(Resource.Id.defaultCustomFields).Visibility = ViewStates.Visible;
                                        Android.Support.V4.App.FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                                        ft.Replace(Resource.Id.customFieldFragment, new CustomFieldsFragment(conditionAssessment.CustomFields.ToList(), true), "CustomFields");
                                        ft.Commit();
                                    }
                                    else
                                    {
                                        this.hasUDF = false;
                                        FindViewById<RelativeLayout>(Resource.Id.defaultCustomFields).Visibility = ViewStates.Gone;
                                    }
                                    isValid = true;
                                }
                            }
                        }
                        else
                        {
                            // Same custom field handling as for an update.
                            if (this.hasUDF && updatedCustomFields.Any())
                            {
                                if (updatedCustomFields.First().Value.Any())
                                {
                                    isValid = ShowErrorMessages(updatedCustomFields.First().Value.Select(s => s.ErrorMessage).ToList());
                                }
                                else
                                {
                                    conditionAssessment.CustomFields = updatedCustomFields.First().Key;
                                }
                            }
                            if (isValid)
                            {
                                // The adapter can still be null for a new record when no type has
                                // been chosen, so it is checked here.
                                if (caDetailListAdapter != null && conditionAssessment.CAAssessmentDetails.Any())
                                {
                                    conditionAssessment.CAAssessmentDetails = caDetailListAdapter.GetCAAssessmentList();
                                }
                                ConditionAssessmentVM conditionAssessmentVM = await conditionAssessmentService.CreateConditionAssesment(conditionAssessment);
                                // Replaced whether or not the service reported an error; the
                                // returned model's ErrorMessage is checked next.
                                conditionAssessment = conditionAssessmentVM;
                            }
                            if (!string.IsNullOrEmpty(conditionAssessment.ErrorMessage))
                            {
                                errorMessages.Add(QuarevikAMCaption.Get("Common", "MsgNoExist"));
                                isValid = ShowErrorMessages(errorMessages);
                            }
                        }
                    }
                }
                else
                {
                    // Each failure message from the validator is collected into one dialog.
                    errorMessages = new List<string>();
                    foreach (ValidationFailure error in validationResult.Errors)
                    {
                        errorMessages.Add(error.ErrorMessage);
                    }
                    isValid = ShowErrorMessages(errorMessages);
                }
                ProgressBarLoader.Dismiss(progress);
                return isValid;
            }
            catch (Exception ex)
            {
                ProgressBarLoader.Dismiss(progress);
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                // The dialog receives the exception type name and a callback that reruns
                // CreateUpdateCAAsync.
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"), ex.GetType().ToString(), () => CreateUpdateCAAsync());
                isValid = false;
            }

            return isValid;
        }
        /// <summary>
        /// Reads the three free-text fields into caBasicInfoVM and turns ID 0, which the pickers
        /// use for "none", into null. Example: a supervisor cleared to 0 is sent as null, while 15
        /// stays 15.
        /// </summary>
        private void SetUpdatedCABasicInfo()
        {
            caBasicInfoVM.AssesmentNumber = FindViewById<TextView>(Resource.Id.etAssesmentNumber).Text;
            caBasicInfoVM.AssesmentDate = FindViewById<TextView>(Resource.Id.etAssesmentDate).Text;
            caBasicInfoVM.Comments = FindViewById<TextView>(Resource.Id.etComments).Text;
            caBasicInfoVM.Supervisor = caBasicInfoVM.Supervisor == 0 ? null : caBasicInfoVM.Supervisor;
            caBasicInfoVM.AssignedTo = caBasicInfoVM.AssignedTo == 0 ? null : caBasicInfoVM.AssignedTo;
            caBasicInfoVM.ParentDivisionID = caBasicInfoVM.ParentDivisionID == 0 ? null : caBasicInfoVM.ParentDivisionID;
            caBasicInfoVM.DivisionID = caBasicInfoVM.DivisionID == 0 ? null : caBasicInfoVM.DivisionID;
        }
        /// <summary>
        /// Always returns false so callers can write isValid = ShowErrorMessages(...) in one step.
        /// </summary>
        private bool ShowErrorMessages(List<string> errorMessages)
        {
            DialogAlert.ShowErrorMessages(this, errorMessages, () => { });
            return false;
        }
        /// <summary>
        /// Binds the form pickers. Handlers are attached first so the selection events raised as
        /// the pickers are filled reach them. Departments and statuses are bound to the model's
        /// current values. The type spinner is shown only for a new record; an existing record
        /// shows its type as disabled text, so the type cannot change after creation.
        /// </summary>
        private void BindSpinnerControls()
        {
            try
            {
                BindDropdownEvent();
                parentDepartments = lookupService.GetDepartments();
                parentDepartments = new AndroidPickerView(this).SetPicker(deptPicker, parentDepartments.ToList(), conditionAssessment.ParentDivision, true, false);
                // The division list starts empty; the department handler fills it from the
                // selected parent.
                childDepartments = new List<LookupVM>();
                statuses = lookupService.GetOptions("CAStatus");
                statuses = new AndroidPickerView(this).SetPicker(statusPicker, statuses.ToList(), conditionAssessment.CAStatus, false, true);
                if (isAddNew)
                {
                    this.caTypePicker.Visibility = ViewStates.Visible;
                    this.caTypeView.Visibility = ViewStates.Visible;
                    this.caTypeTextView.Visibility = ViewStates.Gone;
                    caTypes = lookupService.GetAssesmentTypes();
                    new AndroidPickerView(this).SetPicker(caTypePicker, caTypes.ToList(), conditionAssessment.AssesmentTypeName, false);
                }
                else
                {
                    this.caTypePicker.Visibility = ViewStates.Gone;
                    this.caTypeView.Visibility = ViewStates.Gone;
                    this.caTypeTextView.Visibility = ViewStates.Visible;
                    this.caTypeTextView.Text = conditionAssessment.AssesmentTypeName;
                    this.caTypeTextView.Enabled = false;
                }

                // Supervisor and assigned-to are plain text views showing names; their lists are
                // kept for the employee chooser opened on click.
                supervisors = lookupService.GetSupervisors("ConditionAssessment");
                supervisorPicker.Text = conditionAssessment.SupervisorName;

                leadWorkers = lookupService.GetLeadWorkers("ConditionAssessment");
                leadPicker.Text = conditionAssessment.EmployeeName;
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Attaches selection handlers that copy spinner choices into caBasicInfoVM. For a new
        /// record, choosing a type also loads that type's detail template and custom fields, so
        /// changing the type rebuilds both sections.
        /// </summary>
        private void BindDropdownEvent()
        {
            try
            {
                this.caTypePicker.ItemSelected += async (object sender, AdapterView.ItemSelectedEventArgs e) =>
                 {
                     LookupVM caType = caTypes.ElementAt(e.Position);
                     if (caType != null && caType.Id > 0)
                     {
                         typeID = caType.Id;
                         caBasicInfoVM.AssesmentTypeName = caType.Text;
                         caBasicInfoVM.AssesmentTypeID = caType.Id;
                     }
                     else
                     {
                         caBasicInfoVM.AssesmentTypeName = string.Empty;
                         caBasicInfoVM.AssesmentTypeID = 0;
                         typeID = 0;
                     }
                     if (isAddNew)
                     {
                         // The detail template for typeID, which is 0 when the type was cleared,
                         // replaces the model details before SetCADetailView redraws the list.
                         this.conditionAssessment.CAAssessmentDetails = (await conditionAssessmentService.FetchConditionDetails(typeID)) as List<AssessmentDetailVM>;
                         this.SetCADetailView();
                         await SetCustomFields();
                     }
                 };
                this.statusPicker.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    // The permission check uses the status OptionID. A status the user may not set
                    // is undone by ResetStatus, which moves the spinner back to the stored status.
                    if (ViewHelper.IsUserAllowed(this, "ConditionAssesment", statuses.ElementAt(e.Position).OptionID))
                    {
                        // Skips the update when the spinner reports the status that is already
                        // stored, as happens when ResetStatus reselects it.
                        if (!caBasicInfoVM.CAStatus.Equals(statuses.ElementAt(e.Position).OptionID))
                        {
                            LookupVM status = statuses.ElementAt(e.Position);
                            // Status entries with Id 0 or less clear the stored status.
                            if (status != null && status.Id > 0)
                            {
                                caBasicInfoVM.CAStatus = status.OptionID;
                            }
                            else
                            {
                                caBasicInfoVM.CAStatus = string.Empty;
                            }

                        }
                    }
                    else
                    {
                        ResetStatus();
                    }
                };

                // Three cases. A later selection of a real department stores it, clears the
                // division and reloads the division choices. The first event keeps the mapped
                // values and only builds the division list. A non-department entry clears both.
                // Example: on first load with ParentDivisionID 5, the children of 5 are loaded and
                // DivisionID is taken from the entry the division picker then shows.
                deptPicker.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    LookupVM department = parentDepartments.ElementAt(e.Position);
                    if (deptFirstLoad == false && department != null && department.Id > 0)
                    {
                        caBasicInfoVM.ParentDivision = department.Text;
                        caBasicInfoVM.ParentDivisionID = department.Id;
                        caBasicInfoVM.Division = string.Empty;
                        caBasicInfoVM.DivisionID = 0;
                        // Division choices are loaded for the newly chosen parent; Division was
                        // just emptied, so the picker binds with no prior selection.
                        childDepartments = lookupService.GetDepartments(caBasicInfoVM.ParentDivisionID) as List<LookupVM>;
                        childDepartments = new AndroidPickerView(this).SetPicker(divPicker, childDepartments.ToList(), caBasicInfoVM.Division, true, false);
                    }
                    else if (deptFirstLoad)
                    {
                        this.childDepartments = caBasicInfoVM.ParentDivisionID > 0 ? lookupService.GetDepartments(caBasicInfoVM.ParentDivisionID) as List<LookupVM> : new List<LookupVM>();
                        childDepartments = new AndroidPickerView(this).SetPicker(divPicker, childDepartments.ToList(), caBasicInfoVM.Division, true, false);
                        // Reads the division at the picker's current position, which SetPicker set
                        // from caBasicInfoVM.Division.
                        if (childDepartments.Any())
                        {
                            caBasicInfoVM.DivisionID = childDepartments.ElementAt(divPicker.SelectedItemPosition).Id;
                        }
                        // Cleared so every later event is treated as a user choice.
                        deptFirstLoad = false;
                    }
                    else
                    {
                        caBasicInfoVM.ParentDivision = string.Empty;
                        caBasicInfoVM.ParentDivisionID = 0;
                        caBasicInfoVM.Division = string.Empty;
                        caBasicInfoVM.DivisionID = 0;
                        childDepartments = new List<LookupVM>();
                        childDepartments = new AndroidPickerView(this).SetPicker(divPicker, childDepartments.ToList(), caBasicInfoVM.Division, true, false);
                    }
                };
                divPicker.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    // Entries with Id 0 or less clear the division.
                    LookupVM department = childDepartments.ElementAt(e.Position);
                    if (department != null && department.Id > 0)
                    {
                        caBasicInfoVM.Division = department.Text;
                        caBasicInfoVM.DivisionID = department.Id;
                    }
                    else
                    {
                        caBasicInfoVM.Division = string.Empty;
                        caBasicInfoVM.DivisionID = 0;
                    }
                };
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }
        /// <summary>
        /// Moves the status spinner to the entry whose OptionID matches the stored status.
        /// </summary>
        private void ResetStatus()
        {
            try
            {
                int position = -1;
                position = statuses.ToList().FindIndex(r => r.OptionID == caBasicInfoVM.CAStatus);
                statusPicker.SetSelection(position);
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Adds a rule for each header field, each using the caption record for that field, so
        /// captions must already be loaded. The type rule is on AssesmentTypeName but uses the
        /// "AssesmentTypeID" caption, and the department rule likewise uses "ParentDivisionID". It
        /// then rebuilds the custom field validator.
        /// </summary>
        private void ConfigureValidation()
        {
            try
            {
                caValidator.AddValidations(s => s.AssesmentNumber, caEntityCaptions.FirstOrDefault(s => s.Field == "AssesmentNumber"));
                caValidator.AddValidations(s => s.AssesmentTypeName, caEntityCaptions.FirstOrDefault(s => s.Field == "AssesmentTypeID"));
                caValidator.AddValidations(s => s.AssetName, caEntityCaptions.FirstOrDefault(s => s.Field == "AssetName"));
                caValidator.AddValidations(s => s.EmployeeName, caEntityCaptions.FirstOrDefault(s => s.Field == "AssignedTo"));
                caValidator.AddValidations(s => s.CAStatus, caEntityCaptions.FirstOrDefault(s => s.Field == "CAStatus"));
                caValidator.AddValidations(s => s.ParentDivision, caEntityCaptions.FirstOrDefault(s => s.Field == "ParentDivisionID"));
                caValidator.AddValidations(s => s.Division, caEntityCaptions.FirstOrDefault(s => s.Field == "DivisionID"));
                caValidator.AddValidations(s => s.SupervisorName, caEntityCaptions.FirstOrDefault(s => s.Field == "Supervisor"));
                caValidator.AddValidations(s => s.Comments, caEntityCaptions.FirstOrDefault(s => s.Field == "Comments"));
                ValidationForCustomFields();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }
        /// <summary>
        /// Public so code outside this class can refresh the total label; it prepends the caption
        /// to the given text and does not recompute anything.
        /// </summary>
        public void SetACIOnChange(string total)
        {
            TextView caDetailTotalText = FindViewById<TextView>(Resource.Id.totalConditionAssessment);
            caDetailTotalText.Text = QuarevikAMCaption.Get("ConditionAssessment", "LblAverageWeightedVal") + total;
        }
        /// <summary>
        /// Initialized here so SaveUpdateCA always has a validator, even when no custom fields were
        /// loaded.
        /// </summary>
        CustomFieldValidator customFieldValidator = new CustomFieldValidator();
        /// <summary>
        /// A new validator is built from the current custom field list, with one rule per field on
        /// its first data value. When the list is empty the previous validator is left in place.
        /// </summary>
        private void ValidationForCustomFields()
        {
            if (conditionAssessment.CustomFields.Any())
            {
                customFieldValidator = new CustomFieldValidator();
                foreach (CustomFieldVM cf in conditionAssessment.CustomFields)
                {
                    customFieldValidator.AddCustomFieldValidations(x => x.CustomFieldData[0].FieldValue, cf);
                }
            }
        }
        /// <summary>
        /// Vertical list with a divider drawable between rows. HasFixedSize tells the RecyclerView
        /// that item changes do not alter its own size.
        /// </summary>
        private void SetRecyclerView()
        {
            recyclerViewCAListDetails = FindViewById<RecyclerView>(Resource.Id.caDetailsList);
            ((SimpleItemAnimator)recyclerViewCAListDetails.GetItemAnimator()).SupportsChangeAnimations = true;
            recyclerViewCAListDetails.HasFixedSize = true;
            mLayoutManagerCADetails = new LinearLayoutManager(this);
            recyclerViewCAListDetails.SetLayoutManager(mLayoutManagerCADetails);
            DividerItemDecoration dividerConditionAssessmentDetails = new DividerItemDecoration(recyclerViewCAListDetails.Context, (int)Orientation.Vertical);
            dividerConditionAssessmentDetails.SetDrawable(ContextCompat.GetDrawable(recyclerViewCAListDetails.Context, Resource.Drawable.line_divider));
            recyclerViewCAListDetails.AddItemDecoration(dividerConditionAssessmentDetails);
        }
        /// <summary>
        /// Shows the detail section and the total when the model has details, and hides both
        /// otherwise. Each call creates a new adapter from the current details. Rows are read-only
        /// for an existing record whose isEnable is false, for example a closed record.
        /// </summary>
        private void SetCADetailView()
        {
            if (conditionAssessment.CAAssessmentDetails.Any())
            {
                this.hasCADetails = true;
                FindViewById<RelativeLayout>(Resource.Id.defaultConditionAssessmentDetails).Visibility = ViewStates.Visible;
                caDetailListAdapter = new CADetailListRecyclerAdapter(this, null, conditionAssessment.CAAssessmentDetails.ToList(), conditionAssessment, isAddNew, !isAddNew && this.isEnable == false, true);
                caDetailListAdapter.RefreshList(-1);
                recyclerViewCAListDetails.SetAdapter(caDetailListAdapter);
                FindViewById<TextView>(Resource.Id.totalConditionAssessment).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.totalConditionAssessment).Text = QuarevikAMCaption.Get("ConditionAssessment", "LblAverageWeightedVal") + CalculateACI();
            }
            else
            {
                this.hasCADetails = false;
                FindViewById<RelativeLayout>(Resource.Id.defaultConditionAssessmentDetails).Visibility = ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.totalConditionAssessment).Visibility = ViewStates.Gone;

            }
        }
        /// <summary>
        /// Sums WeightedACI across all details, counting null as 0 and rounding to two places after
        /// each addition. Example: 1.234 then 2.1 gives 1.23, then 3.33, returned as "3.33". A null
        /// list or a zero sum returns the fixed text "0.00"; other values use double.ToString, so
        /// 3.5 gives "3.5".
        /// </summary>
        public string CalculateACI()
        {
            double weightAci = 0.00;
            if (conditionAssessment.CAAssessmentDetails != null)
            {
                foreach (var item in conditionAssessment.CAAssessmentDetails)
                {
                    double wc = item.WeightedACI == null ? 0.00 : (double)item.WeightedACI;
                    weightAci = Math.Round(weightAci + wc, 2);
                }
            }
            return weightAci == 0.00 ? "0.00" : weightAci.ToString();
        }
        /// <summary>
        /// Sets each label from the caption whose Field matches, then finds the pickers and enables
        /// them for a new record or when isEnable is true. Example: an existing record with status
        /// "Close" has isEnable false, so all of them are disabled. The supervisor and assigned-to
        /// click handlers are attached last, after those views are found.
        /// </summary>
        private void FindBindViews()
        {
            try
            {
                FindViewById<TextView>(Resource.Id.txtCANumberCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "AssesmentNumber").Caption;
                FindViewById<TextView>(Resource.Id.txtTypeCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "AssesmentTypeID").Caption;
                FindViewById<TextView>(Resource.Id.txtCAAssetCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "AssetName").Caption;
                FindViewById<TextView>(Resource.Id.txtCAStatusCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "CAStatus").Caption;
                FindViewById<TextView>(Resource.Id.txtCADepartmentsCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "DepartmentID").Caption;
                FindViewById<TextView>(Resource.Id.txtCADivisionCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "DivisionID").Caption;
                FindViewById<TextView>(Resource.Id.txtCASupervisorCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "Supervisor").Caption;
                FindViewById<TextView>(Resource.Id.txtCAAssignedToCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "AssignedTo").Caption;
                FindViewById<TextView>(Resource.Id.txtCADateCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "EditAssesmentDate").Caption;
                FindViewById<TextView>(Resource.Id.txtCACommentsCaption).Text = caEntityCaptions.FirstOrDefault(s => s.Field == "Comments").Caption;
                // The edit layout has its own type spinner, separate from the ddlAssesmentType
                // spinner used in bulk mode.
                this.caTypePicker = FindViewById<Spinner>(Resource.Id.ddlAssesmentTypeConditionUpdate);
                this.statusPicker = FindViewById<Spinner>(Resource.Id.ddlCAStatus);
                this.statusPicker.Enabled = this.isAddNew || this.isEnable;
                this.deptPicker = FindViewById<Spinner>(Resource.Id.ddlCADepartments);
                this.deptPicker.Enabled = this.isAddNew || this.isEnable;
                this.divPicker = FindViewById<Spinner>(Resource.Id.ddlCADivision);
                this.divPicker.Enabled = this.isAddNew || this.isEnable;
                this.supervisorPicker = FindViewById<TextView>(Resource.Id.ddlCASupervisor);
                this.supervisorPicker.Enabled = this.isAddNew || this.isEnable;
                this.leadPicker = FindViewById<TextView>(Resource.Id.ddlCAAssignedTo);
                this.leadPicker.Enabled = this.isAddNew || this.isEnable;
                this.caTypeTextView = FindViewById<EditText>(Resource.Id.txtTypeUpdate);
                this.caTypeTextView.Enabled = this.isAddNew || this.isEnable;
                this.caTypeView = FindViewById<View>(Resource.Id.layoutType);
                this.caTypeView.Enabled = this.isAddNew || this.isEnable;
                BindPickerClickEvent();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Fills the header fields from conditionAssessment, sets their enabled state, and wires
        /// the asset and date fields to their choosers.
        /// </summary>
        private void SetFieldValues()
        {
            try
            {
                FindViewById<TextView>(Resource.Id.etAssesmentNumber).Text = conditionAssessment.AssesmentNumber;
                // A locked auto-number format disables the number field. Without a format, or when
                // it is unlocked, the next statement replaces this with the general edit rule:
                // editable for a new record or when isEnable is true.
                FindViewById<TextView>(Resource.Id.etAssesmentNumber).Enabled = autoNumberFormat == null ? true : !autoNumberFormat.IsLocked;
                if (autoNumberFormat == null || !autoNumberFormat.IsLocked)
                {
                    FindViewById<TextView>(Resource.Id.etAssesmentNumber).Enabled = isAddNew || this.isEnable;
                }
                // The asset name cannot be typed; the field is not focusable and a click opens the
                // asset chooser instead.
                FindViewById<EditText>(Resource.Id.etAssetName).SetCursorVisible(false);
                FindViewById<EditText>(Resource.Id.etAssetName).Focusable = false;
                FindViewById<EditText>(Resource.Id.etAssetName).Click += (sender, e) => { OnAddAssetModalOpen(); };
                FindViewById<ImageView>(Resource.Id.addAssetLocationImg).SetImageDrawable(new FontDrawable(this, QuarevikFont.Identify, CustomColor.GetColor(this, Resource.Color.clrWhite), 24, "quarevik.ttf"));
                FindViewById<ImageView>(Resource.Id.addAssetLocationImg).Click += (sender, e) => {  };
                // "{0:g}" is the current culture's short date plus short time; a null date shows
                // DateTime.MinValue.
                FindViewById<TextView>(Resource.Id.etAssesmentDate).Text = string.Format("{0:g}", conditionAssessment.AssesmentDate == null ? DateTime.MinValue : conditionAssessment.AssesmentDate);
                // No keyboard input type, so the date can only be changed through the date picker
                // opened on click.
                FindViewById<EditText>(Resource.Id.etAssesmentDate).InputType = Android.Text.InputTypes.Null;
                FindViewById<EditText>(Resource.Id.etAssesmentDate).Enabled = isAddNew || this.isEnable;
                FindViewById<EditText>(Resource.Id.etAssesmentDate).Click += CAInfoDate_Click;
                if (!isAddNew)
                {
                    bool isAssetInventoryAllowed = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW);
                    FindViewById<EditText>(Resource.Id.etAssetName).Text = conditionAssessment.AssetName;
                    // Editable only if the user may view assets and isEnable is true; otherwise
                    // disabled.
                    FindViewById<EditText>(Resource.Id.etAssetName).Enabled = isAssetInventoryAllowed ? this.isEnable : isAssetInventoryAllowed;
                    FindViewById<EditText>(Resource.Id.etComments).Text = conditionAssessment.Comments;
                    FindViewById<EditText>(Resource.Id.etComments).Enabled = this.isEnable;
                }
                // This runs after the edit-mode setting above, so isAssetEditable from the intent
                // can only further lock the asset field.
                FindViewById<EditText>(Resource.Id.etAssetName).Enabled = FindViewById<EditText>(Resource.Id.etAssetName).Enabled && this.isAssetEditable;
                FindViewById<EditText>(Resource.Id.etAssetClass).Enabled = false;
                FindViewById<EditText>(Resource.Id.etAssetCategory).Enabled = false;
                // The attached asset's values override the name set above.
                if (conditionAssessment.Asset != null)
                {
                    FindViewById<EditText>(Resource.Id.etAssetName).Text = conditionAssessment.Asset.AssetName;
                    FindViewById<EditText>(Resource.Id.etAssetClass).Text = conditionAssessment.Asset.AMClass;
                    FindViewById<EditText>(Resource.Id.etAssetCategory).Text = conditionAssessment.Asset.Category;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Opens a date picker and writes the chosen time back in the same "{0:g}" format, which
        /// SetUpdatedCABasicInfo later reads as text.
        /// </summary>
        void CAInfoDate_Click(object sender, EventArgs e)
        {
            DatePickerHelper startDatefragment = DatePickerHelper.NewInstance(delegate (DateTime time)
            {
                FindViewById<EditText>(Resource.Id.etAssesmentDate).Text = string.Format("{0:g}", time);
            }, false);
            startDatefragment.Show(SupportFragmentManager, null);
        }
        /// <summary>
        /// Opens the asset chooser in single-select mode with no preselected IDs; the choice
        /// arrives under request code 101 in OnActivityResultAsync.
        /// </summary>
        private void OnAddAssetModalOpen()
        {
            Intent intent = new Intent(this.BaseContext, typeof(AttachAssetActivity));
            intent.PutExtra("isMultiSelect", false);
            intent.PutExtra("WorkOrderAssetIds", new int[] { });
            intent.PutExtra("moduleName", "ConditionAssessment");
            StartActivity(intent, OnActivityResultAsync, 101);
        }
        /// <summary>
        /// Loads captions, master lookups and the auto-number format, then prepares the model. A
        /// new record gets the add permission, a number, status "New", the current date and, when
        /// the logged-in employee is known, that employee's department and division as defaults. An
        /// existing record gets the modify permission and isEnable, shows its details, and loads
        /// custom fields for its type.
        /// </summary>
        private async Task SetAndBindCAView()
        {
            try
            {
                caEntityCaptions = lookupService.FetchEntityCaptions("ConditionAssessment");
              
                lookupList = new string[] { "CAStatus", "Employees", "Departments", "AssesmentTypes" };
                // Fetched before LoadLookups so the filter lists are built from the fetched data.
                await lookupService.FetchMasterLookups(false, lookupList);
                new QuarevikAMFilter().LoadLookups("ConditionAssessment");
                // Awaited before the number is assigned below, since NextID is used only when the
                // format auto-generates.
                await GetCaAutoNumberFormat();
                FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.checkCondition).Visibility = ViewStates.Gone;
                
                if (this.isAddNew)
                {
                    this.isUserAllowed = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_ADD);
                    // Without a format, or when it does not auto-generate, the number starts empty
                    // for the user to type.
                    conditionAssessment.AssesmentNumber = autoNumberFormat != null && autoNumberFormat.AutoGenerate ? autoNumberFormat.NextID : "";
                    conditionAssessment.CAStatus = "New";
                    conditionAssessment.AssesmentDate = DateTime.Now;
                    LoggedInEmployeeVM loggedInEmployeeVM = Config.MasterLookups.LoggedInEmployee;
                    if (loggedInEmployeeVM != null && loggedInEmployeeVM.EmployeeID > 0)
                    {
                        conditionAssessment.ParentDivision = loggedInEmployeeVM.ParentDivision;
                        conditionAssessment.ParentDivisionID = loggedInEmployeeVM.ParentDivisionID;
                        conditionAssessment.Division = loggedInEmployeeVM.Division;
                        conditionAssessment.DivisionID = loggedInEmployeeVM.DivisionID;
                    }
                }
                else
                {
                    this.isUserAllowed = QuarevikAMPermission.IsUserAllowed("ConditionAssesment", Config.ACTION_MODIFY);
                    // True only when the user may modify and the status is not "Close". Example:
                    // allowed and "Open" gives true, allowed and "Close" gives false, and not
                    // allowed gives false.
                    this.isEnable = this.isUserAllowed ? conditionAssessment.CAStatus == "Close" ? false : true : this.isUserAllowed;
                    bool isAssetInventoryAllowed = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_VIEW);
                    this.FindViewById<EditText>(Resource.Id.etAssetName).Enabled = isAssetInventoryAllowed ? this.isEnable : isAssetInventoryAllowed;
                    SetCADetailView();
                    // typeID must be set before SetCustomFields, which fetches fields for it.
                    this.typeID = conditionAssessment.AssesmentTypeID;
                    await this.SetCustomFields();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Copies the model header into caBasicInfoVM, the copy the pickers and validator work on.
        /// Null division IDs become 0, matching the "none" value the pickers use;
        /// SetUpdatedCABasicInfo turns 0 back into null on save.
        /// </summary>
        private void MapBasicInfo()
        {
            try
            {
                caBasicInfoVM.ID = conditionAssessment.ID;
                caBasicInfoVM.AssesmentID = conditionAssessment.AssesmentID;
                caBasicInfoVM.AssesmentNumber = conditionAssessment.AssesmentNumber;
                // The date is kept as text because the validated object holds the form's string
                // values; a null date stays null.
                caBasicInfoVM.AssesmentDate = conditionAssessment.AssesmentDate != null ? conditionAssessment.AssesmentDate.ToString() : null;
                caBasicInfoVM.AssesmentTypeID = conditionAssessment.AssesmentTypeID;
                caBasicInfoVM.AssesmentTypeName = conditionAssessment.AssesmentTypeName;
                caBasicInfoVM.AssetID = conditionAssessment.AssetID;
                caBasicInfoVM.AssetName = conditionAssessment.AssetName;
                caBasicInfoVM.AssignedTo = conditionAssessment.AssignedTo;
                caBasicInfoVM.EmployeeName = conditionAssessment.EmployeeName;
                caBasicInfoVM.Supervisor = conditionAssessment.Supervisor;
                caBasicInfoVM.SupervisorName = conditionAssessment.SupervisorName;
                caBasicInfoVM.CAStatus = conditionAssessment.CAStatus;
                caBasicInfoVM.CAStatusColor = conditionAssessment.CAStatusColor;
                caBasicInfoVM.Comments = conditionAssessment.Comments;
                caBasicInfoVM.DepartmentID = conditionAssessment.DepartmentID;
                caBasicInfoVM.Division = conditionAssessment.Division;
                caBasicInfoVM.DivisionID = conditionAssessment.DivisionID == null ? 0 : (int)conditionAssessment.DivisionID;
                caBasicInfoVM.ParentDivision = conditionAssessment.ParentDivision;
                caBasicInfoVM.ParentDivisionID = conditionAssessment.ParentDivisionID == null ? 0 : (int)conditionAssessment.ParentDivisionID;
            }

            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Stores the next-number format. On failure the error is shown and autoNumberFormat stays
        /// null, so a new number starts blank and the field stays editable.
        /// </summary>
        private async Task GetCaAutoNumberFormat()
        {
            try
            {
                this.autoNumberFormat = await this.conditionAssessmentService.GetNextNumber();
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Supervisor and assigned-to each open the employee chooser. It gets the matching list as
        /// JSON, the current text as its title and the current ID as "selected" (0 when none).
        /// Results return under request codes 230 and 240.
        /// </summary>
        private void BindPickerClickEvent()
        {
            try
            {
                supervisorPicker.Click += (object sender, EventArgs e) =>
                {
                    Intent intent = new Intent(this, typeof(EmployeeActivity));
                    intent.PutExtra("toolbarTitle", this.supervisorPicker.Text);
                    intent.PutExtra("empList", JsonConvert.SerializeObject(supervisors));
                    intent.PutExtra("selected", caBasicInfoVM.Supervisor == null ? 0 : (int)caBasicInfoVM.Supervisor);
                    StartActivity(intent, OnActivityResultAsync, 230);
                };
                leadPicker.Click += (object sender, EventArgs e) =>
                {
                    Intent intent = new Intent(this, typeof(EmployeeActivity));
                    intent.PutExtra("toolbarTitle", this.leadPicker.Text);
                    intent.PutExtra("empList", JsonConvert.SerializeObject(leadWorkers));
                    intent.PutExtra("selected", caBasicInfoVM.AssignedTo == null ? 0 : (int)caBasicInfoVM.AssignedTo);
                    StartActivity(intent, OnActivityResultAsync, 240);
                };
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Passes only OK results to the stored callback and then clears it. A cancelled chooser
        /// leaves the callback in place until the next launch replaces it.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (_resultCallback != null && resultCode == Result.Ok)
                {
                    _resultCallback(requestCode, (int)Result.Ok, data);
                    _resultCallback = null;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, errorMessage, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// Handles chooser results by request code; -1 is the numeric value of Result.Ok, which
        /// OnActivityResult passes.
        /// </summary>
        private async void OnActivityResultAsync(int requestCode, int resultCode, Intent data)
        {
            if (resultCode == -1)
            {
                switch (requestCode)
                {
                    // Supervisor chooser: stores the chosen employee's ID and name and shows the
                    // name.
                    case 230:
                        LookupVM selectedSupervisor = JsonConvert.DeserializeObject<LookupVM>(data.GetStringExtra("employee"));
                        if (selectedSupervisor != null)
                        {
                            caBasicInfoVM.SupervisorName = selectedSupervisor != null ? selectedSupervisor.Text : string.Empty;
                            caBasicInfoVM.Supervisor = selectedSupervisor != null ? selectedSupervisor.Id : 0;
                            supervisorPicker.Text = selectedSupervisor.Text;
                        }
                        break;
                    // Assigned-to chooser: stores the employee, then lets PopulateSupervisor fill
                    // the supervisor from that employee if none is set.
                    case 240:
                        LookupVM selectedLeadworker = JsonConvert.DeserializeObject<LookupVM>(data.GetStringExtra("employee"));
                        if (selectedLeadworker != null)
                        {
                            caBasicInfoVM.EmployeeName = selectedLeadworker != null ? selectedLeadworker.Text : string.Empty;
                            caBasicInfoVM.AssignedTo = selectedLeadworker != null ? selectedLeadworker.Id : 0;
                            leadPicker.Text = selectedLeadworker.Text;
                            PopulateSupervisor();
                        }
                        break;
                    // Asset chooser: the asset JSON is read only when the returned intent carries
                    // a non-empty "asset" extra.
                    case 101:
                        if (data != null && !string.IsNullOrEmpty(data.GetStringExtra("asset")))
                        {
                            AssetListVM asset = JsonConvert.DeserializeObject<AssetListVM>(data.Extras.GetString("asset"));
                            await OnSelectAsset(asset);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Fills the supervisor from the assigned employee only when no supervisor is chosen (null,
        /// or 0 or less) and an employee is assigned. Example: Supervisor null and AssignedTo 42
        /// looks up the supervisor of employee 42 and, if one is found, sets both name and ID and
        /// updates the text view.
        /// </summary>
        private void PopulateSupervisor()
        {
            if (caBasicInfoVM.Supervisor == null || caBasicInfoVM.Supervisor <= 0)
            {
                if (caBasicInfoVM.AssignedTo > 0)
                {
                    var supervisor = lookupService.GetSupervisor((int)caBasicInfoVM.AssignedTo);
                    if (supervisor != null)
                    {
                        caBasicInfoVM.SupervisorName = supervisorPicker.Text = supervisor.FullName;
                        caBasicInfoVM.Supervisor = supervisor.EmployeeID;
                    }
                }
            }
        }
        /// <summary>
        /// Records the chosen asset and updates the detail list and asset fields. An existing
        /// assessment for the asset and current typeID is fetched. When it has details and a list
        /// adapter already exists, those details are shown in a new adapter; otherwise the current
        /// details are redrawn. The asset ID and name then go into caBasicInfoVM, which save copies
        /// into the model.
        /// </summary>
        public async Task OnSelectAsset(AssetListVM asset)
        {
            newAsset = new CAAssetVM()
            {
                AssetID = asset.AssetID,
                AssetName = asset.AssetName,
                AssetNumber = asset.AssetNumber,
                UniqueValue = asset.UniqueValue,
                ShapeFileId = asset.ShapeFileId,
                Address = asset.Address,
                Category = asset.Category,
                AMClass = asset.AMClass,
                Department = asset.Department,
                ImageId = asset.ImageId
            };
            ConditionAssessmentVM assetAssessment = await conditionAssessmentService.GetAssesment(newAsset.AssetID, this.typeID);
            if (caDetailListAdapter != null && assetAssessment != null && assetAssessment.CAAssessmentDetails != null)
            {
                // The adapter is built from the fetched details but still bound to the current
                // conditionAssessment; SaveUpdateCA reads the rows back from this adapter when the
                // model has details.
                caDetailListAdapter = new CADetailListRecyclerAdapter(this, null, assetAssessment.CAAssessmentDetails.ToList(), conditionAssessment, isAddNew, !isAddNew && isEnable == false, true);
                recyclerViewCAListDetails.SetAdapter(caDetailListAdapter);
            }
            else
            {
                SetCADetailView();
            }
            // Written to caBasicInfoVM rather than the model, so the asset change takes effect
            // only through UpdateBasicInfo during save.
            caBasicInfoVM.AssetID = newAsset.AssetID;
            FindViewById<EditText>(Resource.Id.etAssetName).Text = caBasicInfoVM.AssetName = newAsset.AssetName;
            FindViewById<EditText>(Resource.Id.etAssetClass).Text = newAsset.AMClass;
            FindViewById<EditText>(Resource.Id.etAssetCategory).Text = newAsset.Category;
        }
    }
}
