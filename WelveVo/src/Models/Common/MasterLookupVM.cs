/*
 * Gathers reference data into one object: departments, captions, map and shape layers, work order
 * and service request lookups, crews, employees, warehouses, parts, agreements and permission
 * flags. No method acts on the data. The constructor is the only code, and it only creates empty
 * containers and a MapOptionVM, so whatever code builds an instance must fill each list it needs.
 */
using WelveVo.Models.Agreement;
using WelveVo.Models.GIS;
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    /// <summary>
    /// Reference data bundle. The constructor creates many lists, so those lists start empty rather
    /// than null.
    /// </summary>
    public class MasterLookupVM
    {
        /// <summary>
        /// Further lists left null by the constructor, beyond those named inside it:
        /// AssesmentTypes, PILocations, PILocation, CostMethod, UOM, CustomerType, WOLocations,
        /// InspectionTypes, RecentViews, WOTrips, Options, SearchFilterOptions, WOResource and
        /// WOSearchType.
        /// </summary>
        public MasterLookupVM()
        {
            // Not every list is created here. Employees, Equipments, Vendors, PayTypes, Crews,
            // MeterTypes, ResourceRoles and several others stay null until they are assigned, so
            // check them before use.
            Departments = new List<DepartmentVM>();
            EntityCaptions = new List<EntityCaptionVM>();
            ViewCaptions = new List<ViewCaptionVM>();
            ShapeFiles = new List<ShapeFileVM>();
            // WOStatus, SRStatus, DocLibraryTree, CustomerAddressType, InspectionStatus and
            // CAStatus share the OptionVM element type, but each gets its own list, so adding to
            // one leaves the others unchanged.
            WOStatus = new List<OptionVM>();
            // Priorities use their own element types, WOPriorityVM here and SRPriorityVM below,
            // unlike the status lists beside them.
            WOPriority = new List<WOPriorityVM>();
            QuarevikObjects = new List<QuarevikObjectVM>();
            Crafts = new List<CraftVM>();
            WOTypes = new List<WorkOrderTypeVM>();
            TaskTypes = new List<TaskTypeVM>();
            Tasks = new List<TaskVM>();
            SRTypes = new List<SRTypeVM>();
            SRStatus = new List<OptionVM>();
            DocLibraryTree = new List<OptionVM>();
            SRPriority = new List<SRPriorityVM>();
            CustomerAddressType = new List<OptionVM>();
            InspectionStatus = new List<OptionVM>();
            CAStatus = new List<OptionVM>();
            PIClasses = new List<PIClassVM>();
            UOMConvertList = new List<UOMConvertVM>();
            MasterAddresses = new List<MasterAddressVM>();
            Causes = new List<CauseVM>();
            Resolutions = new List<ResolutionVM>();
            Projects = new List<ProjectVM>();
            Classes = new List<ClassVM>();
            Categories = new List<CategoryVM>();
            Warehouses = new List<WarehouseVM>();
            ClassAttributes = new List<ClassAttributeZoneVM>();
            // The default comparer for string keys is ordinal and case sensitive, so "Key" and
            // "key" are different options, and reading a missing key through the indexer throws
            // KeyNotFoundException.
            CompanyOptions = new Dictionary<string, string>();
            // MapOptions is created here, but LoggedInEmployee is not and stays null until it is
            // set.
            MapOptions = new MapOptionVM();
            // Layers holds AssetShapeFileVM items and is separate from ShapeFiles, which holds
            // ShapeFileVM, so the two are filled independently.
            Layers = new List<AssetShapeFileVM>();
            // The constructor stores a Dictionary, but the property is typed as IDictionary, so
            // callers can assign any implementation.
            Permissions = new Dictionary<string, Dictionary<string, bool>>();
            NSParts = new List<NonStockPartVM>();
            Agreements = new List<AgreementVM>();
            BILevel = new List<OptionVM>();
            SafetyImpact = new List<OptionVM>();
        }

        /// <summary>
        /// UserId is not set by the constructor and stays 0 until assigned.
        /// </summary>
        public int UserId { get; set; }
        public LoggedInEmployeeVM LoggedInEmployee { get; set; }
        /// <summary>
        /// Every property has a public setter, so a caller can replace a pre-created list with null
        /// or with a list shared elsewhere.
        /// </summary>
        public List<DepartmentVM> Departments { get; set; }
        public List<EntityCaptionVM> EntityCaptions { get; set; }
        public List<ViewCaptionVM> ViewCaptions { get; set; }
        public Dictionary<string, string> CompanyOptions { get; set; }
        public MapOptionVM MapOptions { get; set; }
        public List<ShapeFileVM> ShapeFiles { get; set; }
        public List<AssetShapeFileVM> Layers { get; set; }
        public List<OptionVM> WOStatus { get; set; }
        public List<QuarevikObjectVM> QuarevikObjects { get; set; }
        public List<EmployeeVM> Employees { get; set; }
        public List<EquipmentVM> Equipments { get; set; }
        public List<VendorContractorVM> Vendors { get; set; }
        public List<PayTypeMasterVM> PayTypes { get; set; }
        public List<CraftVM> Crafts { get; set; }
        public List<WorkOrderTypeVM> WOTypes { get; set; }
        public List<TaskTypeVM> TaskTypes { get; set; }
        public List<CrewVM> Crews { get; set; }
        public List<TaskVM> Tasks { get; set; }
        public List<SRTypeVM> SRTypes { get; set; }
        public List<OptionVM> SRStatus { get; set; }
        public List<OptionVM> DocLibraryTree { get; set; }
        public List<OptionVM> CustomerAddressType { get; set; }
        public List<OptionVM> InspectionStatus { get; set; }
        public List<OptionVM> CAStatus { get; set; }
        public List<MasterAddressVM> MasterAddresses { get; set; }
        public List<CauseVM> Causes { get; set; }
        public List<ResolutionVM> Resolutions { get; set; }
        public List<ProjectVM> Projects { get; set; }
        public List<ClassVM> Classes { get; set; }
        public List<CategoryVM> Categories { get; set; }
        public List<MeterTypeVM> MeterTypes { get; set; }
        public List<ResourceRoleVM> ResourceRoles { get; set; }
        public List<AssesmentTypeVM> AssesmentTypes { get; set; }
        public List<PIClassVM> PIClasses { get; set; }
        public List<PILocationVM> PILocations { get; set; }
        public List<OptionVM> CostMethod { get; set; }
        public List<OptionVM> UOM { get; set; }
        public List<OptionVM> CustomerType { get; set; }
        public List<LookupVM> WOLocations { get; set; }
        public List<NonStockPartVM> NSParts { get; set; }
        public List<AgreementVM> Agreements { get; set; }
        /// <summary>
        /// PILocation and PILocations are separate properties of the same type; filling one does
        /// not fill the other.
        /// </summary>
        public List<PILocationVM> PILocation { get; set; }
        public List<InspectionTypeVM> InspectionTypes { get; set; }
        public List<RecentViewVM> RecentViews { get; set; }
        public List<TripVM> WOTrips { get; set; }
        public List<UOMConvertVM> UOMConvertList { get; set; }
        public List<WarehouseVM> Warehouses { get; set; }
        public List<OptionVM> Options { get; set; }
        public List<WOPriorityVM> WOPriority { get; set; }
        public List<SRPriorityVM> SRPriority { get; set; }
        public List<FilterOptionVM> SearchFilterOptions { get; set; }
        public List<OptionVM> WOResource { get; set; }
        public List<OptionVM> WOSearchType { get; set; }
        public List<ClassAttributeZoneVM> ClassAttributes { get; set; }
        public List<OptionVM> BILevel { get; set; }
        public List<OptionVM> SafetyImpact { get; set; }
        /// <summary>
        /// Outer keys map to inner flag dictionaries. The constructor creates only the empty outer
        /// dictionary, so each inner one must be added before its flags can be set, and indexing a
        /// missing key at either level throws.
        /// </summary>
        public IDictionary<string, Dictionary<string, bool>> Permissions { get; set; }
        /// <summary>
        /// MaxFileSize is not set by the constructor and stays 0 until assigned.
        /// </summary>
        public int MaxFileSize { get; set; }
    }
}
