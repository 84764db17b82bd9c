/*
 * Data holders for agreements and their detail lines, for item requisitions raised against
 * agreements, and for a generic response wrapper. The classes carry no logic beyond their
 * constructors and one default value. AgreementVM and AGItemRequisitionVM create their collections
 * on construction, so callers can add items without null checks, while ResponseVM leaves its list
 * unset. Detail rows point back to their parent through AgreementID or AGItemRequisitionID.
 */
using WelveVo.Models.Common;
using System;
using System.Collections.Generic;

namespace WelveVo.Models.Agreement
{
	#region AgreementVM
	
	/// <summary>
	/// One line of an agreement, linked to its parent through AgreementID.
	/// </summary>
	public class AgreementDetailVM
    {
        public int AgreementDetailID { get; set; }

        public int AgreementID { get; set; }

        /// <summary>
        /// Required here, while the requisition detail line holds a nullable ItemType.
        /// </summary>
        public AgreementDetailItemType ItemType { get; set; }

        public string Type { get; set; }

        public string ItemDescription { get; set; }
        
        public string AgreementDetailStatus { get; set; }
        
		public DateTime? ExpirationDate { get; set; }
        
        public string AdditionalInfo { get; set; }     
        
        public string UOM { get; set; }
       
        public double Price { get; set; }
        
        public string AccountNumber { get; set; }
        
        public int? ClassID { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// Starts at 1 rather than 0 when a line is created without setting it.
        /// </summary>
        public double RequestedAmount { get; set; } = 1;
    }
    
    public class AgreementVM
    {
        /// <summary>
        /// AgreementDetails begins as an empty list; an object initializer that sets it replaces
        /// this list.
        /// </summary>
        public AgreementVM()
        {
            AgreementDetails = new List<AgreementDetailVM>();
        }

        public int AgreementID { get; set; }

        public string AgreementNumber { get; set; }
        
        public AgreementType AgreementType { get; set; }
        
        public string AgreementTypeString { get; set; }

        public int? InitiatedBy { get; set; }

        public string Initiater { get; set; }

        public int? RequestedBy { get; set; }

        public string Requester { get; set; }

        public int? VendorID { get; set; }

        public string Vendor { get; set; }

        public int? VendorSiteID { get; set; }

        public string VendorSiteNumber { get; set; }

        public double AgreementAmount { get; set; }

        public double AgreementBalance { get; set; }

        public DateTime? AgreementStartDate { get; set; }

        public DateTime? AgreementEndDate { get; set; }

        public string AccountNumber { get; set; }
        
        public List<AgreementDetailVM> AgreementDetails { get; set; }

        public string ParentDivision { get; set; }

        public string Division { get; set; }

        public string Description { get; set; }

        public string AgreementStatus { get; set; }
        
        public bool IsContractor { get; set; }
    }

	#endregion

	#region AGItemRequisitionVM

	/// <summary>
	/// A requisition header whose detail lines each refer to an agreement through AgreementID and
	/// AgreementNumber.
	/// </summary>
	public class AGItemRequisitionVM
    {
        /// <summary>
        /// Both collections start empty, and because they are typed as ICollection, any collection
        /// type can be assigned in their place.
        /// </summary>
        public AGItemRequisitionVM()
        {
            AGItemRequisitionDetails = new List<AGItemRequisitionDetailVM>();
            CustomFields = new List<CustomFieldVM>();
        }

        public int AGItemRequisitionID { get; set; }

        public string AGItemRequisitionNumber { get; set; }

        public int EmployeeID { get; set; }

        public string EmployeeName { get; set; }

        public int? DepartmentID { get; set; }

        public string Status { get; set; }

        public string IRType { get; set; }       
        
        public int ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string Priority { get; set; }

        public DateTime DateNeeded { get; set; }

        public string AccountNumber { get; set; }

        /// <summary>
        /// Stored as given; nothing here sums it from the detail lines.
        /// </summary>
        public double TotalRequisitionCost { get; set; }

        public ICollection<AGItemRequisitionDetailVM> AGItemRequisitionDetails { get; set; }

        public ICollection<CustomFieldVM> CustomFields { get; set; }

        public int WOID { get; set; }

        public int? VendorID { get; set; }

        public int? VendorSiteID { get; set; }

        public bool CanAttachContractor { get; set; }

        public string ValidationMessage { get; set; }

    }
    
    /// <summary>
    /// One requested item, with the AgreementID and AgreementType of the agreement it draws on.
    /// </summary>
    public class AGItemRequisitionDetailVM
    {
        public int AGItemRequisitionDetailID { get; set; }

        public int AGItemRequisitionID { get; set; }

        public string AgreementNumber { get; set; }

        public AgreementType AgreementType { get; set; }

        /// <summary>
        /// Nullable, unlike the agreement line, so a requisition line may have no item type.
        /// </summary>
        public AgreementDetailItemType? ItemType { get; set; }

        public int AgreementID { get; set; }

        public string Description { get; set; }

        public double Quantity { get; set; }

        public double Cost { get; set; }

        public string UOM { get; set; }

        public int? ClassID { get; set; }

        public string ClassName { get; set; }

        public string AccountNumber { get; set; }

		public DateTime? DateNeeded { get; set; }
	}
	#endregion

	#region Generic ResponseVM
	
	/// <summary>
	/// ValidationMessages is null until assigned, and HasError is set on its own rather than being
	/// derived from that list.
	/// </summary>
	public class ResponseVM<T>
    {
        public List<string> ValidationMessages { get; set; }

        public bool HasError { get; set; }

        public T Response { get; set; }
    }
	
	#endregion
}
