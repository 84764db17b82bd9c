/*
 * Converts service requests between the screen view model, the stored DTO, list rows and
 * linked-request rows, and seeds a work order view model from a request. Each conversion is a
 * static Func delegate that builds a new object and keeps no state, so any of them can be called
 * alone. Only the DTO conversion embeds a serialized copy of the view model. List rows carry
 * display text and colors next to codes. The incident address is an AddressVM in the view model
 * but a string plus coordinates in list rows, and null checks guard the move between the two.
 */
using WelveVo.Entities;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using System;

namespace WelveVo.Mappers
{
    // ReSharper disable once InconsistentNaming
    public static class ServiceRequestMappers
    {

        /// <summary>
        /// DepartmentID prefers DivisionID and falls back to ParentDivisionID. For example,
        /// DivisionID null and ParentDivisionID 4 gives 4. ServiceRequest holds
        /// SerializationHelper's serialization of the whole view model next to the copied columns.
        /// </summary>
        public static Func<ServiceRequestVM, ServiceRequestDTO> Map_ServiceRequestVM_ServiceRequestDTO = (s) =>
        {
            return new ServiceRequestDTO
            {
                ID = s.ID,

                DepartmentID = s.DivisionID != null ? s.DivisionID : s.ParentDivisionID,
                DomainID = s.DomainID,
                IncidentAddressID = s.IncidentAddressID,
                SRDate = s.SRDate,
                SRID = s.SRID,
                SRNumber = s.SRNumber,
                SRPriority = s.SRPriority,
                SRStatus = s.SRStatus,
                SRTypeID = s.SRTypeID,
                StatusChangeDate = s.StatusChangeDate,
                SRStatusInitial = s.SRStatusInitial,
                WOID = s.WOID,
                AssignedTo = s.AssignedTo,
                InitiatedBy = s.InitiatedBy,
                CompletedBy = s.CompletedBy,
                ServiceRequest = SerializationHelper.Serialize(s),
            };
        };

        /// <summary>
        /// A missing incident address gives empty address text and null coordinates. A present
        /// address with null Address text passes that null through. Latitude goes to XCoordinate
        /// and Longitude to YCoordinate; Map_ServiceRequestLisVM_ServiceRequestVM reverses the same
        /// pairing. AssignedToEmployee is shown as Supervisor, CompletedByEmployee as LeadWorker,
        /// and ParentDivision as Department.
        /// </summary>
        public static Func<ServiceRequestVM, ServiceRequestListVM> Map_ServiceRequestVM_ServiceRequestLisVM = (s) =>
        {
            return new ServiceRequestListVM
            {
                SRID = s.SRID,
                SRNumber = s.SRNumber,
                Priority = s.SRPriority,
                PriorityText = s.SRPriorityValue,
                PriorityColor = s.SRPriorityColor,
                Status = s.SRStatus,
                StatusText = s.SRStatusValue,
                SRDate = s.SRDate,
                StatusColor = s.SRStatusColor,
                Supervisor = s.AssignedToEmployee,
                LeadWorker = s.CompletedByEmployee,
                Department = s.ParentDivision,
                Description = s.SRDescription,
                SRType = s.SRType,
                Division = s.Division,
                IncidentAddress = s.IncidentAddress != null ? s.IncidentAddress.Address : string.Empty,
                XCoordinate = s.IncidentAddress == null ? null : s.IncidentAddress.Latitude,
                YCoordinate = s.IncidentAddress == null ? null : s.IncidentAddress.Longitude,
                StatusInitial = s.SRStatusInitial
            };
        };


        /// <summary>
        /// An AddressVM is rebuilt only when the IncidentAddress string is not null. An empty
        /// string still yields one, and whitespace-only text becomes "" (so "  " gives Address "").
        /// Only display fields and codes come back; DivisionID, ParentDivisionID and the other IDs
        /// stay unset.
        /// </summary>
        public static Func<ServiceRequestListVM, ServiceRequestVM> Map_ServiceRequestLisVM_ServiceRequestVM = (s) =>
        {
            return new ServiceRequestVM
            {
                SRID = s.SRID,
                SRNumber = s.SRNumber,
                SRPriority = s.Priority,
                SRPriorityValue = s.PriorityText,
                SRPriorityColor = s.PriorityColor,
                SRStatus = s.Status,
                SRStatusValue = s.StatusText,
                SRDate = s.SRDate,
                SRStatusColor = s.StatusColor,
                AssignedToEmployee = s.Supervisor,
                CompletedByEmployee = s.LeadWorker,
                ParentDivision = s.Department,
                SRDescription = s.Description,
                SRType = s.SRType,
                Division = s.Division,
                IncidentAddress = s.IncidentAddress == null ? null : new AddressVM
                {
                    Latitude = s.XCoordinate,
                    Longitude = s.YCoordinate,
                    Address = !string.IsNullOrWhiteSpace(s.IncidentAddress) ? s.IncidentAddress : string.Empty
                },
                SRStatusInitial = s.StatusInitial
            };
        };

        /// <summary>
        /// Prefills a work order from a request. The initiator becomes the requester, AssignedTo
        /// becomes the supervisor, CompletedBy becomes the lead worker, and SRDescription becomes
        /// WODescription. Null Project, ParentDivision and Division become empty strings. IDs and
        /// the incident address are assigned as they are.
        /// </summary>
        public static Func<ServiceRequestVM, WorkOrderVM> Map_ServiceRequestVM_WorkOrderVM = (w) =>
        {
            return new WorkOrderVM
            {
                ProjectID = w.ProjectID,
                Project = w.Project == null ? string.Empty : w.Project,
                WONumber = w.WONumber,
                MainTask = w.TaskName,
                MainTaskID = w.TaskID,
                AddressID = w.IncidentAddressID,
                Address = w.IncidentAddress,
                RequestedBy = w.InitiatedBy,
                Requester = w.InitiatedByEmployee,
                SupervisorID = w.AssignedTo,
                Supervisor = w.AssignedToEmployee,
                LeadWorkerID = w.CompletedBy,
                LeadWorker = w.CompletedByEmployee,
                WODescription = w.SRDescription,
                ParentDivisionID = w.ParentDivisionID,
                ParentDivision = w.ParentDivision == null ? string.Empty : w.ParentDivision,
                DivisionID = w.DivisionID,
                Division = w.Division == null ? string.Empty : w.Division,
                DomainID = w.DomainID,

            };
        };

        /// <summary>
        /// Linked rows have one value each for status and priority. SRStatus therefore fills both
        /// Status and StatusText, and SRPriority fills both Priority and PriorityText.
        /// </summary>
        public static Func<LinkedSRListVM, ServiceRequestListVM> Map_LinkedSRListVM_ServiceRequestVM = (s) =>
        {
            return new ServiceRequestListVM
            {
                SRID = s.SRID,
                SRDate = s.SRDate,
                Description = s.SRDescription,
                SRNumber = s.SRNumber,
                Department = s.DepartmentName,
                StatusText = s.SRStatus,
                Status = s.SRStatus,
                StatusColor = s.SRStatusColor,
                SRType = s.SRServiceRequestType,
                PriorityText = s.SRPriority,
                Priority = s.SRPriority,
                PriorityColor = s.SRPriorityColor,
            };
        };
    }
}
