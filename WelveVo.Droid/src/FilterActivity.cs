using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using WelveVo.Droid.Adapters.Filter;
using WelveVo.Helpers;
using WelveVo.Helpers.Filters;
using WelveVo.Models.Common;

namespace WelveVo.Droid
{
    /// <summary>
    /// Sort and filter of a list screen (the lists' filter items, AddPartFragment). The caller
    /// passes "module", "sortBy" and "sortOrder", the asset list also "isActive", and the add-parts
    /// screen "deptID", "isPartsAttached", "anyAssetIds" and "isDeptFilter". The first-level
    /// categories come from QuarevikAMFilter.LoadLookups(module) and are shown with FilterAdapter;
    /// a category opens ChildFilterActivity, which ticks its options into the shared
    /// QuarevikAMFilter.filters. Apply returns Ok with the sort (and the flags of the caller), and
    /// the caller applies QuarevikAMFilter.filters; Back returns Canceled with the sort as it came
    /// and puts the filters back as they were.
    /// </summary>
    [Activity(Label = "FilterActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class FilterActivity : BaseFilterActivity
    {
        const int RequestChildFilter = 301;

        /// <summary>Sort choices per list: caption and the field the list sorts by.</summary>
        static readonly Dictionary<string, string[][]> SortFields = new Dictionary<string, string[][]>
        {
            { "WorkOrder", new[] { new[] { "Number", "WONumber" }, new[] { "Date", "WODate" }, new[] { "Start Date", "WOStartDate" }, new[] { "End Date", "WOEndDate" }, new[] { "Priority", "WOPriority" }, new[] { "Days Active", "DaysOpen" } } },
            { "ServiceRequest", new[] { new[] { "Number", "SRNumber" }, new[] { "Date", "SRDate" }, new[] { "Priority", "SRPriority" }, new[] { "Status", "SRStatus" } } },
            { "AssetInventory", new[] { new[] { "Name", "AssetName" }, new[] { "Number", "AssetNumber" } } },
            { "Inspection", new[] { new[] { "Number", "InspectionNumber" }, new[] { "Date", "InspectionDate" }, new[] { "Status", "InspectionStatus" } } },
            { "ConditionAssessment", new[] { new[] { "Number", "AssesmentNumber" }, new[] { "Date", "AssesmentDate" }, new[] { "Status", "CAStatus" } } },
            // The parts list sorts on the part's own fields offline and through "Part." online.
            { "AddParts", new[] { new[] { "Name", "PartName" }, new[] { "Number", "PartNumber" } } },
        };

        string sortBy = string.Empty, sortOrder = "asc", originalSortBy, originalSortOrder;
        int deptID;
        bool isPartsAttached, anyAssetIds, isDeptFilter;
        List<EntityFilter> originalFilters;
        List<string[]> sortChoices = new List<string[]>();
        List<LookupVM> categories = new List<LookupVM>();

        Spinner spnSortBy;
        RadioButton rbSortAsc, rbSortDesc;
        Switch swActiveOnly;
        CheckBox chkPartsAttached, chkDeptFilter;
        RecyclerView rvFilterCategories;
        Button btnFilterApply, btnFilterClear, btnFilterBack;
        FilterAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_filter);

                moduleName = Intent.GetStringExtra("module") ?? string.Empty;
                isAddParts = moduleName == "AddParts";
                sortBy = originalSortBy = Intent.GetStringExtra("sortBy") ?? string.Empty;
                sortOrder = originalSortOrder = Intent.GetStringExtra("sortOrder") ?? "asc";
                isActive = Intent.GetBooleanExtra("isActive", false);
                deptID = Intent.GetIntExtra("deptID", 0);
                isPartsAttached = Intent.GetBooleanExtra("isPartsAttached", false);
                anyAssetIds = Intent.GetBooleanExtra("anyAssetIds", false);
                isDeptFilter = Intent.GetBooleanExtra("isDeptFilter", false);

                // The list screen's filters are shared; a copy is kept so Back can undo the edits.
                filters = QuarevikAMFilter.filters ?? new List<EntityFilter>();
                originalFilters = JsonConvert.DeserializeObject<List<EntityFilter>>(JsonConvert.SerializeObject(filters));

                InitViews();
                SetSortViews();
                LoadCategories();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        void InitViews()
        {
            FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar).Title = GetString(Resource.String.acct_filter_title);
            spnSortBy = FindViewById<Spinner>(Resource.Id.spnSortBy);
            rbSortAsc = FindViewById<RadioButton>(Resource.Id.rbSortAsc);
            rbSortDesc = FindViewById<RadioButton>(Resource.Id.rbSortDesc);
            swActiveOnly = FindViewById<Switch>(Resource.Id.swActiveOnly);
            chkPartsAttached = FindViewById<CheckBox>(Resource.Id.chkPartsAttached);
            chkDeptFilter = FindViewById<CheckBox>(Resource.Id.chkDeptFilter);
            rvFilterCategories = FindViewById<RecyclerView>(Resource.Id.rvFilterCategories);
            btnFilterApply = FindViewById<Button>(Resource.Id.btnFilterApply);
            btnFilterClear = FindViewById<Button>(Resource.Id.btnFilterClear);
            btnFilterBack = FindViewById<Button>(Resource.Id.btnFilterBack);

            // Only the asset list has an active flag; only the add-parts screen has the asset and
            // department flags, each shown when the screen has assets or a department to go by.
            swActiveOnly.Visibility = moduleName == "AssetInventory" ? ViewStates.Visible : ViewStates.Gone;
            swActiveOnly.Checked = isActive;
            chkPartsAttached.Visibility = isAddParts && anyAssetIds ? ViewStates.Visible : ViewStates.Gone;
            chkPartsAttached.Checked = isPartsAttached;
            chkDeptFilter.Visibility = isAddParts && deptID > 0 ? ViewStates.Visible : ViewStates.Gone;
            chkDeptFilter.Checked = isDeptFilter;

            rvFilterCategories.SetLayoutManager(new LinearLayoutManager(this));

            btnFilterApply.Click += (sender, e) => ApplyFilters();
            btnFilterClear.Click += (sender, e) => ClearFilters();
            btnFilterBack.Click += (sender, e) => OnBackPressed();
        }

        void SetSortViews()
        {
            sortChoices = new List<string[]>();
            if (SortFields.TryGetValue(moduleName, out var fields))
            {
                foreach (var f in fields)
                    sortChoices.Add(new[] { f[0], isAddParts && !Config.IS_OFFLINE ? "Part." + f[1] : f[1] });
            }
            // A sort field the table does not know (the list's own default) stays selectable.
            if (!string.IsNullOrEmpty(sortBy) && !sortChoices.Any(c => c[1] == sortBy))
                sortChoices.Insert(0, new[] { sortBy, sortBy });

            var adapterSort = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, sortChoices.Select(c => c[0]).ToList());
            adapterSort.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spnSortBy.Adapter = adapterSort;
            int index = Math.Max(0, sortChoices.FindIndex(c => c[1] == sortBy));
            // A new adapter selects its first row once the current work is done, so the current
            // sort is selected after that.
            spnSortBy.Post(() => spnSortBy.SetSelection(index));

            if (string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase))
                rbSortDesc.Checked = true;
            else
                rbSortAsc.Checked = true;
        }

        void LoadCategories()
        {
            // Lists that follow the departments (types, tasks, crafts) are loaded for the
            // departments already ticked.
            QuarevikAMFilter.selectedDepts = SelectedDepartments();
            new QuarevikAMFilter().LoadLookups(moduleName);
            categories = QuarevikAMFilter.filterOptions ?? new List<LookupVM>();
            adapter = new FilterAdapter(this, categories);
            adapter.ItemClick += async (sender, position) => await OpenCategory(position);
            rvFilterCategories.SetAdapter(adapter);
        }

        List<int?> SelectedDepartments()
        {
            var depts = new List<int?>();
            foreach (var filter in filters)
                foreach (var item in filter.CustomFilters)
                {
                    var prop = string.Join(".", item.Property ?? new string[0]);
                    if ((prop == "DepartmentID" || prop == "DepartmentId") && int.TryParse(item.Value, out int id) && id > 0)
                        depts.Add(id);
                }
            return depts;
        }

        async Task OpenCategory(int position)
        {
            try
            {
                if (position < 0 || position >= categories.Count)
                    return;
                LookupVM category = categories[position];
                List<LookupVM> options = await OnRowClicked(category);
                if (options == null || options.Count == 0)
                {
                    DialogAlert.Show(this, GetString(Resource.String.acct_filter_no_options), category.Text, null, null);
                    return;
                }
                QuarevikAMFilter.filters = filters;
                var intent = new Intent(this, typeof(ChildFilterActivity));
                intent.PutExtra("treeFilter", JsonConvert.SerializeObject(options));
                // The category heads the back trail, so ChildFilterActivity can rebuild this level
                // when it comes back up from a child department.
                intent.PutExtra("backQueue", JsonConvert.SerializeObject(new List<LookupVM> { category }));
                intent.PutExtra("moduleName", moduleName);
                intent.PutExtra("isAddParts", isAddParts);
                StartActivityForResult(intent, RequestChildFilter);
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// The options of a category, as ChildFilterActivity lists them: the category becomes
        /// QuarevikAMFilter.defaultSelectedOption (GenerateFilters reads it), lists that follow the
        /// departments are reloaded for the ticked ones, and every category but FilterId 1 is
        /// multi-select.
        /// </summary>
        public override async Task<List<LookupVM>> OnRowClicked(LookupVM selectedOption)
        {
            await Task.Delay(0);
            QuarevikAMFilter.defaultSelectedOption = selectedOption;
            var loader = new QuarevikAMFilter();
            var depts = QuarevikAMFilter.selectedDepts ?? new List<int?>();
            List<LookupVM> options;
            switch (selectedOption.FilterName)
            {
                case "Department": options = QuarevikAMFilter.parentDepartments; break;
                case "LeadWorker": options = QuarevikAMFilter.leadWorkers; break;
                case "Supervisor": options = QuarevikAMFilter.supervisors; break;
                case "Crew": options = QuarevikAMFilter.crews; break;
                case "WOType":
                    if (depts.Count > 0) loader.LoadWOTypes(depts);
                    options = QuarevikAMFilter.woTypes; break;
                case "MainTask":
                    if (depts.Count > 0) loader.LoadWOTasks(depts);
                    options = QuarevikAMFilter.woTasks; break;
                case "Craft":
                    if (depts.Count > 0) loader.LoadWOCrafts(depts);
                    options = QuarevikAMFilter.woCrafts; break;
                case "SRType":
                    if (depts.Count > 0) loader.LoadSRTypes(depts);
                    options = QuarevikAMFilter.srTypes; break;
                case "Status": options = QuarevikAMFilter.statuses; break;
                case "Priority": options = QuarevikAMFilter.priorities; break;
                case "Inspection Type": options = QuarevikAMFilter.inspectionTypes; break;
                case "AssesmentType": options = QuarevikAMFilter.assesmentTypes; break;
                case "Warehouse": options = QuarevikAMFilter.warehouses; break;
                case "Location": options = QuarevikAMFilter.piLocation; break;
                case "Category": options = QuarevikAMFilter.piClasses; break;
                default: options = new List<LookupVM>(); break;
            }
            options = options ?? new List<LookupVM>();
            if (selectedOption.FilterId != 1)
                options.ForEach(x => { x.IsMultiselect = true; x.IsSingleSelect = false; });
            return options;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                if (requestCode == RequestChildFilter && resultCode == Result.Ok)
                {
                    // ChildFilterActivity leaves its choice in the shared list; the counts follow.
                    filters = QuarevikAMFilter.filters ?? new List<EntityFilter>();
                    QuarevikAMFilter.selectedDepts = SelectedDepartments();
                    RefreshCounts();
                }
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Rebinds the category rows, whose counts FilterAdapter reads from the shared filters.
        /// </summary>
        void RefreshCounts()
        {
            if (adapter != null)
                rvFilterCategories.SetAdapter(adapter);
        }

        void ApplyFilters()
        {
            try
            {
                int index = spnSortBy.SelectedItemPosition;
                if (index >= 0 && index < sortChoices.Count)
                    sortBy = sortChoices[index][1];
                sortOrder = rbSortDesc.Checked ? "desc" : "asc";
                filtersApplied = filters.Any(f => f.CustomFilters.Any());
                QuarevikAMFilter.filters = filters;

                var intent = new Intent();
                intent.PutExtra("sortBy", sortBy);
                intent.PutExtra("sortOrder", sortOrder);
                intent.PutExtra("isActive", swActiveOnly.Checked);
                intent.PutExtra("isPartsAttached", chkPartsAttached.Checked);
                intent.PutExtra("isDeptFilter", chkDeptFilter.Checked);
                SetResult(Result.Ok, intent);
                Finish();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        void ClearFilters()
        {
            try
            {
                filters = new List<EntityFilter>();
                QuarevikAMFilter.filters = filters;
                QuarevikAMFilter.selectedDepts = new List<int?>();
                QuarevikAMFilter.selectedWarehouse = 0;
                QuarevikAMFilter.parentFilterApplied = false;
                DeptIDs.Clear();
                RefreshCounts();
            }
            catch (Exception ex)
            {
                var message = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Leaves without applying: the shared filters go back to what the list had, and the sort
        /// goes back unchanged with Canceled (the lists read it from the data).
        /// </summary>
        public override void OnBackPressed()
        {
            QuarevikAMFilter.filters = originalFilters ?? new List<EntityFilter>();
            var intent = new Intent();
            intent.PutExtra("sortBy", originalSortBy);
            intent.PutExtra("sortOrder", originalSortOrder);
            SetResult(Result.Canceled, intent);
            Finish();
        }
    }
}
