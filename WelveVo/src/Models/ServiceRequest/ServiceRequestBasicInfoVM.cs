/*
 * Holds the editable basic fields of a service request, with its dates kept as strings;
 * ServiceRequestVM.UpdateSR copies these onto a full request.
 */
namespace WelveVo.Models.ServiceRequest
{
    using WelveVo.Models.Common;

    public class ServiceRequestBasicInfoVM
    {
        public ServiceRequestBasicInfoVM() { }
        public int ID { get; set; }
        public int SRID { get; set; }
        public string SRNumber { get; set; }
        public int? InitiatedBy { get; set; }
        public string InitiatedByEmployee { get; set; }
        public string SRPriority { get; set; }
        public string SRStatus { get; set; }
        /// <summary>
        /// SRDate, StartDate and CompletionDate must be empty, null or match "MM/dd/yyyy h:mm tt",
        /// or UpdateSR throws FormatException when parsing them.
        /// </summary>
        public string SRDate { get; set; }
        public string StartDate { get; set; }
        public string CompletionDate { get; set; }
        public int? ParentDivisionID { get; set; }
        public string ParentDivision { get; set; }
        public int? DivisionID { get; set; }
        public string Division { get; set; }
        public int? SRTypeID { get; set; }
        public string SRType { get; set; }
        public string SRDescription { get; set; }
        public int? AssignedTo { get; set; }
        public string AssignedToEmployee { get; set; }
        public int? CompletedBy { get; set; }
        public string CompletedByEmployee { get; set; }
        public bool? IsInternal { get; set; }
        public int? IncidentAddressID { get; set; }
        /// <summary>
        /// UpdateSR replaces a null address with a new empty AddressVM.
        /// </summary>
        public AddressVM IncidentAddress { get; set; }
        public int DomainID { get; set; }
        public int? ProjectID { get; set; }
        public string Project { get; set; }
        /// <summary>
        /// UpdateSR wraps this in a one-item list, even when it is null.
        /// </summary>
        public SRCustomerVM srCustomer { get; set; }
    }
}
