/*
 * Declares the row types of a local SQLite store through sqlite-net attributes. Each class becomes
 * the table named in its Table attribute, and each public property becomes a column. Most tables
 * pair an auto-increment ID with a separate record number such as AssetID, plus scalar columns and
 * one byte[] column stored as a BLOB. The classes hold no logic; the code that owns the connection
 * creates, reads and writes the rows. QueueDTO stores an API path and its data, together with
 * request, status, entity and parent-link columns.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    /// <summary>
    /// The table name comes from the attribute, so renaming the class keeps the same table, while
    /// renaming a property changes its column name and leaves existing data in the old column.
    /// </summary>
    [TableAttribute("AssetDTO")]
    public class AssetDTO : IDomainEntity
    {
        /// <summary>
        /// With AutoIncrement, SQLite assigns the key on Insert and sqlite-net writes the new value
        /// back into ID. AssetID is an ordinary column with no uniqueness rule, so two rows can
        /// hold the same AssetID.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int DomainID { get; set; }
        public int AssetID { get; set; }
        public string AssetNumber { get; set; }
        public string AssetName { get; set; }
        public string SecondaryName { get; set; }
        /// <summary>
        /// int? columns store NULL when empty, while a plain int column such as ClassID stores 0 if
        /// it was never set.
        /// </summary>
        public int? DepartmentID { get; set; }
        public string Department { get; set; }
        public int ClassID { get; set; }
        public string Class { get; set; }
        public int CategoryID { get; set; }
        public string Category { get; set; }
        public string Status { get; set; }
        public bool IsActive { get; set; }
        public int? AddressID { get; set; }
        public string Address { get; set; }
        public int? ParentAssetID { get; set; }
        public int PreventiveCount { get; set; }
        public int CorrectiveCount { get; set; }
        public string ScanCodeNumber { get; set; }
        public double? ShapeFileId { get; set; }
        public string UniqueValue { get; set; }

        public string Reset { get; set; }
        /// <summary>
        /// Stored as a BLOB whose bytes this class does not interpret; a null array writes NULL.
        /// </summary>
        public byte[] Asset { get; set; }
    }

    [TableAttribute("QueueDTO")]
    public class QueueDTO
    {
        /// <summary>
        /// AUTOINCREMENT keys always increase and are never reused, so ordering by ID follows the
        /// order in which rows were inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int? EntityID { get; set; }
        public int UserID { get; set; }
        public string API { get; set; }
        public string APIData { get; set; }
        public RequestType RequestType { get; set; }
        public Status Status { get; set; }
        public EntityType EntityType { get; set; }
        /// <summary>
        /// A BLOB column, so attachment bytes are stored in the row itself; a large attachment
        /// makes the whole row large.
        /// </summary>
        public byte[] AttachmentContent { get; set; }
        public int? TempID { get; set; } //used in new AddAttachments()
        public ProcessType ProcessType { get; set; }
        /// <summary>
        /// An int? holding a number only: sqlite-net creates no foreign-key constraint, so nothing
        /// checks that a row with this ID exists.
        /// </summary>
        public int? ParentQueueID { get; set; }
        public string EntityNumber { get; set; }
        public string NewEntityNumber { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue; whether it is stored as ticks or
        /// as text depends on the connection's storeDateTimeAsTicks option.
        /// </summary>
        public DateTime CreatedDate { get; set; }
    }

    [TableAttribute("ConditionAssesmentDTO")]
    public class ConditionAssesmentDTO : IDomainEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int AssesmentID { get; set; }
        public string AssesmentNumber { get; set; }
        public int DomainID { get; set; }
        public DateTime AssesmentDate { get; set; }
        public int AssesmentTypeID { get; set; }
        public int? DepartmentID { get; set; }
        public int AssetID { get; set; }
        public int? AssignedTo { get; set; }
        public int? Supervisor { get; set; }
        public string CAStatus { get; set; }
        public byte[] ConditionAssesment { get; set; }
    }

    /// <summary>
    /// No property has [PrimaryKey], so the table has no key. Duplicate rows are accepted, and
    /// sqlite-net's Update and object-based Delete, which need a key, cannot target these rows.
    /// InspectionCustomFieldDTO and InspectionZoneDTO below are built the same way.
    /// </summary>
    [TableAttribute("InsCustomFieldOptionDTO")]
    public class InsCustomFieldOptionDTO : IDomainEntity
    {
        public int InspectionFieldOptionID { get; set; }
        public int InspectionFieldID { get; set; }
        public string FieldOptionValue { get; set; }
        /// <summary>
        /// bool? gives three states: NULL is stored apart from false.
        /// </summary>
        public bool? IsActive { get; set; }
        public int DomainID { get; set; }
    }

    [TableAttribute("InspectionCustomFieldDTO")]
    public class InspectionCustomFieldDTO : IDomainEntity
    {
        public int InspectionFieldID { get; set; }
        public string InspectionFieldName { get; set; }
        public string LabelCaption { get; set; }
        public string ModifiedCaption { get; set; }
        public int InspectionTypeID { get; set; }
        public string FieldType { get; set; }
        public string FieldDataType { get; set; }
        public string AttributeDataType { get; set; }
        public int FieldLength { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsEditable { get; set; }
        public string Zone { get; set; }
        public int? SortOrder { get; set; }
        public bool? IsHidden { get; set; }
        public int DomainID { get; set; }
        public int ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int? AttributeSize { get; set; }
        /// <summary>
        /// MinValue and MaxValue are strings, so any numeric range check has to parse them first
        /// and decide what to do when parsing fails.
        /// </summary>
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public bool? IsValidate { get; set; }
        public int? InspectionFieldZoneID { get; set; }
    }

    [TableAttribute("InspectionDTO")]
    public class InspectionDTO : IDomainEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int InspectionID { get; set; }
        public string InspectionNumber { get; set; }
        public int InspectionTypeID { get; set; }
        public int AssetID { get; set; }
        public string AssetNumber { get; set; }
        public string AssetName { get; set; }
        public int DomainID { get; set; }
        public DateTime? InspectionDate { get; set; }
        public string Comments { get; set; }
        public int? AssignedTo { get; set; }
        /// <summary>
        /// A string here, whereas InspectionCustomFieldDTO.ModifiedBy is an int, so the two cannot
        /// be compared without a conversion.
        /// </summary>
        public string ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string InspectionStatus { get; set; }
        public int? Supervisor { get; set; }
        public int? DepartmentID { get; set; }
        public int? ParentDepartmentID { get; set; }
        public int? ParentDivisionID { get; set; }
        public int? DivisionID { get; set; }
        public byte[] Inspection { get; set; }
    }

    [TableAttribute("InspectionZoneDTO")]
    public class InspectionZoneDTO : IDomainEntity
    {
        public int InspectionTypeID { get; set; }
        public string InspectionZone { get; set; }
        public int SortOrder { get; set; }
        public int DomainID { get; set; }
    }

    /// <summary>
    /// Has DomainID but does not implement IDomainEntity, so it cannot be passed where that
    /// interface is required; PartDetailDTO and PartDTO are the same.
    /// </summary>
    [TableAttribute("PreventiveMaintenanceDTO")]
    public class PreventiveMaintenanceDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int PMID { get; set; }
        public string PMNumber { get; set; }
        public string PMName { get; set; }
        public int DomainID { get; set; }
        public int? AddressID { get; set; }
        public int? WOTypeID { get; set; }
        public int? MainTaskID { get; set; }
        public int? DepartmentID { get; set; }
        public int? CrewID { get; set; }
        public int? LeadWorker { get; set; }
        public int? ProjectID { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int? RequestedBy { get; set; }
        public int? Supervisor { get; set; }
        public byte[] PreventiveMaitenance { get; set; }
    }

    [TableAttribute("ServiceRequestDTO")]
    public class ServiceRequestDTO : IDomainEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int SRID { get; set; }
        public string SRNumber { get; set; }
        public DateTime? SRDate { get; set; }
        public int? SRTypeID { get; set; }
        public int DomainID { get; set; }
        public string SRPriority { get; set; }
        public string SRStatus { get; set; }
        public DateTime? StatusChangeDate { get; set; }
        public int? DepartmentID { get; set; }
        public int? InitiatedBy { get; set; }
        public int? AssignedTo { get; set; }
        public int? CompletedBy { get; set; }
        /// <summary>
        /// A plain int, whereas WorkOrderDTO.SRID is int?, so a service request row with no work
        /// order stores 0 rather than NULL.
        /// </summary>
        public int WOID { get; set; }
        public int? IncidentAddressID { get; set; }
        public string SRStatusInitial { get; set; }
        public byte[] ServiceRequest { get; set; }
    }

    [TableAttribute("PartDetailDTO")]
    public class PartDetailDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int PartsDetailID { get; set; }
        public int PartID { get; set; }
        public string PartName { get; set; }
        public string PartNumber { get; set; }
        public string UOMSale { get; set; }
        public string WarehouseAddress { get; set; }
        public bool IsActive { get; set; }
        public string ClassName { get; set; }
        public int? DepartmentID { get; set; }
        /// <summary>
        /// AvailableQty and AvgCost are doubles, so fractional amounts such as 2.5 units are
        /// allowed.
        /// </summary>
        public double AvailableQty { get; set; }
        public int WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public int? ClassID { get; set; }
        public double AvgCost { get; set; }
        public int DomainID { get; set; }
        public bool IsKit { get; set; }
        public bool CollectPartDetail { get; set; }
        public string UOM { get; set; }
        public byte[] PartDetail { get; set; }
    }

    [TableAttribute("PartDTO")]
    public class PartDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// sqlite-net adds no index without [Indexed], so a lookup by PartID or ClassID scans the
        /// whole table.
        /// </summary>
        public int PartID { get; set; }
        public int? ClassID { get; set; }
        public byte[] Part { get; set; }
        public int DomainID { get; set; }
    }

    [TableAttribute("WorkOrderDTO")]
    public class WorkOrderDTO : IDomainEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int WOID { get; set; }
        public string WONumber { get; set; }
        public int? WOTypeID { get; set; }
        public int? MainTaskID { get; set; }
        public int? CauseID { get; set; }
        public DateTime? WODate { get; set; } //requested date.
        public DateTime? WOStartDate { get; set; } //scheduled date.
        public DateTime? WOEndDate { get; set; } //completed date.
        public int DomainID { get; set; }
        public int? ParentDepartmentID { get; set; }
        public int? DepartmentID { get; set; }
        public int? CrewID { get; set; }
        public int? LeadWorker { get; set; }
        public int? Supervisor { get; set; }
        public int? ProjectID { get; set; }
        public int? CustomerID { get; set; }
        public int? AddressID { get; set; } //location.
        public int? SRID { get; set; }
        public int? PMID { get; set; }
        public int? JobNumberID { get; set; }
        public int? ResolutionID { get; set; }
        public int? CraftID { get; set; }
        public int? ParentDivisionID { get; set; }
        public int? DivisionID { get; set; }
        /// <summary>
        /// Two separate int? columns; nothing here keeps a parent's ChildWOID and the child's
        /// ParentWOID in agreement.
        /// </summary>
        public int? ParentWOID { get; set; }
        public int? ChildWOID { get; set; }

        public string WOPriority { get; set; }
        public string WOStatus { get; set; }
        public int DaysOpen { get; set; } //req date - sch date.
        public string Location { get; set; }
        public string AssetName { get; set; } //asset => location.
        public string AssetNumber { get; set; }
        public string WOStatusInitial { get; set; }
        public DateTime? StatusChangeDate { get; set; }

        public byte[] WorkOrder { get; set; }
    }

    [TableAttribute("AssesmentTypeDTO")]
    public class AssesmentTypeDTO : IDomainEntity
    {
        /// <summary>
        /// [PrimaryKey] without AutoIncrement makes AssesmentTypeID itself the key. Inserting an ID
        /// that already exists fails with a constraint error, while InsertOrReplace overwrites the
        /// existing row.
        /// </summary>
        [PrimaryKey]
        public int AssesmentTypeID { get; set; }
        public string AssesmentType { get; set; }
        public int DomainID { get; set; }
        public bool? IsActive { get; set; }
    }

    [TableAttribute("CategoryDTO")]
    public class CategoryDTO : IDomainEntity
    {
        /// <summary>
        /// Same keying as AssesmentTypeDTO: the supplied CategoryID is the key, and duplicates are
        /// rejected on Insert.
        /// </summary>
        [PrimaryKey]
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// Nullable, so a row may have no parent category; no constraint checks that a parent ID
        /// exists in this table.
        /// </summary>
        public int? ParentCategoryID { get; set; }
        public int DomainID { get; set; }
    }
}
