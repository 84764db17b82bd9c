/*
 * View models that carry a work order and its related rows between the data layer and the UI, plus
 * small request and preference objects used around it. WorkOrderVM groups child collections
 * (assets, materials, labor resources, miscellaneous costs, tasks, agreements, linked orders). Its
 * cost getters sum each collection and round the result. UpdateWO copies the editable header
 * fields from a WorkOrderBasicInfoVM form model onto an existing instance and turns its date
 * strings into DateTime values. The Clone methods make shallow member-by-member copies. The
 * remaining classes are plain property bags with no behavior except WorkOrderAttachCostVM.Type,
 * which falls back to a default code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelveVo.Entities;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;

namespace WelveVo.Models.WorkOrder
{
    #region WorkOrderVM

	/// <summary>
	/// Aggregate work-order model: header fields, lookup ids paired with display names, child
	/// collections and cost totals computed from those collections.
	/// </summary>
	public class WorkOrderVM: IQueueEntity
	{
		/// <summary>
		/// Creates empty child collections and an empty Address so the cost getters and views can
		/// run on a new instance without null checks. A Sum over an empty list gives 0, so a fresh
		/// order totals 0. WorkOrderCheckList, ServiceRequest, IncompleteAsset and
		/// ReplaceAssetClone are not created here and stay null until assigned.
		/// </summary>
		public WorkOrderVM()
		{
			WorkOrderAssets = new List<WorkOrderAssetVM>(); 
			WorkOrderMiscCost = new List<MiscCostVM>();
			WorkOrderTask = new List<WorkOrderTaskVM>();
			WorkOrderResource = new List<WorkOrderResourceVM>();
			WorkOrderMaterial = new List<MaterialResourceVM>();
			HierarchicalWorkOrders = new List<LinkedWorkOrderVM>();
			AttachCosts = new List<WorkOrderAttachCostVM>();
			CustomFields = new List<CustomFieldVM>();
			Address = new AddressVM();
			WOComments = new List<CommentsVM>();
            WorkOrderAgreements = new List<WOAgreementVM>();
		}

		public int ID { get; set; }
        public int WOID { get; set; }
		public string WONumber { get; set; }
       
        public string Crew { get; set; }
        public int? CrewID { get; set; }
        public int? WOTypeID { get; set; }
        public string WOType { get; set; }
		public int? MainTaskID { get; set; }
		public string MainTask { get; set; }
		public WorkOrderAssetVM IncompleteAsset { get; set; }
		public DateTime? WOStartDate { get; set; }
		public DateTime? WOEndDate { get; set; }
		public DateTime? WODate { get; set; }
		public int? RequestedBy { get; set; }
		public string Requester { get; set; }
		public int? LeadWorkerID { get; set; }
		public string LeadWorker { get; set; }
        public int DomainID { get; set; }
		public int? SupervisorID { get; set; }
		public string Supervisor { get; set; }
		public int? AddressID { get; set; }
		/// <summary>
		/// Replaced in UpdateWO. It is never left null there, because a missing form address
		/// becomes a new empty AddressVM.
		/// </summary>
		public AddressVM Address { get; set; }
		public IEnumerable<CommentsVM> WOComments { get; set; }
		public string Comments { get; set; }
		public string WOPriority { get; set; }
		/// <summary>
		/// UpdateWO fills this with the same string as WOPriority, so after an update the two
		/// match.
		/// </summary>
		public string WOPriorityValue { get; set; }
		public string WOPriorityColor { get; set; }
		public string WOStatus { get; set; }
		/// <summary>
		/// UpdateWO fills this with the same string as WOStatus, so after an update the two match.
		/// </summary>
		public string WOStatusValue { get; set; }
		public string WOStatusInitial { get; set; }
		public string WOStatusColor { get; set; }
		public string WODescription { get; set; }
		public List<CustomFieldVM> CustomFields { get; set; }
		public int? ParentDivisionID { get; set; }		
		public string ParentDivision { get; set; }	
		public int? DivisionID { get; set; }
		public string Division { get; set; }	

		public WorkOrderSRVM ServiceRequest { get; set; }
		/// <summary>
		/// Each item's nullable Cost feeds GetAssetTotalCost. Items with a null Cost are skipped in
		/// the sum.
		/// </summary>
		public ICollection<WorkOrderAssetVM> WorkOrderAssets { get; set; }
		public IList<MiscCostVM> WorkOrderMiscCost { get; set; }
		public ICollection<WorkOrderTaskVM> WorkOrderTask { get; set; }
		public IList<WorkOrderResourceVM> WorkOrderResource { get; set; }
		public ICollection<MaterialResourceVM> WorkOrderMaterial { get; set; }
		public ICollection<LinkedWorkOrderVM> HierarchicalWorkOrders { get; set; }
		public ICollection<WorkOrderCheckListVM> WorkOrderCheckList { get; set; }
		public ICollection<WorkOrderAttachCostVM> AttachCosts { get; set; }
        public ICollection<WOAgreementVM> WorkOrderAgreements { get; set; }
		public string Cause { get; set; }
		public int? CauseID { get; set; }		
		public string Location { get; set; }	
		public bool? IsWOWithPR { get; set; }	
		public bool? IsWOWithPO { get; set; }		
		public bool? ShutDown { get; set; }	
		public bool? Lockout { get; set; } 
		public bool? InterruptService { get; set; } 
		public bool? Safety { get; set; } 
		public string Project { get; set; }	
		public int? ProjectID { get; set; }
		public double? Downtime { get; set; }
        public int? CustomerID { get; set; }
        public DateTime? StatusClosedDate { get; set; }
        public int? PMID { get; set; }
        public int? ResolutionID { get; set; }
        public int? SRID { get; set; }
        public DateTime? StatusChangeDate { get; set; }
        public int? ParentWOID { get; set; }
        public int DaysOpen { get; set; }
		public double? PercentComplete { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int ModifiedBy { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsNumberUpdated { get; set; }
        public bool isTransactionAllowed { get; set; }
        public int? CraftID { get; set; }
        public string CraftName { get; set; }
        public string Resolution { get; set; }
        public int LastInsertedID { get; set; }
        public string UpdatedNumber { get; set; }
        public bool IsReplaceAsset { get; set; }
        public ReplaceAssetCloneVM ReplaceAssetClone { get; set; }
        public string OldEntity { get; set; }

        public bool ReopenSR { get; set; }

        public int? RoleID { get; set; }
        public string RoleName { get; set; }
        public bool? BusinessImpact { get; set; }
        public int? BILevel { get; set; }
        public string BILevelValue { get; set; }
        public int? SafetyImpact { get; set; }
        public string SafetyImpactValue { get; set; }

        /// <summary>
        /// Sum over a nullable selector ignores nulls and returns 0 for an empty list, so .Value
        /// does not fail on empty input. A null collection makes Sum throw. Example: costs 12.5,
        /// null and 3.254 sum to 15.754, which rounds to 15.75.
        /// </summary>
        public double GetAssetTotalCost()
		{
            return Math.Round(WorkOrderAssets.Sum(x => x.Cost).Value, 2);
		}

		/// <summary>
		/// Totals each material line's TotalCost (UnitCost and Units are not used here) and rounds
		/// to two decimals. Null totals count as nothing.
		/// </summary>
		public double GetPartTotalCost()
		{
            return Math.Round(WorkOrderMaterial.Sum(x => x.TotalCost).Value, 2);
		}

		/// <summary>
		/// Totals labor and equipment resource lines by TotalCost and rounds to two decimals. An
		/// empty list gives 0.
		/// </summary>
		public double GetRescTotalCost()
		{
            return Math.Round(WorkOrderResource.Sum(x => x.TotalCost).Value, 2);
		}

		/// <summary>
		/// Totals miscellaneous cost lines by MiscTotalCost. MiscUnits and MiscUnitCost are not
		/// multiplied here, so the stored total must already be set.
		/// </summary>
		public double GetMiscTotalCost()
		{
            return Math.Round(WorkOrderMiscCost.Sum(x => x.MiscTotalCost).Value, 2);
		}

		/// <summary>
		/// Task cost total, rounded to two decimals. WOTotalCost does not call this, so task costs
		/// stay out of the order total.
		/// </summary>
		public double GetTaskTotalCost()
		{	
            return Math.Round(WorkOrderTask.Sum(x => x.Cost).Value, 2);
		}

        /// <summary>
        /// Agreement cost total. WOTotalCost calls this only after checking WorkOrderAgreements for
        /// null. A direct call on a null collection throws.
        /// </summary>
        public double GetAgreementTotalCost()
        {
            return Math.Round(WorkOrderAgreements.Sum(x => x.TotalCost).Value, 2);
        }

		/// <summary>
		/// Adds the rounded resource, part and misc totals, plus agreements when that collection is
		/// set. Asset and task costs are not part of this figure. Each part is rounded before
		/// adding and the sum is not rounded again. Example: resources 100.456 becomes 100.46,
		/// parts 20.1 and misc 0 give 120.56.
		/// </summary>
		public double WOTotalCost()
		{
			double rt = 0;
			rt = this.GetRescTotalCost();
			rt += this.GetPartTotalCost();
			rt += this.GetMiscTotalCost();
            // Only the agreement collection is null-checked. The other three getters still throw
            // if their collections were replaced with null.
            if (WorkOrderAgreements != null)
            {
                rt += this.GetAgreementTotalCost();
            }
            return rt;
		}
		/// <summary>
		///  Function to get the workorder for update it returns the single object of type workorderVM
		/// </summary>
		/// <param name="editVM">Parameter of type workorderbasicInfoVM</param>
		/// <returns>object</returns> 
        public WorkOrderVM UpdateWO(WorkOrderBasicInfoVM editVM)
		{

			// Mutates this instance in place and returns it. ID, WOID, DomainID, AddressID, the
			// custom fields and every child collection are not copied, so they keep their current
			// values.
			this.Requester = editVM.Requester;
			this.RequestedBy = editVM.RequestedBy;
			this.WOPriority = editVM.WOPriority;
			this.WOPriorityValue = editVM.WOPriority;
			this.WOStatus = editVM.WOStatus;
			this.WOStatusValue = editVM.WOStatus;
            // An empty or null string clears the date. Any other text is parsed with the invariant
            // culture, so the format does not depend on the server locale. Text that cannot be
            // parsed throws a FormatException, and fields assigned earlier in this method are
            // already changed when that happens.
            this.WODate = (editVM.WODate != "" && editVM.WODate != null ? (DateTime?)Convert.ToDateTime(editVM.WODate, System.Globalization.CultureInfo.InvariantCulture) : null);
			this.ParentDivisionID = editVM.ParentDivisionID;
			this.ParentDivision = editVM.ParentDivision;
			this.DivisionID = editVM.DivisionID;
			this.Division = editVM.Division;
			this.WOTypeID = editVM.WOTypeID;
			this.WOType = editVM.WOType;
			this.LeadWorker = editVM.LeadWorker;
			this.LeadWorkerID = editVM.LeadWorkerID;
            this.RoleID = editVM.RoleID;
            this.RoleName = editVM.RoleName;
			this.WONumber = editVM.WONumber;
			this.SupervisorID = editVM.SupervisorID;
			this.Supervisor = editVM.Supervisor;
			this.MainTaskID = editVM.MainTaskID;
			this.MainTask = editVM.MainTask;
			this.CrewID = editVM.CrewID;
			this.Crew = editVM.Crew;
			this.CauseID = editVM.CauseID;
			this.Cause = editVM.Cause;

			this.ProjectID = editVM.ProjectID;
			this.Project = editVM.Project;
			this.Downtime = editVM.Downtime;
			this.ShutDown = editVM.ShutDown;
			this.Lockout = editVM.Lockout;
			this.InterruptService = editVM.InterruptService;
			this.Safety = editVM.Safety;
			// Start and end dates are parsed on their own, with the same empty-means-null rule. No
			// check compares the end date with the start date.
			this.WOStartDate = (editVM.WOStartDate != "" && editVM.WOStartDate != null ? (DateTime?)Convert.ToDateTime(editVM.WOStartDate, System.Globalization.CultureInfo.InvariantCulture) : null);
			this.WOEndDate = (editVM.WOEndDate != "" && editVM.WOEndDate != null ? (DateTime?)Convert.ToDateTime(editVM.WOEndDate, System.Globalization.CultureInfo.InvariantCulture) : null);
			this.Comments = editVM.Comments;
			this.WODescription = editVM.WODescription;
			this.Location = editVM.Location;
			// Falls back to a new AddressVM so later code can read Address members without a null
			// check.
			this.Address = editVM.Address == null ? new AddressVM() : editVM.Address ;
			this.CraftID = editVM.CraftID;
			this.CraftName = editVM.CraftName;
			this.ResolutionID = editVM.ResolutionID;
			this.Resolution = editVM.Resolution;
            this.ReopenSR = editVM.ReopenSR;
            this.BusinessImpact = editVM.BusinessImpact;
            this.BILevel = editVM.BILevel;
            this.BILevelValue = editVM.BILevelValue;
            this.SafetyImpact = editVM.SafetyImpact;
            this.SafetyImpactValue = editVM.SafetyImpactValue;
            return this;
		}

        /// <summary>
        /// Shallow copy: value fields and strings are independent, but the child collections,
        /// Address and other object members are the same references in both copies. Adding an asset
        /// to the clone's WorkOrderAssets also changes the original.
        /// </summary>
        public WorkOrderVM Clone()
        {
            return (WorkOrderVM)this.MemberwiseClone();
        }

	}

    #endregion

	#region WorkOrderAssetVM

	/// <summary>
	/// One asset attached to a work order, with its cost, completion state, meter reading and the
	/// costs linked to it.
	/// </summary>
	public class WorkOrderAssetVM
	{
        /// <summary>
        /// Creates the lists and the meter reading. LastReading and Address are not created, so
        /// readers see null until they are set.
        /// </summary>
        public WorkOrderAssetVM()
		{
			CustomFields = new List<CustomFieldVM>();
            MeterReading = new WorkOrderMReadingVM();
			AttachedCost = new List<WorkOrderAttachCostVM>();
		}

		public int WOID { get; set; }
		public int WOAssetID { get; set; }
		public int AssetID { get; set; }
		public string AssetNumber { get; set; }
		public string AssetName { get; set; }
		public string AMClass { get; set; }
		public string AMCategory { get; set; }
		public string Department { get; set; }
        public bool? UnderWarranty { get; set; }
		/// <summary>
		/// Nullable so an asset without a cost is skipped in GetAssetTotalCost instead of counting
		/// as zero.
		/// </summary>
		public double? Cost { get; set; }
		public DateTime? CompletionDate { get; set; }
		public bool? IsComplete { get; set; }
		public string Comments { get; set; }
		public int? SortOrder { get; set; }		
		public List<CustomFieldVM> CustomFields { get; set; }	
        public DateTime? InstallDate { get; set; }	
		public WorkOrderMReadingVM MeterReading { get; set; }
		public List<WorkOrderAttachCostVM> AttachedCost { get; set; }
        public List<AssetReadingVM> LastReading { get; set; }
        public int? InspectionId {get;set;}
        public int? AssessmentId {get;set;}
        public int ImageId { get; set; }
        public double? ShapeFileId { get; set; }
        public string UniqueValue { get; set; }
        public AddressVM Address { get; set; }

        /// <summary>
        /// Shallow copy. CustomFields, MeterReading, AttachedCost, LastReading and Address stay
        /// shared with the original.
        /// </summary>
        public WorkOrderAssetVM Clone()
        {
            return (WorkOrderAssetVM)this.MemberwiseClone();
        }
	}

	#endregion

	#region WorkOrderAttachCostVM

	/// <summary>
	/// A cost row linked to a work order, with a type code that has a default.
	/// </summary>
	public class WorkOrderAttachCostVM
	{
		#region fields
		/// <summary>
		/// Backing store for Type. Null or empty here means the getter returns its default.
		/// </summary>
		private string _type;
        #endregion
		public WorkOrderAttachCostVM()
		{
		}

		public int LinkWOCostID { get; set; }
		public string WOResourceID { get; set; }
		public int ResourceID { get; set; }
		public string ResourceName { get; set; }
		public double? Units { get; set; }
        /// <summary>
        /// Decimal here, while the other cost models in this file use double.
        /// </summary>
        public decimal? TotalCost { get; set; }
        public DateTime? ResourceDate { get; set; }
		public string ResourceType { get; set; }	
		/// <summary>
		/// The getter returns the stored code unless it is null or empty, in which case it returns
		/// "A". Setting "" or null therefore reads back as "A", and the property never yields null.
		/// </summary>
		public string Type 
		{
			get
			{
				if(!string.IsNullOrEmpty(_type))
				{
					return _type;
				}
				return "A";
			}
			set
			{
				_type = value;
			}
		}
        public bool IsSelected { get; set; }
        public int WOID { get; set; }
	}


	#endregion

	#region WorkOrderMReadingVM

	/// <summary>
	/// Meter reading captured against a work-order asset.
	/// </summary>
	public class WorkOrderMReadingVM
	{	
		public WorkOrderMReadingVM()
		{
		}

		public string MeterType { get; set; }
		/// <summary>
		/// Not nullable, so an unset reading carries DateTime.MinValue and Reading carries 0.
		/// </summary>
		public DateTime Date { get; set; }
		public double Reading { get; set; }
		public string Comments { get; set; }
	}

	#endregion

    #region WorkOrderResourceVM

	/// <summary>
	/// Labor or equipment line charged to a work order. TotalCost is what GetRescTotalCost sums.
	/// </summary>
	public class WorkOrderResourceVM
	{
        public WorkOrderResourceVM()
		{
		}

		public int WOID { get; set; }
        public int WOResourceID { get; set; }
		public string ResourceType { get; set; }
		public int? ResourceID { get; set; }
		public string ResourceName { get; set; }
		public double? Units { get; set; }
        public string PayType { get; set; }
        public double? OriginalEstimatedUnits { get; set; }
        public double? EstimatedUnits { get; set; }
		public double? UnitCost { get; set; }
		/// <summary>
		/// Stored total, not computed from UnitCost and Units in this class. Null counts as nothing
		/// in the order total.
		/// </summary>
		public double? TotalCost { get; set; }
		public DateTime? ResourceDate { get; set; }
        public string AssetName { get; set; }
        public int? AssetID { get; set; }
		public string Comments { get; set; }
		public int? ResourceRoleID { get; set; }
		public string ResourceRole { get; set; }
		public bool IsRole { get; set; }
		public int? TripID { get; set; }
		public string TripName { get; set; }
		public bool IsSubmitted { get; set; }	

        /// <summary>
        /// Every member is a value type or a string, so this shallow copy shares nothing that can
        /// change.
        /// </summary>
        public WorkOrderResourceVM Clone()
        {
            return (WorkOrderResourceVM)this.MemberwiseClone();
        }
	}

	#endregion

	#region MaterialResourceVM

	/// <summary>
	/// Part or material line for a work order, with warehouse location, quantities, cost and issue
	/// and requisition links.
	/// </summary>
	public class MaterialResourceVM
    {
		public bool DeleteWithSerialNumbers { get; set; }
        public int WOResourceID { get; set; }
        public int PMResourceID { get; set; }
        public int SRResourceID { get; set; }
		public int WOID { get; set; }
        public int PMID { get; set; }
		public string ResourceType { get; set; }
		public int ResourceID { get; set; }
		public int LocationID { get; set; }
		public int WarehouseID { get; set; }
		public int? AssetID { get; set; }
        public int PartsDetailID { get; set; }
        public double? OriginalEstimatedUnits { get; set; }
        public double? EstimatedUnits { get; set; }
		public double? Units { get; set; }
		public double? UnitCost { get; set; }
		/// <summary>
		/// The field GetPartTotalCost sums. Nulls are skipped.
		/// </summary>
		public double? TotalCost { get; set; }
		public DateTime? ResourceDate { get; set; }
		public string Comments { get; set; }
		public string ResourceName { get; set; }
		public string WarehouseName { get; set; }
		public string LocationName { get; set; }
		/// <summary>
		/// Non-nullable quantities and costs default to 0 when unset, so 0 cannot be told apart
		/// from "not provided".
		/// </summary>
		public double AvailableQty { get; set; }
		public string UOM { get; set; }
		public string UOMSale { get; set; }
		public string AssetName { get; set; }
		public string PartNumber { get; set; }
		public string PartName { get; set; }
		public string CostMethod { get; set; }
		public double? AvgCost { get; set; }
        public double QuantityUsed { get; set; }
        public double QuantityReturned { get; set; }
        public bool? IsSubmitted { get; set; }
        public string PayType { get; set; }
        public double PartCost { get; set; }
        public DateTime PriceUpdated { get; set; }
        public int Deliverydays { get; set; }
        public bool CollectPartDetail { get; set; }
        public int? PartIssueID { get; set; }
        public bool IsKit { get; set; }
        public bool IsKitPart { get; set; }
        public double ReturnedUnits { get; set; }
        /// <summary>
        /// Not created by the constructor, so it is null until assigned.
        /// </summary>
        public ICollection<PartIssueDetailVM>PartsIssueDetail{ get; set; }
        public int? PartRequisitionID { get; set; }
        public int NSPartID { get; set; }
        public string NSPartName { get; set; }
        public string NSPartNumber { get; set; }
        public string AccountNumber { get; set; }
        public bool CanDeleteNSPart { get; set; }
        public bool IsNonStockPart { get; set; }
        public int? VendorID { get; set; }
        public int? VendorSiteID { get; set; }
        public AgreementDetailItemType? ItemType { get; set; }
        public string MainAccountNumber { get; set; }
        public MaterialResourceVM()
		{
		}
	}

    #endregion

    #region LinkedWorkOrderVM

	/// <summary>
	/// Summary of a linked work order held in WorkOrderVM.HierarchicalWorkOrders.
	/// </summary>
	public class LinkedWorkOrderVM
	{
		public LinkedWorkOrderVM()
		{
		}

		public string AssetName { get; set; }
		public int TotalAssets { get; set; }
		public string WONumber { get; set; }
		public int WOID { get; set; }
		public string MainTask { get; set; }
		public int?  MainTaskID {get;set;}
	}

	#endregion

    #region WorkOrderTaskVM

	/// <summary>
	/// Task line of a work order. Cost feeds GetTaskTotalCost.
	/// </summary>
	public class WorkOrderTaskVM
	{
        public WorkOrderTaskVM()
		{
		}

        public int WOID { get; set; }
        public int WOTaskID { get; set; }
        public int TaskID { get; set; }
        public DateTime? TaskStartDate { get; set; }
        public DateTime? TaskEndDate { get; set; }
		public bool? IsComplete { get; set; }
        public DateTime? CompletionDate { get; set; }
        public double? Cost { get; set; }
		public string TaskName { get; set; }	
        public string Description { get; set; }

        /// <summary>
        /// All members are values or strings, so the copy is independent of the original.
        /// </summary>
        public WorkOrderTaskVM Clone()
        {
            return (WorkOrderTaskVM)this.MemberwiseClone();
        }
	}

	#endregion

    #region MiscCostVM

	/// <summary>
	/// Miscellaneous cost line. Only MiscTotalCost is used by GetMiscTotalCost.
	/// </summary>
	public class MiscCostVM 
	{
        public MiscCostVM()
		{
		}

		public int EntityID { get; set; }
		public int MiscCostID { get; set; }
		public string Description { get; set; }
		public DateTime? PurchaseDate { get; set; }
		public int? AssetID { get; set; }
		public string AssetName { get; set; }
		public string Comments { get; set; }
		public double? MiscUnitCost { get; set; }
		public double? MiscUnits { get; set; }
		public double? MiscTotalCost { get; set; }

        /// <summary>
        /// All members are values or strings, so the copy is independent of the original.
        /// </summary>
        public MiscCostVM Clone()
        {
            return (MiscCostVM)this.MemberwiseClone();
        }
	}

	#endregion

	#region AddTimeVM

	/// <summary>
	/// Input for recording actual time against a work order for one resource and pay type.
	/// </summary>
	public class AddTimeVM
	{
        public AddTimeVM()
		{
		}

		public int WOID { get; set; }
        public int? ResourceID { get; set; }
        public bool IsMyCrew { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime ResourceDate { get; set; }
		public string PayType { get; set; }
		public double ActualUnits { get; set; }		
	}

	#endregion

    #region LinkedWOListVM

	/// <summary>
	/// Row model for a list of work orders that can be selected for linking, with status and
	/// priority display values.
	/// </summary>
	public class LinkedWOListVM
	{	
		public LinkedWOListVM()
		{
		}

        public int WOID { get; set; }
        public string WONumber { get; set; }
		public bool IsSelected { get; set; } 
		public string Department { get; set; }
		public string Requester { get; set; }
		public string Priority { get; set; }
		public string PriorityColor { get; set; }
		public string Status { get; set; }
		public string StatusText { get; set; }
		public string StatusColor { get; set; }
		public int? ParentWOID { get; set; }
		public DateTime? WODate { get; set; }
		public DateTime? WOStartDate { get; set; }
		public DateTime? WOEndDate { get; set; }
		public string WOType { get; set; }
		public string MainTask { get; set; }
		public WorkOrderAssetVM WOIncompleteAsset { get; set; }
		public int DaysOpen { get; set; }
	}

	#endregion

    #region WorkOrderSRVM

	/// <summary>
	/// Service request summary attached to WorkOrderVM.ServiceRequest.
	/// </summary>
	public class WorkOrderSRVM
	{
		public WorkOrderSRVM()
		{
		}
		
        public int SRID {get;set;}
        public string SRNumber {get;set;}
        public string SRDescription {get;set;}
        public int? SRTypeID {get;set;}
        public string SRType { get; set; }
        public int? DepartmentID {get;set;}
        public string Department{get;set;}
        public string SRStatus{get;set;}        
        public string SRStatusColor {get;set;}
	}

	#endregion

	#region WorkOrderCheckListVM

	/// <summary>
	/// Checklist item on a work order, with two nullable check flags and a sort position.
	/// </summary>
	public class WorkOrderCheckListVM
	{
		public WorkOrderCheckListVM()
		{
		}

        public int WOCheckListID { get; set; }
		public int WOID { get; set; }
		public string CheckListText { get; set; }
		public string CheckListDesc { get; set; }
		public bool? CheckListCheck1 { get; set; }
		public bool? CheckListCheck2 { get; set; }
        public int? SortOrder { get; set; }

        /// <summary>
        /// All members are values or strings, so the copy shares no state with the original.
        /// </summary>
        public WorkOrderCheckListVM Clone()
        {
            return (WorkOrderCheckListVM)this.MemberwiseClone();
        }
	}

	#endregion

    #region WorkOrderBasicInfoVM

	/// <summary>
	/// Form model for editing a work order's header, read by WorkOrderVM.UpdateWO.
	/// </summary>
	public class WorkOrderBasicInfoVM
	{
        public WorkOrderBasicInfoVM()
		{
		}

        public int ID { get; set; }
        public int WOID { get; set; }
        public string WONumber { get; set; }
        public int? RequestedBy { get; set; }
        public string Requester { get; set; }
        public string WOPriority { get; set; }
        public string WOStatus { get; set; }
		public bool ReopenSR { get; set; }
        /// <summary>
        /// Kept as text. UpdateWO treats null or "" as no date and parses anything else with the
        /// invariant culture.
        /// </summary>
        public string WODate { get; set; }
		public int? ParentDivisionID { get; set; }		
		public string ParentDivision { get; set; }	
		public int? DivisionID { get; set; }
		public string Division { get; set; }	
        public int? WOTypeID { get; set; }
        public string WOType { get; set; }
        public int? LeadWorkerID { get; set; }
        public int? SupervisorID { get; set; }
        public string Supervisor { get; set; }
        public string LeadWorker { get; set; }
        public int? AddressID { get; set; }
        public AddressVM Address { get; set; }
        public int? MainTaskID { get; set; }
        public string MainTask { get; set; }
        public int? CrewID { get; set; }
        public string Crew { get; set; }
        public int? CauseID { get; set; }
        public string Cause { get; set; }
        public int? ProjectID { get; set; }
        public string Project { get; set; }
        public double? Downtime { get; set; }
        public bool? ShutDown { get; set; }
        public bool? Lockout { get; set; }
        public bool? InterruptService { get; set; }
        public bool? Safety { get; set; }
        public string WOStartDate { get; set; }
        public string WOEndDate { get; set; }
        public string Comments { get; set; }
        public string WODescription { get; set; }
        /// <summary>
        /// Present on the form but not copied by UpdateWO. The same holds for ID, WOID and
        /// AddressID.
        /// </summary>
        public int DomainID { get; set; }
        public string Location { get; set; }
        public int? CraftID { get; set; }
        public string CraftName { get; set; }
        public int? ResolutionID { get; set; }
        public string Resolution { get; set; }
        public int? RoleID { get; set; }
        public string RoleName { get; set; }
        public bool? BusinessImpact { get; set; }
        public int? BILevel { get; set; }
        public string BILevelValue { get; set; }
        public int? SafetyImpact { get; set; }
        public string SafetyImpactValue { get; set; }
	}

	#endregion

    #region CompleteAllChecklistVM

    /// <summary>
    /// Flags for applying one action to all checklist items of a work order. The bools default to
    /// false when unset.
    /// </summary>
    public class CompleteAllChecklistVM
    {
        public CompleteAllChecklistVM()
        {
        }

        public int WOID { get; set; }
        public bool CheckListCheck1 { get; set; }
        public bool CheckListCheck2 { get; set; }
        public bool PassAll { get; set; }
        public bool CompleteAll { get; set; }
    }

    #endregion

    #region WOQuickPickVM

    /// <summary>
    /// Saved quick-pick filter for work orders: a name, the preference values it applies and a list
    /// of invalid field names.
    /// </summary>
    public class WOQuickPickVM
    {
        /// <summary>
        /// FilterName starts as an empty string, and PreferenceData and InvalidFields are created,
        /// so callers can read them or add to them without null checks.
        /// </summary>
        public WOQuickPickVM()
        {
            FilterName = string.Empty;
            PreferenceData = new WOPreferenceData();
            InvalidFields = new List<string>();
        }
        /// <summary>
        /// Gets or sets the ID of the WO Quick Pick
        /// </summary>
        public int QuickPickPreferenceID { get; set; }
        public string FilterName { get; set; }
        /// <summary>
        /// Gets or sets the configuration of the WO Quick Pick
        /// </summary>
        public WOPreferenceData PreferenceData { get; set; }
        /// <summary>
        /// Starts empty. Callers add field names to it.
        /// </summary>
        public List<string> InvalidFields { get; set; }
        public bool IsSelected { get; set; }
    }

    #endregion

    #region WOPreferenceData

    /// <summary>
    /// Default values a quick pick applies to a work order. Null members carry no value.
    /// </summary>
    public class WOPreferenceData
    {
        public int? DepartmentID { get; set; }
        public int? WOTypeID { get; set; }
        public int? MainTaskID { get; set; }
        public string WOPriority { get; set; }
        public DateTime? WOStartDate { get; set; }
        public DateTime? WOEndDate { get; set; }
        public double? WOHours { get; set; }
        public int? CrewID { get; set; }
        /// <summary>
        /// Integers here, unlike WorkOrderVM, where Supervisor and LeadWorker are strings and the
        /// integers are SupervisorID and LeadWorkerID.
        /// </summary>
        public int? Supervisor { get; set; }
        public int? LeadWorker { get; set; }
    }

    #endregion
}
