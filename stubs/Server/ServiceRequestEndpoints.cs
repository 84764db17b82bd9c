// Stand-in for the product's web API: service requests: create, edit, status, customers, resources. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    /// <summary>
    /// Maps HTTP endpoints that create, edit, delete and chain service requests and manage their
    /// customers and resource lines, all held in the in-memory Store, with requests looked up by id
    /// only within the session's DomainID. Create and update both run Derive, which fills status,
    /// priority, type, employee and department names, colours and initials from store.Lookups and
    /// copies the linked work order's fields through LinkedWorkOrder. After that they run Chain,
    /// which climbs ParentSRID to the root and then collects each level of children in SRID order,
    /// so every member gets the same HierarchicalServiceRequests list with the root first. The
    /// customer master list is rebuilt on each call from the customers attached to the domain's
    /// requests, plus the ones in the created list that the endpoint lambdas share for the life of
    /// the mapped app. The resource endpoints recompute SRResourceTotalCost from the remaining
    /// lines after each change, counting a missing TotalCost as zero.
    /// </summary>
    public static class ServiceRequestEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            ServiceRequestVM Find(HttpContext context, int id) =>
                store.ServiceRequests.FirstOrDefault(s => s.SRID == id && s.DomainID == Session.Of(context).DomainID);
            IResult Missing(int id) => Fail("Service request " + id + " not found.", 404);

            // GetNextNumber: the number after the highest "SR-n" of the store.
            app.MapGet("/api/mobile/serviceRequests/nextNumber", () => Json(NextNumber("SR-", store.ServiceRequests.Select(s => s.SRNumber))));

            // CreateServiceRequest: the next id (also as LastInsertedID, for the offline queue) and the next number when the
            // one sent is taken, kept in the session's domain.
            app.MapPost("/api/mobile/serviceRequests", async (HttpContext context) =>
            {
                var session = Session.Of(context);
                var sr = await Body<ServiceRequestVM>(context.Request);
                sr.SRID = NextId(store.ServiceRequests.Select(s => s.SRID));
                sr.LastInsertedID = sr.SRID;
                sr.DomainID = session.DomainID;
                if (string.IsNullOrWhiteSpace(sr.SRNumber) || store.ServiceRequests.Any(s => s.SRNumber == sr.SRNumber))
                {
                    sr.SRNumber = NextNumber("SR-", store.ServiceRequests.Select(s => s.SRNumber)).NextID;
                    sr.IsNumberUpdated = true;
                    sr.UpdatedNumber = sr.SRNumber;
                }
                sr.SRDate = sr.SRDate ?? DateTime.Now;
                sr.SRStatus = string.IsNullOrEmpty(sr.SRStatus) ? "New" : sr.SRStatus;
                sr.StatusChangeDate = DateTime.Now;
                sr.IncidentAddress = sr.IncidentAddress ?? new AddressVM();
                if (sr.IncidentAddress.AddressID == 0)
                    sr.IncidentAddress.AddressID = NextAddressId(store);
                sr.IncidentAddressID = sr.IncidentAddress.AddressID;
                sr.SRCustomer = new List<SRCustomerVM>();
                sr.SRResource = new List<ServiceRequestResourceVM>();
                sr.SRComments = new List<CommentsVM>();
                sr.CustomFields = sr.CustomFields ?? new List<CustomFieldVM>();
                foreach (var data in sr.CustomFields.SelectMany(f => f.CustomFieldData))
                {
                    data.RecordID = sr.SRID;
                    data.DomainID = sr.DomainID;
                }
                Derive(store, session, sr);
                store.ServiceRequests.Add(sr);
                Chain(store, sr);
                return Json(sr);
            });

            // UpdateServiceRequest: the header, status and custom fields sent; customers, resources,
            // comments, the chain and the work-order link stay as the store keeps them.
            app.MapPut("/api/mobile/serviceRequests", async (HttpContext context) =>
            {
                var sr = await Body<ServiceRequestVM>(context.Request);
                var old = Find(context, sr.SRID);
                if (old == null) return Missing(sr.SRID);
                var oldEntity = JsonConvert.SerializeObject(old);
                if (old.SRStatus != sr.SRStatus)
                {
                    sr.StatusChangeDate = DateTime.Now;
                    sr.CompletionDate = sr.SRStatus == "Close" ? sr.CompletionDate ?? DateTime.Now : sr.SRStatus == "Open" ? null : sr.CompletionDate;
                }
                sr.DomainID = old.DomainID;
                sr.SRCustomer = old.SRCustomer;
                sr.SRResource = old.SRResource;
                sr.SRResourceTotalCost = old.SRResourceTotalCost;
                sr.SRMiscCost = old.SRMiscCost;
                sr.SRComments = old.SRComments;
                sr.HierarchicalServiceRequests = old.HierarchicalServiceRequests;
                sr.ParentSRID = old.ParentSRID;
                sr.WOID = old.WOID;
                sr.WONumber = old.WONumber;
                sr.WOStatus = old.WOStatus;
                sr.IncidentAddress = sr.IncidentAddress ?? new AddressVM();
                if (sr.IncidentAddress.AddressID == 0)
                    sr.IncidentAddress.AddressID = old.IncidentAddress?.AddressID > 0 ? old.IncidentAddress.AddressID : NextAddressId(store);
                sr.IncidentAddressID = sr.IncidentAddress.AddressID;
                sr.CustomFields = sr.CustomFields ?? new List<CustomFieldVM>();
                Derive(store, Session.Of(context), sr);
                store.ServiceRequests[store.ServiceRequests.IndexOf(old)] = sr;
                Chain(store, sr);
                sr.OldEntity = oldEntity;
                return Json(sr);
            });

            // TriggerNotifications (fire and forget after a create or an update): nothing is sent here.
            app.MapPost("/api/mobile/serviceRequests/FireNotifications/{id:int}", (HttpContext context, int id) =>
                Find(context, id) != null ? Json("Notifications queued for " + id + ".") : Missing(id));

            // CanDeleteServiceRequest / DeleteServiceRequest: a request linked to a work order, or with a later request chained to it, stays.
            app.MapGet("/api/mobile/serviceRequests/CanDelete/{id:int}", (HttpContext context, int id) =>
                Find(context, id) is ServiceRequestVM sr ? Json(CanDelete(store, sr)) : Missing(id));
            app.MapDelete("/api/mobile/serviceRequests/{id:int}", (HttpContext context, int id) =>
            {
                var sr = Find(context, id);
                if (sr == null || !CanDelete(store, sr)) return Json(false);
                store.ServiceRequests.Remove(sr);
                var chain = sr.HierarchicalServiceRequests.Where(l => l.SRID != id).ToList();
                foreach (var member in store.ServiceRequests.Where(s => chain.Any(l => l.SRID == s.SRID)))
                    member.HierarchicalServiceRequests = chain;
                return Json(true);
            });

            // GetLastChainedServiceRequest: the last request down the chain from this one.
            app.MapGet("/api/mobile/serviceRequests/LastChainedSR/{id:int}", (HttpContext context, int id) =>
            {
                var sr = Find(context, id);
                if (sr == null) return Missing(id);
                for (var next = sr; next != null; next = store.ServiceRequests.Where(s => s.ParentSRID == sr.SRID).OrderBy(s => s.SRID).LastOrDefault())
                    sr = next;
                return Json(sr.SRID);
            });

            // IsValidMasterAddress: the street is on the master address list of the session's domain.
            app.MapGet("/api/mobile/LookUps/Phone/ValidateAddressMaster", (HttpRequest request) =>
            {
                var address = ((string)request.Query["address"] ?? string.Empty).Trim();
                return Json(address.Length > 0 && store.Lookups.MasterAddresses.Any(m => string.Equals(m.Address?.Trim(), address, StringComparison.OrdinalIgnoreCase)));
            });

            // FetchCustomFields("ServiceRequest", SRID, type, department): the fields the domain's requests
            // carry for that type and department (null: any), with the values of request SRID.
            app.MapGet("/api/mobile/LookUps/{entityId:int}/CustomFields/ServiceRequest", (HttpContext context, int entityId) =>
            {
                var session = Session.Of(context);
                int? Query(string name) => int.TryParse(context.Request.Query[name], out var v) ? v : (int?)null;
                var typeId = Query("taskId");
                var departmentId = Query("departmentId");
                var record = Find(context, entityId);
                var fields = WithValues(store.ServiceRequests.Where(s => s.DomainID == session.DomainID).SelectMany(s => s.CustomFields ?? new List<CustomFieldVM>())
                    .Where(f => (f.TaskID == null || f.TaskID == typeId) && (f.DepartmentID == null || f.DepartmentID == departmentId)), record?.CustomFields);
                return Json(fields);
            });

            // Customers: the master list is every customer attached to a request of the domain plus the ones created here.
            var created = new List<(int DomainID, CustomerVM Customer)>();
            List<CustomerVM> Customers(int domainId)
            {
                var attached = store.ServiceRequests.Where(s => s.DomainID == domainId).SelectMany(s => s.SRCustomer ?? new List<SRCustomerVM>())
                    .Where(c => c.CustomerID > 0 && created.All(n => n.Customer.CustomerID != c.CustomerID))
                    .GroupBy(c => c.CustomerID.Value).Select(g => new CustomerVM
                    {
                        CustomerID = g.Key,
                        CustomerNumber = "C-" + g.Key,
                        CustomerFirstName = g.First().CustomerFirstName,
                        CustomerLastName = g.First().CustomerLastName,
                        CustomerName = g.First().Customer,
                        StatusValue = true,
                        Status = "Active",
                        CustomerAddress = g.Where(c => c.Address != null).GroupBy(c => c.Address.AddressID).Select(a => a.First().Address).ToList()
                    });
                return attached.Concat(created.Where(n => n.DomainID == domainId).Select(n => n.Customer)).OrderBy(c => c.CustomerID).ToList();
            }
            List<CustomerVM> AllCustomers() => store.ServiceRequests.Select(s => s.DomainID).Distinct().SelectMany(Customers).ToList();

            app.MapGet("/api/mobile/serviceRequests/Customer/nextNumber", () =>
                Json(NextNumber("C-", AllCustomers().Select(c => c.CustomerNumber))));

            app.MapPost("/api/mobile/ServiceRequests/Customers", async (HttpContext context) =>
            {
                var request = await Body<DataSourceRequest>(context.Request) ?? new DataSourceRequest();
                return Json(RecordEndpoints.Page(Customers(Session.Of(context).DomainID), c => c, request, context.Request).Data);
            });

            // CreateSRCustomer: a new customer (CustomerID 0) joins the master list; the customer is attached to the request.
            app.MapPost("/api/mobile/serviceRequests/{id:int}/Customer", async (HttpContext context, int id) =>
            {
                var sr = Find(context, id);
                if (sr == null) return Missing(id);
                var body = await Body<CreateCustomerVM>(context.Request);
                var customer = body.Customer ?? new CustomerVM();
                var srCustomer = body.SRCustomer ?? new SRCustomerVM();
                if (customer.CustomerID == 0)
                {
                    var all = AllCustomers();
                    customer.CustomerID = all.Select(c => c.CustomerID).Concat(store.ServiceRequests.SelectMany(s => s.SRCustomer).Select(c => c.CustomerID ?? 0)).DefaultIfEmpty(0).Max() + 1;
                    if (string.IsNullOrWhiteSpace(customer.CustomerNumber) || all.Any(c => c.CustomerNumber == customer.CustomerNumber))
                        customer.CustomerNumber = NextNumber("C-", all.Select(c => c.CustomerNumber)).NextID;
                    foreach (var address in customer.CustomerAddress ?? new List<CustomerAddressVM>())
                    {
                        address.AddressID = address.AddressID > 0 ? address.AddressID : NextAddressId(store, created.SelectMany(n => n.Customer.CustomerAddress ?? new List<CustomerAddressVM>()));
                        address.CustomerAddressID = address.AddressID;
                    }
                    created.Add((sr.DomainID, customer));
                }
                else if (sr.SRCustomer.Any(c => c.CustomerID == customer.CustomerID))
                {
                    return Json(new ServiceRequestVM { ErrorMessage = "The customer is already attached to this service request." });
                }
                srCustomer.SRID = id;
                srCustomer.CustomerID = customer.CustomerID;
                srCustomer.SRCustomerID = NextId(store.ServiceRequests.SelectMany(s => s.SRCustomer).Select(c => c.SRCustomerID));
                srCustomer.Address = srCustomer.Address ?? customer.CustomerAddress?.FirstOrDefault();
                if (srCustomer.Address != null && srCustomer.Address.AddressID == 0)
                    srCustomer.Address.AddressID = customer.CustomerAddress?.FirstOrDefault()?.AddressID ?? NextAddressId(store);
                srCustomer.AddressID = srCustomer.Address?.AddressID;
                sr.SRCustomer.Add(srCustomer);
                return Json(sr);
            });

            // UpdateSRCustomer: the names, address and incident flag of an attached customer.
            app.MapPut("/api/mobile/serviceRequests/Customer/{srCustomerId:int}", async (HttpContext context, int srCustomerId) =>
            {
                var body = await Body<SRCustomerVM>(context.Request);
                var sr = store.ServiceRequests.FirstOrDefault(s => s.DomainID == Session.Of(context).DomainID && s.SRCustomer.Any(c => c.SRCustomerID == srCustomerId));
                if (sr == null) return Fail("Customer " + srCustomerId + " not found.", 404);
                var kept = sr.SRCustomer.First(c => c.SRCustomerID == srCustomerId);
                kept.CustomerFirstName = body.CustomerFirstName;
                kept.CustomerLastName = body.CustomerLastName;
                kept.Customer = body.Customer;
                kept.IncidentAddress = body.IncidentAddress;
                if (body.Address != null)
                {
                    body.Address.AddressID = kept.Address?.AddressID ?? body.Address.AddressID;
                    kept.Address = body.Address;
                    kept.AddressID = body.Address.AddressID;
                }
                var master = created.Select(n => n.Customer).FirstOrDefault(c => c.CustomerID == kept.CustomerID);
                if (master != null)
                {
                    master.CustomerFirstName = kept.CustomerFirstName;
                    master.CustomerLastName = kept.CustomerLastName;
                    master.CustomerName = kept.Customer;
                    master.CustomerAddress = master.CustomerAddress?.Select(a => a.AddressID == kept.AddressID ? kept.Address : a).ToList();
                }
                return Json(sr);
            });

            // DetachCustomer.
            app.MapDelete("/api/mobile/serviceRequests/Customer/{srCustomerId:int}", (HttpContext context, int srCustomerId) =>
            {
                var sr = store.ServiceRequests.FirstOrDefault(s => s.DomainID == Session.Of(context).DomainID && s.SRCustomer.Any(c => c.SRCustomerID == srCustomerId));
                if (sr == null) return Fail("Customer " + srCustomerId + " not found.", 404);
                sr.SRCustomer = sr.SRCustomer.Where(c => c.SRCustomerID != srCustomerId).ToList();
                return Json(sr);
            });

            // CreateSRResource / UpdateSRResource / DeleteSRResource: the line, and the request's resource total.
            app.MapPost("/api/mobile/serviceRequests/{id:int}/SRResource", async (HttpContext context, int id) =>
            {
                var sr = Find(context, id);
                if (sr == null) return Missing(id);
                var line = await Body<ServiceRequestResourceVM>(context.Request);
                line.SRID = id;
                line.SRResourceID = NextId(store.ServiceRequests.SelectMany(s => s.SRResource).Select(r => r.SRResourceID));
                line.TotalCost = line.TotalCost ?? (line.Units.HasValue && line.UnitCost.HasValue ? Math.Round(line.Units.Value * line.UnitCost.Value, 2) : (double?)null);
                sr.SRResource.Add(line);
                sr.SRResourceTotalCost = sr.SRResource.Sum(r => r.TotalCost ?? 0);
                return Json(sr);
            });
            app.MapPut("/api/mobile/serviceRequests/SRResource", async (HttpContext context) =>
            {
                var line = await Body<ServiceRequestResourceVM>(context.Request);
                var sr = store.ServiceRequests.FirstOrDefault(s => s.DomainID == Session.Of(context).DomainID && s.SRResource.Any(r => r.SRResourceID == line.SRResourceID));
                if (sr == null) return Fail("Resource " + line.SRResourceID + " not found.", 404);
                line.SRID = sr.SRID;
                line.TotalCost = line.TotalCost ?? (line.Units.HasValue && line.UnitCost.HasValue ? Math.Round(line.Units.Value * line.UnitCost.Value, 2) : (double?)null);
                sr.SRResource = sr.SRResource.Select(r => r.SRResourceID == line.SRResourceID ? line : r).ToList();
                sr.SRResourceTotalCost = sr.SRResource.Sum(r => r.TotalCost ?? 0);
                return Json(sr);
            });
            app.MapDelete("/api/mobile/serviceRequests/SRResource/{resourceId:int}", (HttpContext context, int resourceId) =>
            {
                var sr = store.ServiceRequests.FirstOrDefault(s => s.DomainID == Session.Of(context).DomainID && s.SRResource.Any(r => r.SRResourceID == resourceId));
                if (sr == null) return Fail("Resource " + resourceId + " not found.", 404);
                sr.SRResource = sr.SRResource.Where(r => r.SRResourceID != resourceId).ToList();
                sr.SRResourceTotalCost = sr.SRResource.Sum(r => r.TotalCost ?? 0);
                return Json(sr);
            });
        }

        static int NextAddressId(Store store, IEnumerable<CustomerAddressVM> more = null) =>
            store.ServiceRequests.Select(s => s.IncidentAddress?.AddressID ?? 0)
                .Concat(store.ServiceRequests.SelectMany(s => s.SRCustomer).Select(c => c.Address?.AddressID ?? 0))
                .Concat((more ?? Enumerable.Empty<CustomerAddressVM>()).Select(a => a.AddressID))
                .DefaultIfEmpty(0).Max() + 1;

        static bool CanDelete(Store store, ServiceRequestVM sr) =>
            sr.WOID == 0 && !store.ServiceRequests.Any(s => s.ParentSRID == sr.SRID);

        /// <summary>The names, colours and initials the lists and the detail show, read from the look-ups.</summary>
        static void Derive(Store store, Session session, ServiceRequestVM sr)
        {
            var lookups = store.Lookups;
            var status = lookups.SRStatus.FirstOrDefault(o => string.Equals(o.OptionID, sr.SRStatus, StringComparison.OrdinalIgnoreCase));
            if (status != null)
            {
                sr.SRStatus = status.OptionID;
                sr.SRStatusValue = status.OptionValue;
                sr.SRStatusColor = status.Color;
                sr.SRStatusInitial = string.IsNullOrEmpty(status.OptionID) ? null : status.OptionID.Substring(0, 1);
            }
            var priority = lookups.SRPriority.FirstOrDefault(p => string.Equals(p.PriorityText, sr.SRPriority, StringComparison.OrdinalIgnoreCase));
            if (priority != null)
            {
                sr.SRPriority = priority.PriorityText;
                sr.SRPriorityValue = priority.PriorityValue;
                sr.SRPriorityColor = priority.Color;
            }
            var type = lookups.SRTypes.FirstOrDefault(t => t.SRTypeID == sr.SRTypeID);
            sr.SRType = type?.SRTypeName ?? sr.SRType;
            string name(int? id) => lookups.Employees?.FirstOrDefault(e => e.EmployeeID == id) is EmployeeVM e ? (e.FullName ?? (e.FirstName + " " + e.LastName).Trim()) : null;
            sr.InitiatedByEmployee = sr.InitiatedBy.HasValue ? name(sr.InitiatedBy) ?? sr.InitiatedByEmployee : null;
            sr.AssignedToEmployee = sr.AssignedTo.HasValue ? name(sr.AssignedTo) ?? sr.AssignedToEmployee : null;
            sr.CompletedByEmployee = sr.CompletedBy.HasValue ? name(sr.CompletedBy) ?? sr.CompletedByEmployee : null;
            var department = lookups.Departments?.FirstOrDefault(d => d.DepartmentID == sr.ParentDivisionID);
            sr.ParentDivision = sr.ParentDivisionID.HasValue ? department?.DepartmentName ?? sr.ParentDivision : null;
            sr.DaysActive = sr.SRDate.HasValue ? Math.Max(0, (DateTime.Today - sr.SRDate.Value.Date).Days) : 0;
            sr.ModifiedBy = session.User.UserName;
            sr.ModifiedDate = DateTime.Now;
            sr.ErrorMessage = null;
            sr.OldEntity = null;
            LinkedWorkOrder(store, sr);
        }

        /// <summary>The linked work order as the request's work-order tab shows it: number, status, task, priority, people, description.</summary>
        public static void LinkedWorkOrder(Store store, ServiceRequestVM sr)
        {
            var wo = sr.WOID > 0 ? store.WorkOrders.FirstOrDefault(w => w.WOID == sr.WOID && w.DomainID == sr.DomainID) : null;
            if (wo == null) return;
            sr.WONumber = wo.WONumber;
            (sr.WOStatus, sr.WOStatusColor, sr.WOStatusInitial) = (wo.WOStatus, wo.WOStatusColor, wo.WOStatusInitial);
            (sr.TaskID, sr.TaskName, sr.WODate, sr.WOType, sr.WODesc) = (wo.MainTaskID, wo.MainTask, wo.WODate, wo.WOType, wo.WODescription);
            (sr.WOPriority, sr.WOPriorityColor) = (wo.WOPriority, wo.WOPriorityColor);
            (sr.WODepartment, sr.WODivision, sr.WOSupervisor, sr.WOLead) = (wo.ParentDivision, wo.Division, wo.Supervisor, wo.LeadWorker);
            sr.WOAddress = wo.Address?.Address1;
            sr.WOAsset = string.Join(", ", (wo.WorkOrderAssets ?? new List<WelveVo.Models.WorkOrder.WorkOrderAssetVM>()).Select(a => a.AssetName));
        }

        /// <summary>A request with a parent joins its chain: every member carries the whole chain, root first.</summary>
        static void Chain(Store store, ServiceRequestVM sr)
        {
            if (!sr.ParentSRID.HasValue && (sr.HierarchicalServiceRequests == null || sr.HierarchicalServiceRequests.Count == 0))
                return;
            var root = sr;
            while (root.ParentSRID.HasValue && store.ServiceRequests.FirstOrDefault(s => s.SRID == root.ParentSRID) is ServiceRequestVM parent)
                root = parent;
            var members = new List<ServiceRequestVM>();
            for (var next = new List<ServiceRequestVM> { root }; next.Count > 0; next = store.ServiceRequests.Where(s => next.Any(n => n.SRID == s.ParentSRID)).OrderBy(s => s.SRID).ToList())
                members.AddRange(next);
            var chain = members.Select(m => new LinkedSRListVM
            {
                SRID = m.SRID,
                SRNumber = m.SRNumber,
                SRDate = m.SRDate,
                SRDescription = m.SRDescription,
                SRStatus = m.SRStatus,
                StatusInitial = m.SRStatusInitial,
                SRStatusColor = m.SRStatusColor,
                SRTypeID = m.SRTypeID,
                SRServiceRequestType = m.SRType,
                SRPriority = m.SRPriority,
                SRPriorityColor = m.SRPriorityColor,
                IncidentAddress = m.IncidentAddress?.Address,
                DepartmentID = m.ParentDivisionID,
                Department = m.ParentDivision,
                DepartmentName = m.ParentDivision,
                Division = m.Division,
                RequestedByID = m.InitiatedBy,
                RequestedBy = m.InitiatedByEmployee,
                Supervisor = m.AssignedToEmployee,
                LeadWorker = m.CompletedByEmployee,
                CustomerName = m.SRCustomer?.FirstOrDefault()?.Customer
            }).ToList();
            foreach (var m in members)
                m.HierarchicalServiceRequests = chain;
        }
    }
}
