/*
 * Shows one level of a tree of filter options, lets the user step down into child lists, pick
 * values and step back up. ChildFilterActivity reads its starting option list, a back stack of
 * opened options, a module name and an add-parts flag from the intent, then shows the list through
 * ChildFilterAdapter. A tap goes through OnItemSelected, which calls OnRowClicked. For a
 * first-level option that returns the child list held in static QuarevikAMFilter state. For a
 * deeper option it builds EntityFilterItem entries and hands them to GenerateFilters. While
 * drawing rows, the adapter marks matched options and stores selected department and warehouse ids
 * in that same static state, which OnRowClicked later reads to load dependent lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using WelveVo.Droid.AndroidHelper;
using WelveVo.Helpers;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;
using Newtonsoft.Json;

namespace WelveVo.Droid
{
    /// <summary>
    /// Portrait is fixed and orientation changes are declared as handled by the activity, so the
    /// fields below keep the level being shown instead of being rebuilt from the intent.
    /// </summary>
    [Activity(Label = "ChildFilterActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ChildFilterActivity : BaseFilterActivity
    {
        /// <summary>
        /// Holds the filter entries built by the latest non-first-level tap; OnRowClicked replaces
        /// it with a new list on every such call.
        /// </summary>
        List<EntityFilterItem> currentFilter = new List<EntityFilterItem>();
        /// <summary>
        /// Current search results. While it is non-empty, list positions index into it rather than
        /// into defaultOptions, so it is cleared whenever the level changes or the query is
        /// emptied.
        /// </summary>
        List<LookupVM> treeTableItems = new List<LookupVM>();
        ListView filterListview;
        Android.Support.V7.Widget.SearchView searchView;
        /// <summary>
        /// Replaced by ReloadFilterList whenever a new level is opened; UpdateList only swaps the
        /// list inside the existing instance.
        /// </summary>
        ChildFilterAdapter adapter;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.FilterChildView);

                var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                FindViewById<TextView>(Resource.Id.title).Text = QuarevikAMCaption.Get("Common","LblFilters");
                var btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
                var appLogo = FindViewById<Button>(Resource.Id.appLogo);
                appLogo.Text = "  ";
                btnCancel.Text = QuarevikAMCaption.Get("Common","BtnBack");
                // The back button gets a light gray left chevron drawn from the icon font at size
                // 15.
                btnCancel.SetCompoundDrawables(new FontDrawable(this, QuarevikFont.Quarevik_Chevron_Left2, Android.Graphics.Color.LightGray, 15, "quarevik.ttf"), null, null, null);

                btnCancel.Click += (sender, e) =>
                {
                    // BackButtonQueue holds the options whose child lists were opened, the last
                    // one being the level now shown. Example: with [A, B], lastElement is 1, so
                    // the options under A are rebuilt from A and B is popped. With one entry or
                    // none, lastElement is 0 or -1 and the activity closes instead.
                    int lastElement = (BackButtonQueue.Count - 1);
                    var list = new List<LookupVM>();
                    if (lastElement >= 1)
                    {
                        // OnRowClicked is reused to rebuild the previous level; for an entry that
                        // is not first-level it also builds and passes filter entries, exactly as
                        // a tap does.
                        list = OnRowClicked(BackButtonQueue[lastElement - 1]);
                        defaultOptions = list;
                        BackButtonQueue.RemoveAt(lastElement);
                        ReloadFilterList(defaultOptions);
                        // Clears the search text without submitting it, and empties the results so
                        // positions map onto the rebuilt defaultOptions again.
                        searchView.SetQuery("", false);
                        treeTableItems.Clear();
                    }
                    else
                    {
                        // At the root, the local filters are copied into static state so
                        // FilterActivity can read them; the result intent carries no extras.
                        QuarevikAMFilter.filters = filters;
                        var intent = new Intent(this, typeof(FilterActivity));
                        SetResult(Result.Ok, intent);
                        Finish();
                    }
                };
                filterListview = FindViewById<ListView>(Resource.Id.filterListview);
                searchView = FindViewById<Android.Support.V7.Widget.SearchView>(Resource.Id.searchView1);
                // The search field is shown expanded; ClearFocus at the end of OnCreate then drops
                // the focus it takes.
                searchView.DispatchSetActivated(true);
                searchView.OnActionViewExpanded();

                // "treeFilter" and "backQueue" are expected as JSON arrays of LookupVM. Any
                // failure while reading them ends in the outer catch, which only shows an error
                // dialog.
                defaultOptions = JsonConvert.DeserializeObject<List<LookupVM>>(Intent.GetStringExtra("treeFilter"));
                BackButtonQueue = JsonConvert.DeserializeObject<List<LookupVM>>(Intent.GetStringExtra("backQueue"));
                moduleName = Intent.GetStringExtra("moduleName");
                isAddParts = Intent.GetBooleanExtra("isAddParts", false);

                // Filters kept in static state replace the inherited ones only when there is at
                // least one; an empty static list leaves the base class filters as they are.
                if (QuarevikAMFilter.filters.Count > 0)
                {
                    filters = QuarevikAMFilter.filters;
                }

                ReloadFilterList(defaultOptions);

                filterListview.ItemClick += (sender, e) =>
                {
                    try
                    {
                        // While a search result is shown, the tapped position refers to
                        // treeTableItems; otherwise it refers to defaultOptions.
                        LookupVM obj = treeTableItems.Count > 0 ? treeTableItems[e.Position] : defaultOptions[e.Position];
                        OnItemSelected(obj, e.Position);
                        // OnItemSelected may already have attached a new adapter for the next
                        // level. Otherwise the existing adapter is refreshed with the list
                        // matching the state after the tap, so the redraw shows the changed check
                        // marks.
                        if (filterListview.Adapter == null && adapter == null)
                        {
                            ReloadFilterList(defaultOptions);
                        }
                        else {

                            // After a parent tap, defaultOptions may now hold the parent's
                            // children, so the full level is shown rather than any earlier search
                            // result.
                            if (obj.IsParent)
                            {
                                adapter.UpdateList(defaultOptions);
                            } else if (treeTableItems.Count > 0)
                            {
                                adapter.UpdateList(treeTableItems);
                            }
                            else {
                                adapter.UpdateList(defaultOptions);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                       var message= QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                // Submitting keeps the options whose text starts with the query, ignoring case.
                // Example: "el" keeps "Electrical" and "ELEVATOR" but not "Panel". An empty submit
                // leaves the list unchanged.
                searchView.QueryTextSubmit += (s, e) =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(e.NewText))
                        {
                            treeTableItems = defaultOptions.Where(t => t.Text.ToLower().StartsWith(e.NewText.ToLower(), StringComparison.CurrentCultureIgnoreCase)).ToList();
                            adapter.UpdateList(treeTableItems);
                        }
                        searchView.ClearFocus();
                    }
                    catch (Exception ex)
                    {
                       var message= QuarevikAMExceptionHelper.Handle(ex);
                        DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
                    }
                };
                // Typing alone does not filter. Only an emptied query acts here: it restores the
                // whole level and clears the results so positions map onto defaultOptions again.
                searchView.QueryTextChange += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.NewText))
                    {
                        adapter.UpdateList(defaultOptions);
                        searchView.ClearFocus();
                        treeTableItems.Clear();
                    }
                };
                searchView.ClearFocus();
            }
            catch (Exception ex)
            {
               var message= QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Builds a fresh adapter for a new level and attaches it to the list view. Refreshing the
        /// same level goes through adapter.UpdateList instead.
        /// </summary>
        public override void  ReloadFilterList(List<LookupVM> treefilterOptions)
        {
            try
            {
                adapter = new ChildFilterAdapter(this, treefilterOptions);
                filterListview.Adapter = adapter;
            }
            catch (Exception ex)
            {
               var message= QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Runs OnRowClicked first and then, for options below the first level, recomputes the
        /// selection mark from filters as they stand after that call. A single-select option first
        /// clears every mark on the level. Picking a non-parent after a parent department filter
        /// also clears all marks and resets the flag.
        /// </summary>
        void OnItemSelected(LookupVM item, int position)
        {
            try
            {
                List<LookupVM> nextFilters = OnRowClicked(item);
                if (!item.IsFirstLevel)
                {
                    if (!item.IsMultiselect)
                    {
                        foreach (var opt in defaultOptions)
                            opt.IsSelected = false;
                    }
                    if (QuarevikAMFilter.parentFilterApplied && !item.IsParent)
                    {
                        foreach (var opt in defaultOptions)
                            opt.IsSelected = false;
                        QuarevikAMFilter.parentFilterApplied = false;
                    }
                    // The mark is set only if some custom filter's joined property path equals the
                    // option's OptionName and its value equals the option's Id, Text or OptionID.
                    // Those are the three value forms OnRowClicked writes.
                    if (position >= 0)
                    {
                        item.IsSelected = false;
                        foreach (var filter in filters)
                        {
                            foreach (var custFile in filter.CustomFilters)
                            {
                                // Property segments are joined with dots, so ["Part", "ClassID"]
                                // compares as "Part.ClassID".
                                if (String.Join(".", custFile.Property) == item.OptionName)
                                {
                                    if (custFile.Value == item.Id.ToString() || custFile.Value == item.Text || custFile.Value == item.OptionID)
                                    {
                                        item.IsSelected = true;
                                        // Leaves only the inner loop; the outer loop goes on, but
                                        // IsSelected stays true.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
                
                // Moves down only for single-select options that have children, and only if the
                // option is first-level or ended up selected. The option is pushed on
                // BackButtonQueue so the back button can rebuild this level. Multiselect options
                // stay on the current level.
                if (!item.IsMultiselect && nextFilters.Count > 0)
                {
                    if (item.IsSelected || item.IsFirstLevel)
                    {
                        defaultOptions = nextFilters;
                        ReloadFilterList(nextFilters);
                        BackButtonQueue.Add(item);
                        searchView.SetQuery("", false);
                        treeTableItems.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
               var message= QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
        }

        /// <summary>
        /// Has two roles, chosen by IsFirstLevel. A first-level option is recorded as
        /// defaultSelectedOption and its child list is returned by FilterName. A deeper option
        /// becomes filter entries keyed by the recorded option's OptionName, and the result is
        /// empty except for parent departments. Names not handled give an empty list. Exceptions
        /// are shown in a dialog and whatever was gathered is returned.
        /// </summary>
        public List<LookupVM> OnRowClicked(LookupVM selectedOption)
        {
            List<LookupVM> resultOptions = new List<LookupVM>();
            try
            {
                if (selectedOption.IsFirstLevel)
                {
                    QuarevikAMFilter.defaultSelectedOption = selectedOption;
                    // Each case returns the very list object held in static state, so the flag
                    // changes applied below alter those static lists too.
                    switch (QuarevikAMFilter.defaultSelectedOption.FilterName)
                    {
                        case "Department":
                            resultOptions = QuarevikAMFilter.parentDepartments;
                            break;
                        case "LeadWorker":
                            resultOptions = QuarevikAMFilter.leadWorkers;
                            break;
                        case "Supervisor":
                            resultOptions = QuarevikAMFilter.supervisors;
                            break;
                        case "Crew":
                            resultOptions = QuarevikAMFilter.crews;
                            break;
                        case "WOType":
                            // Dependent lists are reloaded for the departments that the adapter
                            // last stored in selectedDepts, but only when there are some.
                            // Otherwise the previously loaded static list is returned.
                            if(QuarevikAMFilter.selectedDepts.Count > 0)
                            {
                                new QuarevikAMFilter().LoadWOTypes(QuarevikAMFilter.selectedDepts);
                            }
                            resultOptions = QuarevikAMFilter.woTypes;
                            break;
                        case "MainTask":
                            if (QuarevikAMFilter.selectedDepts.Count > 0)
                            {
                                new QuarevikAMFilter().LoadWOTasks(QuarevikAMFilter.selectedDepts);
                            }
                            resultOptions = QuarevikAMFilter.woTasks;
                            break;
                        case "Craft":
                            if (QuarevikAMFilter.selectedDepts.Count > 0)
                            {
                                new QuarevikAMFilter().LoadWOCrafts(QuarevikAMFilter.selectedDepts);
                            }
                            resultOptions = QuarevikAMFilter.woCrafts;
                            break;
                        case "Status":
                            resultOptions = QuarevikAMFilter.statuses;
                            break;
                        case "Priority":
                            resultOptions = QuarevikAMFilter.priorities;
                            break;
                        case "SRType":
                            if (QuarevikAMFilter.selectedDepts.Count > 0)
                            {
                                new QuarevikAMFilter().LoadSRTypes(QuarevikAMFilter.selectedDepts);
                            }
                            resultOptions = QuarevikAMFilter.srTypes;
                            break;
                        case "Inspection Type":
                            resultOptions = QuarevikAMFilter.inspectionTypes;
                            break;
                        case "AssesmentType":
                            resultOptions = QuarevikAMFilter.assesmentTypes;
                            break;
                        case "Warehouse":
                            resultOptions = QuarevikAMFilter.warehouses;
                            break;
                        case "Location":
                            resultOptions = QuarevikAMFilter.piLocation;
                            break;
                        case "Category":
                            resultOptions = QuarevikAMFilter.piClasses;
                            break;                    
                    }
                    // Children of any option whose FilterId is not 1 become multiselect. For
                    // FilterId 1 the children keep their own flags.
                    if (selectedOption.FilterId != 1)
                    {
                        resultOptions.ForEach(x => { x.IsMultiselect = true; x.IsSingleSelect = false; });
                    }
                }
                else
                {
                    // A new list each call, so GenerateFilters receives only the entries from this
                    // tap.
                    currentFilter = new List<EntityFilterItem>();
                    switch (QuarevikAMFilter.defaultSelectedOption.FilterName)
                    {
                        case "Department":
                            // A parent department sets parentFilterApplied, which OnItemSelected
                            // reads to clear marks later. It also fetches the children, adds a
                            // Contains entry for each, marks them as multiselect children and
                            // returns them so the view moves down. Example: parent 5 with children
                            // 7 and 9 yields entries for 7, 9 and then 5.
                            if (selectedOption.IsParent)
                            {
                                QuarevikAMFilter.parentFilterApplied = true;
                                var treeData = lookupService.GetDepartments(selectedOption.Id) as List<LookupVM>;
                                if (treeData.Count > 0)
                                {
                                    treeData.ForEach(d => { d.IsChild = true; d.IsMultiselect = true; d.IsSingleSelect = false; });
                                    treeData.ForEach(d =>
                                        currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = d.Id.ToString(), Operator = OperatorComparer.Contains, FilterName = d.Text, FilterType = "Department" }));
                                    resultOptions = treeData;
                                }
                            }
                            else
                            {
                                QuarevikAMFilter.parentFilterApplied = false;
                            }

                            // The tapped department itself is always added, whether or not it is a
                            // parent.
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName}, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterName = selectedOption.Text, FilterType = "Department" });
                            break;
                        case "LeadWorker":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterName = selectedOption.Text, FilterType = "Lead" });
                            break;
                        case "Supervisor":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterName = selectedOption.Text, FilterType = "Supervisor" });
                            break;
                        case "Crew":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterName = selectedOption.Text, FilterType = "Crew" });
                            break;
                        case "WOType":
                        // Work order and service request types share one case and the "Type"
                        // filter type.
                        case "SRType":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterType = "Type", FilterName= selectedOption.Text });
                            break;
                        case "MainTask":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterType = "Task", FilterName = selectedOption.Text });
                            break;
                        case "Craft":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterType = "Craft", FilterName = selectedOption.Text });
                            break;
                        case "Status":
                            // Status filters store OptionID and Priority filters store Text, while
                            // most other cases store Id. The selection checks compare against all
                            // three for this reason.
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.OptionID, Operator = OperatorComparer.Contains , FilterName = selectedOption.Text, FilterType = "Status" });
                            break;
                        case "Priority":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Text, Operator = OperatorComparer.Contains, FilterName = selectedOption.Text, FilterType = "Priority" });
                            break;
                        case "Location":
                            // Location stores the Id when adding parts and the display text
                            // otherwise.
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = isAddParts ? selectedOption.Id.ToString() : selectedOption.Text, Operator = OperatorComparer.Contains, FilterName = selectedOption.Text, FilterType = "Location" });
                            break;
                        case "Inspection Type":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterType = "Type", FilterName = selectedOption.Text });
                            break;
                        case "AssesmentType":
                            currentFilter.Add(new EntityFilterItem() { Property = new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterType = "Type", FilterName = selectedOption.Text });
                            break;
                        case "Category":
                        case "Warehouse":
                            // "Part.ClassID" is split into two property segments. Joining them
                            // with dots in the selection checks gives back the same string, so the
                            // match still works.
                            currentFilter.Add(new EntityFilterItem() { Property = QuarevikAMFilter.defaultSelectedOption.OptionName == "Part.ClassID" ? new string[] { "Part", "ClassID" } : new string[] { QuarevikAMFilter.defaultSelectedOption.OptionName }, Value = selectedOption.Id.ToString(), Operator = OperatorComparer.Contains, FilterName = selectedOption.Text, FilterType = QuarevikAMFilter.defaultSelectedOption.FilterName });
                            break;
                        default:
                            break;
                    }

                    // Every handled name adds at least one entry, so only an unhandled name skips
                    // GenerateFilters.
                    if (currentFilter.Count > 0)
                    {
                        GenerateFilters(currentFilter, selectedOption);
                    }
                }
            }
            catch (Exception ex)
            {
               var message= QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return resultOptions;
        }
    }

    /// <summary>
    /// Shows one row per LookupVM from a list it holds by reference; the activity swaps that list
    /// with UpdateList.
    /// </summary>
    public class ChildFilterAdapter : BaseAdapter<LookupVM>
    {
        public List<LookupVM> filterList = new List<LookupVM>();
        Activity context;
        public ChildFilterAdapter(Activity _context, List<LookupVM> _filterList)
        {
            context = _context;
            filterList = _filterList;
        }
        public override LookupVM this[int position]
        {
            get { return filterList[position]; }
        }
        public override int Count
        {
            get { return filterList.Count; }
        }

        public override long GetItemId(int position)
        {
            // The row position serves as the item id.
            return position;
        }

        /// <summary>
        /// Inflates a new row on every call. First-level rows show their text view unchanged.
        /// Deeper rows get an outlined circle, which turns into a filled check when a custom filter
        /// matches the option. Each draw of a deeper row also rescans every filter and writes
        /// selectedDepts, selectedWarehouse and DeptIDs into static state, so those values follow
        /// the rows last drawn.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = context.LayoutInflater.Inflate(Resource.Layout.FilterChildOption, parent, false);
            try
            {
                var item = filterList[position];
                var filterText = row.FindViewById<TextView>(Resource.Id.filterText);
                var filterIcon = row.FindViewById<TextView>(Resource.Id.filterIcon);
                var filterdText = row.FindViewById<TextView>(Resource.Id.filterdText);
                FontIcons.SetDrawableLeftIcon(context, filterIcon, Resource.Drawable.ic_check_cirlcle, Resource.Color.Black, 20, "quarevik.ttf");
                filterdText.Text = item.Text;

                filterText.SetCompoundDrawables(null, null, null, null);

                // The hosting activity has to be a ChildFilterActivity because its filters are
                // read below; any other context throws here and the error is shown by the catch.
                var activity = (ChildFilterActivity)context;
                if (activity != null)
                {
                    if (item.IsFirstLevel)
                    {
                        filterText.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        CustomColor.SetRoundedTextView(context, filterText, Android.Graphics.Drawables.ShapeType.Oval, 1, Resource.Color.white, Resource.Color.black, 1);
                        var selectedDepts = new List<int?>();
                        foreach (var filter in activity.filters)
                        {
                            foreach (var custFile in filter.CustomFilters)
                            {
                                var prop = String.Join(".", custFile.Property);
                                if (prop == "DepartmentID" || prop== "DepartmentId")
                                {
                                    // Only positive numeric ids are kept. A value that is not a
                                    // number throws and ends the scan for this row in the catch.
                                    if (Convert.ToInt64(custFile.Value) > 0)
                                    {
                                        selectedDepts.Add((int)Convert.ToInt64(custFile.Value));
                                    }
                                }
                                if (prop == "WarehouseID")
                                {
                                    if (Convert.ToInt64(custFile.Value) > 0)
                                    {
                                        // With several warehouse filters, the last positive one
                                        // scanned wins.
                                        QuarevikAMFilter.selectedWarehouse = (int)Convert.ToInt64(custFile.Value);
                                    }
                                }
                                if (prop == item.OptionName)
                                {
                                    if (custFile.Value == item.Id.ToString() || custFile.Value == item.Text || custFile.Value == item.OptionID)
                                    {
                                        FontIcons.SetDrawableLeftIcon(context, filterText, Resource.Drawable.ic_check, Resource.Color.white, 20, "quarevik.ttf");
                                        CustomColor.SetRoundedTextView(context, filterText, Android.Graphics.Drawables.ShapeType.Oval, 1, Resource.Color.white, Resource.Color.black, 0);

                                        // The matched row's Id is added to the shared DeptIDs for
                                        // any filter type, not only departments.
                                        BaseFilterActivity.DeptIDs.Add(item.Id);
                                        break;
                                    }
                                }
                            }
                        }

                        // Replaces the static department list with the ids found in this scan.
                        // Example: department filters with values "4" and "0" give [4].
                        QuarevikAMFilter.selectedDepts = selectedDepts;
                    }
                }
            }
            catch (Exception ex)
            {
               var message= QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(context, message, QuarevikAMCaption.Get("Common", "TitleError"), null, null);
            }
            return row;
        }
        /// <summary>
        /// Swaps in the new list by reference and notifies the list view. The redraw runs GetView
        /// again and so refreshes the static selection state as well.
        /// </summary>
        public void UpdateList(List<LookupVM> updatedList)
        {
            this.filterList = updatedList;
            NotifyDataSetChanged();
        }
    }
}
