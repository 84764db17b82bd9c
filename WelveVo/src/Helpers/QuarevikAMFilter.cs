using System;
using System.Collections.Generic;
using System.Linq;
using WelveVo.Helpers.Extensions;
using WelveVo.Helpers.Filters;
using WelveVo.Models.Common;
using WelveVo.Services;

namespace WelveVo.Helpers
{
    /// <summary>
    /// The state the filter screens share with the list screen that opened them. filters is the
    /// list screen's tree filter; filterOptions are the first-level categories of the module that
    /// LoadLookups loaded last, and each category has its option list below. Every option carries
    /// its category's OptionName (the property its filter item compares), so a row is ticked when
    /// filters holds an item with that property and the row's Id, Text or OptionID as the value.
    /// </summary>
    public class QuarevikAMFilter
    {
        public static List<EntityFilter> filters = new List<EntityFilter>();
        public static LookupVM defaultSelectedOption = new LookupVM();
        public static List<int?> selectedDepts = new List<int?>();
        public static int selectedWarehouse;
        public static bool parentFilterApplied;
        public static string moduleName = string.Empty;
        public static List<LookupVM> filterOptions = new List<LookupVM>();

        public static List<LookupVM> parentDepartments = new List<LookupVM>(), leadWorkers = new List<LookupVM>(),
            supervisors = new List<LookupVM>(), crews = new List<LookupVM>(), woTypes = new List<LookupVM>(),
            woTasks = new List<LookupVM>(), woCrafts = new List<LookupVM>(), statuses = new List<LookupVM>(),
            priorities = new List<LookupVM>(), srTypes = new List<LookupVM>(), inspectionTypes = new List<LookupVM>(),
            assesmentTypes = new List<LookupVM>(), warehouses = new List<LookupVM>(), piLocation = new List<LookupVM>(),
            piClasses = new List<LookupVM>();

        readonly LookupService lookupService = LookupService.Instance;

        /// <summary>
        /// Loads the categories and option lists of a list screen ("WorkOrder", "ServiceRequest",
        /// "Inspection", "ConditionAssessment", "AssetInventory" or "AddParts") from the cached
        /// master lookups. Lists that depend on departments follow selectedDepts.
        /// </summary>
        public void LoadLookups(string module)
        {
            moduleName = module ?? string.Empty;
            filterOptions = new List<LookupVM>();
            switch (moduleName)
            {
                case "WorkOrder":
                    AddDepartments();
                    AddCategory("Status", "WOStatus", "LblStatus", "Status", ref statuses, () => lookupService.GetOptions("WOStatus"));
                    AddCategory("Priority", "WOPriority", "LblPriority", "Priority", ref priorities, () => lookupService.GetOptions("WOPriority"));
                    LoadWOTypes(selectedDepts);
                    AddCategory("WOType", "WOTypeID", "LblType", "Type");
                    LoadWOTasks(selectedDepts);
                    AddCategory("MainTask", "MainTaskID", "LblMainTask", "Main Task");
                    LoadWOCrafts(selectedDepts);
                    AddCategory("Craft", "CraftID", "LblCraft", "Craft");
                    AddCategory("Supervisor", "Supervisor", "LblSupervisor", "Supervisor", ref supervisors, () => lookupService.GetSupervisors(moduleName));
                    AddCategory("LeadWorker", "LeadWorker", "LblLeadWorker", "Lead Worker", ref leadWorkers, () => lookupService.GetLeadWorkers(moduleName));
                    AddCategory("Crew", "CrewID", "LblCrew", "Crew", ref crews, () => lookupService.GetCrews(selectedDepts, selectedDepts.Count == 0));
                    AddCategory("Location", "Location", "LblLocation", "Location", ref piLocation, () => lookupService.GetWOLocations());
                    break;
                case "ServiceRequest":
                    AddDepartments();
                    AddCategory("Status", "SRStatus", "LblStatus", "Status", ref statuses, () => lookupService.GetOptions("SRStatus"));
                    AddCategory("Priority", "SRPriority", "LblPriority", "Priority", ref priorities, () => lookupService.GetOptions("SRPriority"));
                    LoadSRTypes(selectedDepts);
                    AddCategory("SRType", "SRTypeID", "LblType", "Type");
                    AddCategory("Supervisor", "AssignedTo", "LblAssignedTo", "Assigned To", ref supervisors, () => lookupService.GetSupervisors(moduleName));
                    AddCategory("LeadWorker", "CompletedBy", "LblCompletedBy", "Completed By", ref leadWorkers, () => lookupService.GetLeadWorkers(moduleName));
                    break;
                case "Inspection":
                    AddDepartments();
                    AddCategory("Status", "InspectionStatus", "LblStatus", "Status", ref statuses, () => lookupService.GetOptions("InspectionStatus"));
                    AddCategory("Inspection Type", "InspectionTypeID", "LblInspectionType", "Inspection Type", ref inspectionTypes, () => lookupService.GetInspectionTypes());
                    AddCategory("Supervisor", "Supervisor", "LblSupervisor", "Supervisor", ref supervisors, () => lookupService.GetSupervisors(moduleName));
                    AddCategory("LeadWorker", "AssignedTo", "LblAssignedTo", "Assigned To", ref leadWorkers, () => lookupService.GetLeadWorkers(moduleName));
                    break;
                case "ConditionAssessment":
                    AddDepartments();
                    AddCategory("Status", "CAStatus", "LblStatus", "Status", ref statuses, () => lookupService.GetOptions("CAStatus"));
                    AddCategory("AssesmentType", "AssesmentTypeID", "LblAssesmentType", "Assessment Type", ref assesmentTypes, () => lookupService.GetAssesmentTypes());
                    AddCategory("Supervisor", "Supervisor", "LblSupervisor", "Supervisor", ref supervisors, () => lookupService.GetSupervisors(moduleName));
                    AddCategory("LeadWorker", "AssignedTo", "LblAssignedTo", "Assigned To", ref leadWorkers, () => lookupService.GetLeadWorkers(moduleName));
                    break;
                case "AssetInventory":
                    AddDepartments();
                    break;
                case "AddParts":
                    AddCategory("Warehouse", "WarehouseID", "LblWarehouse", "Warehouse", ref warehouses, () => lookupService.GetWarehouses());
                    AddCategory("Location", "LocationID", "LblLocation", "Location", ref piLocation, () => lookupService.GetPILocations(null, selectedWarehouse));
                    AddCategory("Category", "Part.ClassID", "LblCategory", "Category", ref piClasses, () => lookupService.GetPIClasses());
                    break;
            }
        }

