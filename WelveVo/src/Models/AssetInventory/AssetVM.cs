/*
 * Data models for one asset's detail view and its related records. AssetVM holds the asset
 * together with child assets, work orders, inspections, condition assessments, preventive
 * maintenances, parts, comments, attribute zones and GIS attributes. AssetBasicInfoVM is a flatter
 * edit form whose install and warranty dates arrive as strings. UpdateBasicInfo copies that form
 * onto an AssetVM, parsing those strings, and returns the same AssetVM so calls can be chained.
 * The smaller classes are plain rows for the related lists, and OL_AssetListVM is a separate list
 * row with shortened property names.
 */
using System;
using System.Collections.Generic;
using WelveVo.Entities;
using WelveVo.Models.Common;

namespace WelveVo.Models.AssetInventory
{
    public class AssetVM : IQueueEntity
    {
        

        /// <summary>
        /// Starts ChildAssets, AttributeZones, ConditionAssessments, WorkOrders and Inspections as
        /// empty lists and Address as an empty AddressVM. AssetClassData, PreventiveMaintenances,
        /// AssetParts, Comments, ParentAsset, ReplaceAsset, ReplaceWOID and GISVariables stay null
        /// until assigned, so readers must check those for null.
        /// </summary>
        public AssetVM()
        {
            ChildAssets = new List<AssetVM>();
            AttributeZones = new List<ClassAttributeZoneVM>();
            ConditionAssessments = new List<AssetCAVM>();
            WorkOrders = new List<AssetWOVM>();
            Inspections = new List<AssetInspectionVM>();
            ConditionAssessments = new List<AssetCAVM>();
            Address = new AddressVM();
        }

        public int ID { get; set; }

        public int AssetID { get; set; }

        public int DomainID { get; set; }

        public string AssetNumber { get; set; }

        public string AssetName { get; set; }

        public string SecondaryName { get; set; }

        public int ClassID { get; set; }

        public string AMClass { get; set; }

        public int CategoryID { get; set; }

        public string Category { get; set; }

        public bool IsActive { get; set; }

        public int? AddressID { get; set; }

