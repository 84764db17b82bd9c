/*
 * Maps a linked service request row to a list view model through a static delegate, creating a new
 * object on each call.
 */
using System;
using WelveVo.Models.ServiceRequest;

namespace WelveVo.Mappers
{
    public static class ServiceRequestMapper
    {
        /// <summary>
        /// SRStatus fills both Status and StatusText, and SRPriority fills both Priority and
        /// PriorityText. SRDescription becomes Description and SRServiceRequestType becomes SRType.
        /// Any target member not listed keeps its default.
        /// </summary>
        public static Func<LinkedSRListVM, ServiceRequestListVM> Map_LinkedSRListVM_ServiceRequestVM
            = s => new ServiceRequestListVM
            {
                SRID = s.SRID,
                SRDate = s.SRDate,
                Description = s.SRDescription,
                SRNumber = s.SRNumber,
                Department = s.Department,
                Division = s.Division,
                Status = s.SRStatus,
                StatusText = s.SRStatus,
                StatusColor = s.SRStatusColor,
                SRType = s.SRServiceRequestType,
                Priority = s.SRPriority,
                PriorityText = s.SRPriority,
                PriorityColor = s.SRPriorityColor,
                CustomerName = s.CustomerName,
                IncidentAddress = s.IncidentAddress,
                LeadWorker = s.LeadWorker,
                Supervisor = s.Supervisor
            };
    }
}