        // The department-dependent lists: the filter screen reloads them for the departments
        // ticked so far (types, tasks and crafts without a department are always offered).
        public void LoadWOTypes(List<int?> deptIds) => woTypes = Options(() => lookupService.GetWOTypes(deptIds, true), "WOTypeID");
        public void LoadWOTasks(List<int?> deptIds) => woTasks = Options(() => lookupService.GetWOTasksFilter(deptIds), "MainTaskID");
        public void LoadWOCrafts(List<int?> deptIds) => woCrafts = Options(() => lookupService.GetCrafts(deptIds), "CraftID");
        public void LoadSRTypes(List<int?> deptIds) => srTypes = Options(() => lookupService.GetSRTypes(
            deptIds == null || deptIds.Count == 0 ? (Func<SRTypeVM, bool>)null : t => t.DepartmentID == null || deptIds.Contains(t.DepartmentID)), "SRTypeID");

        /// <summary>
        /// Department is the only single-select category (FilterId 1): a department with children
        /// is a parent row whose children open as the next level.
        /// </summary>
        void AddDepartments()
        {
            parentDepartments = Options(() => lookupService.GetDepartments(), "DepartmentID");
            foreach (var d in parentDepartments)
                d.IsParent = lookupService.GetDepartments(d.Id).Count > 0;
            filterOptions.Add(Category("Department", "DepartmentID", "LblDepartment", "Department", 1));
        }

        void AddCategory(string filterName, string optionName, string captionKey, string label, ref List<LookupVM> list, Func<IList<LookupVM>> load)
        {
            list = Options(load, optionName);
            AddCategory(filterName, optionName, captionKey, label);
        }

        void AddCategory(string filterName, string optionName, string captionKey, string label) =>
            filterOptions.Add(Category(filterName, optionName, captionKey, label, filterOptions.Count + 1));

        static LookupVM Category(string filterName, string optionName, string captionKey, string label, int filterId) => new LookupVM
        {
            Id = filterId,
            FilterId = filterId,
            FilterName = filterName,
            OptionName = optionName,
            Text = QuarevikAMCaption.Get("Common", captionKey).ToLabel(captionKey, label),
            IsFirstLevel = true
        };

        /// <summary>
        /// Copies of the lookups (some lookups hand out the cached list itself) keyed to the
        /// category. A lookup that is not cached gives an empty list.
        /// </summary>
        static List<LookupVM> Options(Func<IList<LookupVM>> load, string optionName)
        {
            IList<LookupVM> source;
            try { source = load() ?? new List<LookupVM>(); }
            catch (Exception) { source = new List<LookupVM>(); }
            return source.Select(o => new LookupVM
            {
                Id = o.Id, OptionID = o.OptionID, OptionName = optionName, OptionValue = o.OptionValue, Text = o.Text,
                Color = o.Color, DepartmentId = o.DepartmentId, IsParent = o.IsParent, IsChild = o.IsChild, TypeID = o.TypeID
            }).ToList();
        }
    }
}