        public AddressVM Address { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// ParentAssetID and ParentAsset are independent: setting one neither fills nor clears the
        /// other, and UpdateBasicInfo sets only the ID.
        /// </summary>
        public int? ParentAssetID { get; set; }

        public AssetVM ParentAsset { get; set; }

        public DateTime? InstallDate { get; set; }

        public DateTime? WarrantyExpiryDate { get; set; }

        /// <summary>
        /// Declared as IList but filled with a List by the constructor; each entry is a full
        /// AssetVM that can hold its own children.
        /// </summary>
        public IList<AssetVM> ChildAssets { get; set; }

        public bool LOTO { get; set; }

        public bool PMRequired { get; set; }

        public int? ParentDivisionID { get; set; }

        public string ParentDivision { get; set; }

        public int? DivisionID { get; set; }

        public string Division { get; set; }

        public IEnumerable<AssetClassDataVM> AssetClassData { get; set; }

        public List<AssetPMVM> PreventiveMaintenances { get; set; }

        public IEnumerable<AssetWOVM> WorkOrders { get; set; }

        public IEnumerable<AssetInspectionVM> Inspections { get; set; }

        public IEnumerable<AssetCAVM> ConditionAssessments { get; set; }

        public IEnumerable<AssetPartVM> AssetParts { get; set; }

        public IEnumerable<CommentsVM> Comments { get; set; }

        public int PreventativeCount { get; set; }

        public int CorrectiveCount { get; set; }

        public int ImageId { get; set; }

        public double? PurchaseCost { get; set; }

        public DateTime? PurchaseDate { get; set; }

        public double? ReplCost { get; set; }

        public AssetReplaceVM ReplaceAsset { get; set; }

        public Dictionary<string, int> ReplaceWOID { get; set; }

        public string ScanCodeNo { get; set; }

        public IEnumerable<ClassAttributeZoneVM> AttributeZones { get; set; }

        /// <summary>
        /// Overwrites this asset's basic fields from the form and returns this same instance.
        /// Members not on the form, such as the collections, indices, image and GIS data, are left
        /// untouched. AddressID, IsActive and AttributeZones on the form are not copied either. A
        /// null form throws NullReferenceException on the first read.
        /// </summary>
        public AssetVM UpdateBasicInfo(AssetBasicInfoVM assetInfoVM)
        {

            ID = assetInfoVM.ID;
            AssetID = assetInfoVM.AssetID;
            AssetName = assetInfoVM.AssetName;
            AssetNumber = assetInfoVM.AssetNumber;
            ParentDivisionID = assetInfoVM.ParentDivisionID;
            DivisionID = assetInfoVM.DivisionID;
            ParentDivision = assetInfoVM.ParentDivision;
            Division = assetInfoVM.Division;
            ClassID = assetInfoVM.ClassID;
            AMClass = assetInfoVM.AMClass;
            CategoryID = assetInfoVM.CategoryID;
            Category = assetInfoVM.Category;
            SecondaryName = assetInfoVM.SecondaryName;
            // A null or empty string gives null. Any other text, including whitespace only, must
            // match "MM/dd/yyyy h:mm tt" under the invariant culture: two-digit month and day,
            // four-digit year, a one- or two-digit hour, two-digit minutes and an AM or PM
            // designator. Otherwise ParseExact throws FormatException, and a date with no time
            // part fails too.
            InstallDate = !string.IsNullOrEmpty(assetInfoVM.InstallDate) ? DateTime.ParseExact(assetInfoVM.InstallDate, "MM/dd/yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture) : default(DateTime?);
            // Same rule as InstallDate. Because the assignments run in order, a bad warranty
            // string throws after the fields above have already been overwritten.
            WarrantyExpiryDate = !string.IsNullOrEmpty(assetInfoVM.WarrantyExpiryDate) ? DateTime.ParseExact(assetInfoVM.WarrantyExpiryDate, "MM/dd/yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture) : default(DateTime?);
            LOTO = assetInfoVM.LOTO;
            PMRequired = assetInfoVM.PMRequired;
            // A null form address is replaced by a new empty AddressVM, so Address is not null
            // after this call.
            Address = assetInfoVM.Address != null ? assetInfoVM.Address : new AddressVM();
            Notes = assetInfoVM.Notes;
            PurchaseCost = assetInfoVM.PurchaseCost;
            PurchaseDate = assetInfoVM.PurchaseDate;
            ReplCost = assetInfoVM.ReplCost;
            ParentAssetID = assetInfoVM.ParentAssetID;
            ScanCodeNo = assetInfoVM.ScanCodeNo;
            // Returning this lets a caller use asset.UpdateBasicInfo(form) inside an expression
            // and keep working with the same object.
            return this;
        }

        public GISAttributesVM GISVariables { get; set; }

        public double? AssetImpactIndex { get; set; }

        public double? AssetConditionIndex { get; set; }

        public double? AssetProbabilityIndex { get; set; }

        /// <summary>
        /// Each index is stored as given; this class does not compute the risk index from the other
        /// three.
        /// </summary>
        public double? AssetRiskIndex { get; set; }

        public int? RevisedUsefulLife { get; set; }

        public int? UsefulLife { get; set; }

        public byte[] Image { get; set; }

        public double? ShapeFileId { get; set; }

        public string UniqueValue { get; set; }

        /// <summary>
        /// ErrorMessage, IsNumberUpdated, LastInsertedID, UpdatedNumber and OldEntity carry results
        /// and state beside the asset data; nothing in this class sets them.
        /// </summary>
        public string ErrorMessage { get; set; }

        public bool IsNumberUpdated { get; set; }

        public int AssessmentYear { get; set; }

        public int LastInsertedID { get; set; }
        public string UpdatedNumber { get; set; }

        public string OldEntity { get; set; }

    }

    /// <summary>
    /// Flat edit form for an asset's basic fields, read by AssetVM.UpdateBasicInfo. Unlike AssetVM,
    /// InstallDate and WarrantyExpiryDate are strings, so their format is only checked when
    /// UpdateBasicInfo parses them.
    /// </summary>
    public class AssetBasicInfoVM
    {
        public AssetBasicInfoVM()
        {
            // Because Address starts non-null, UpdateBasicInfo falls back to a new AddressVM only
            // when a caller has set it to null.
            Address = new AddressVM();
        }

        public int ID { get; set; }

        public int AssetID { get; set; }

        public string AssetNumber { get; set; }

        public string AssetName { get; set; }

        public int? ParentDivisionID { get; set; }

        public int? DivisionID { get; set; }

        public string ParentDivision { get; set; }

        public string Division { get; set; }

        public int ClassID { get; set; }

        public string AMClass { get; set; }

        public int CategoryID { get; set; }

        public int? AddressID { get; set; }

        public bool IsActive { get; set; }

        public string Category { get; set; }

        public string SecondaryName { get; set; }

        /// <summary>
        /// Must be null, empty or in "MM/dd/yyyy h:mm tt" form, or UpdateBasicInfo throws;
        /// WarrantyExpiryDate follows the same rule.
        /// </summary>
        public string InstallDate { get; set; }

        public string WarrantyExpiryDate { get; set; }

        public bool LOTO { get; set; }

        public bool PMRequired { get; set; }

        public string Notes { get; set; }

        public double? PurchaseCost { get; set; }

        public DateTime? PurchaseDate { get; set; }

        public double? ReplCost { get; set; }

        public int? ParentAssetID { get; set; }

        public IList<ClassAttributeZoneVM> AttributeZones { get; set; }

        public AddressVM Address { get; set; }
        public string ScanCodeNo { get; set; }
    }

    /// <summary>
    /// Row for one condition assessment listed under an asset, with display status text and colour.
    /// </summary>
    public class AssetCAVM
    {
        public int AssesmentID { get; set; }

        public string AssesmentNumber { get; set; }

        public DateTime AssessmentDate { get; set; }

        public int AssetID { get; set; }

        public string AssetName { get; set; }

        public string AssetNumber { get; set; }

        public int AssesmentTypeID { get; set; }

        public string AssesmentType { get; set; }

        public int? RequestedBy { get; set; }

        public string Requester { get; set; }

        public string Status { get; set; }

        public string StatusColor { get; set; }

    }

    public class AssetInspectionVM
    {
        public int InspectionID { get; set; }

        public string InspectionNumber { get; set; }

        public DateTime? InspectionDate { get; set; }

        public int AssetID { get; set; }

        public string AssetName { get; set; }

        public string AssetNumber { get; set; }

        public int InspectionTypeID { get; set; }

        public string InspectionType { get; set; }

        public int? RequestedBy { get; set; }

        public string Requester { get; set; }

        public string Status { get; set; }

        public string StatusColor { get; set; }

    }

    /// <summary>
    /// Row for one work order on an asset, carrying display text, initials and colour strings for
    /// status and priority beside the raw values; ShowWOBrief is a UI toggle.
    /// </summary>
    public class AssetWOVM
    {
        public int AssetID { get; set; }

        public int WOID { get; set; }

        public string WONumber { get; set; }

        public int? RequestedBy { get; set; }

        public string Requester { get; set; }

        public int? DepartmentID { get; set; }

        public string Department { get; set; }

        public DateTime? WODate { get; set; }

        public string WOStatus { get; set; }

        public string WOStatusText { get; set; }

        public string WOStatusInitial { get; set; }

        public string WOPriority { get; set; }
        public string WOType { get; set; }
        public string WOTask { get; set; }

        public int DomainID { get; set; }

        public string WOPriorityColor { get; set; }

        public string WOStatusColor { get; set; }

        public string WODescription { get; set; }

        public bool ShowWOBrief { get; set; }

    }

    /// <summary>
    /// One stored value of a class attribute for an asset; DataValue is kept as a string whatever
    /// the attribute is.
    /// </summary>
    public class AssetClassDataVM
    {
        public int AssetClassDataID { get; set; }

        public int AttributeID { get; set; }

        public int AssetID { get; set; }

        public string DataValue { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public int? ModifiedBy { get; set; }
    }

    public class AssetPMVM
    {

        public int PMAssetID { get; set; }

        public int PMID { get; set; }

        public string PMNumber { get; set; }

        public string PMName { get; set; }

        public int AssetID { get; set; }

        public int? WOTypeID { get; set; }

        public string WOType { get; set; }

        public int? RequestedBy { get; set; }

        public string Requester { get; set; }

        public int? MainTaskID { get; set; }

        public string MainTask { get; set; }

    }

    /// <summary>
    /// Part attached to an asset with quantity and unit cost. No total is stored here; a line cost
    /// would be Quantity times UnitCost, for example 3 × 12.5 = 37.5.
    /// </summary>
    public class AssetPartVM
    {
        public int AssetPartID { get; set; }

        public int PartID { get; set; }

        public string PartNumber { get; set; }

        public string PartName { get; set; }

        public bool? IsCritical { get; set; }

        public DateTime ModifiedDate { get; set; }

        public int AssetID { get; set; }

        public string AssetNumber { get; set; }

        public string AssetName { get; set; }

        public double Quantity { get; set; }

        public double UnitCost { get; set; }
    }

    #region Image

    public class Field
    {
        public string name { get; set; }
        public string alias { get; set; }
        public string type { get; set; }
        public int length { get; set; }
    }

    public class Features
    {
        /// <summary>
        /// Typed as object, so any attribute shape can be held, and readers must cast or inspect
        /// it.
        /// </summary>
        public object attributes { get; set; }
    }

    /// <summary>
    /// Neither list is initialised, so both are null on a new instance.
    /// </summary>
    public class GISAttributesVM
    {
        public List<Field> fields { get; set; }
        public List<Features> features { get; set; }
    }

    #endregion


    /// <summary>
    /// The empty constructor leaves every reference member null and every value member at its
    /// default.
    /// </summary>
    public class OL_AssetListVM
    {
        public OL_AssetListVM()
        {
        }

        public int AssetID { get; set; }
        public string ANumber { get; set; }
        public string AName { get; set; }
        public string Addr { get; set; }
        public string CatName { get; set; }
        public int? DeptID { get; set; }
        public int? ClassID { get; set; }
        public int? CatID { get; set; }
        public int? AddrID { get; set; }
        public int PrevCount { get; set; }
        public int CorrCount { get; set; }
        public string Dept { get; set; }
        public string Class { get; set; }
        public bool IsActive { get; set; }
        public int DomainID { get; set; }
        public string SCodeNo { get; set; }
        public double? ShapeFileId { get; set; }
        public string UniqueValue { get; set; }
        public string Reset { get; set; }
    }

}
