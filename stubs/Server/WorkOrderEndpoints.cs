// Stand-in for the product's web API: work orders: create, edit, status, cost, delete, quick pick. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class WorkOrderEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            WorkOrderVM Find(HttpContext context, int id) =>
                store.WorkOrders.FirstOrDefault(w => w.WOID == id && w.DomainID == Session.Of(context).DomainID);
            IResult Missing(int id) => Fail("Work order " + id + " not found.", 404);

            // GetNextNumber: the number after the highest "WO-n" of the store.
            app.MapGet("/api/mobile/workorders/nextNumber", () => Json(NextNumber(store)));

            // CreateWorkOrder: the next id (also as LastInsertedID, which the offline queue moves children to) and the
            // next number when the one sent is empty or taken, kept in the session's domain.
            app.MapPost("/api/mobile/workorders", async (HttpContext context) =>
            {
                var wo = await Body<WorkOrderVM>(context.Request);
                return Json(Create(store, Session.Of(context), wo));
            });

            // UpdateWorkOrder: the header, status and custom fields sent; the lines (assets, tasks, resources,
            // parts, costs, checklists, comments) stay as the store keeps them. A number another work order
            // carries is refused with ErrorMessage. A linked service request follows the status it is sent with.
            app.MapPut("/api/mobile/workorders", async (HttpContext context) =>
            {
                var wo = await Body<WorkOrderVM>(context.Request);
                var old = Find(context, wo.WOID);
                if (old == null) return Missing(wo.WOID);
                if (string.IsNullOrWhiteSpace(wo.WONumber) || store.WorkOrders.Any(w => w.WOID != wo.WOID && string.Equals(w.WONumber, wo.WONumber.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Json(new WorkOrderVM { WOID = wo.WOID, ErrorMessage = "Work order number " + wo.WONumber + " is already in use." });
                var oldEntity = JsonConvert.SerializeObject(old);
                wo.WONumber = wo.WONumber.Trim();
                wo.DomainID = old.DomainID;
                wo.WorkOrderAssets = old.WorkOrderAssets;
                wo.WorkOrderMiscCost = old.WorkOrderMiscCost;
                wo.WorkOrderTask = old.WorkOrderTask;
                wo.WorkOrderResource = old.WorkOrderResource;
                wo.WorkOrderMaterial = old.WorkOrderMaterial;
                wo.HierarchicalWorkOrders = old.HierarchicalWorkOrders;
                wo.WorkOrderCheckList = old.WorkOrderCheckList;
                wo.AttachCosts = old.AttachCosts;
                wo.WorkOrderAgreements = old.WorkOrderAgreements;
                wo.WOComments = old.WOComments;
                wo.StatusChangeDate = old.StatusChangeDate;
                wo.StatusClosedDate = old.StatusClosedDate;
                if (!string.Equals(old.WOStatus, wo.WOStatus, StringComparison.OrdinalIgnoreCase))
                {
                    wo.StatusChangeDate = DateTime.Now;
                    wo.StatusClosedDate = string.Equals(wo.WOStatus, "Close", StringComparison.OrdinalIgnoreCase) ? DateTime.Now : (DateTime?)null;
                }
                Address(store, wo, old.Address);
                FollowLinkedRequest(store, wo);
                Derive(store, Session.Of(context), wo);
                store.WorkOrders[store.WorkOrders.IndexOf(old)] = wo;
                wo.OldEntity = oldEntity;
                return Json(wo);
            });

            // DeleteWorkOrder: true when it was removed; a linked service request loses its link.
            app.MapDelete("/api/mobile/workorders/{id:int}", (HttpContext context, int id) =>
            {
                var wo = Find(context, id);
                if (wo == null) return Json(false);
                store.WorkOrders.Remove(wo);
                foreach (var sr in store.ServiceRequests.Where(s => s.WOID == id))
                {
                    sr.WOID = 0;
                    sr.WONumber = null;
                    sr.WOStatus = null;
                    sr.WOStatusColor = null;
                    sr.WOStatusInitial = null;
                }
                return Json(true);
            });

            // TriggerNotifications (fire and forget after a create or an update): nothing is sent here.
            app.MapPost("/api/mobile/WorkOrders/FireNotifications/{id:int}", (HttpContext context, int id) =>
                Find(context, id) != null ? Json("Notifications queued for " + id + ".") : Missing(id));

            // CalculateCost: each line's total is its units times its unit cost again; an asset's cost is the sum of the costs attached to it.
            app.MapGet("/api/mobile/workOrders/CalculateCost/{id:int}", (HttpContext context, int id) =>
            {
                var wo = Find(context, id);
                if (wo == null) return Missing(id);
                double? times(double? units, double? cost) => units.HasValue && cost.HasValue ? Math.Round(units.Value * cost.Value, 2) : (double?)null;
                foreach (var line in wo.WorkOrderResource ?? new List<WorkOrderResourceVM>())
                    line.TotalCost = times(line.Units, line.UnitCost) ?? line.TotalCost;
                foreach (var line in wo.WorkOrderMaterial ?? new List<MaterialResourceVM>())
                    line.TotalCost = times(line.Units, line.UnitCost) ?? line.TotalCost;
                foreach (var line in wo.WorkOrderMiscCost ?? new List<MiscCostVM>())
                    line.MiscTotalCost = times(line.MiscUnits, line.MiscUnitCost) ?? line.MiscTotalCost;
                foreach (var asset in wo.WorkOrderAssets ?? new List<WorkOrderAssetVM>())
                    if (asset.AttachedCost != null && asset.AttachedCost.Any())
                        asset.Cost = Math.Round((double)asset.AttachedCost.Sum(c => c.TotalCost ?? 0m), 2);
                wo.ModifiedDate = DateTime.Now;
                return Json(wo);
            });

            // GetMeterReadingWOAssets: for a PM work order, a reading line for each of its assets whose meter the PM reads.
            app.MapGet("/api/mobile/workOrders/MeterReadingWOAssets/{id:int}", (HttpContext context, int id) =>
            {
                var wo = Find(context, id);
                if (wo == null) return Missing(id);
                var metered = wo.PMID.HasValue
                    ? (wo.WorkOrderAssets ?? new List<WorkOrderAssetVM>()).Where(a => !string.IsNullOrEmpty(a.MeterReading?.MeterType)).ToList()
                    : new List<WorkOrderAssetVM>();
                return Json(new WOAssetsWithPMAndReadingDetailsVM
                {
                    UpdatePMMeterReading = metered.Any(),
                    PMDetails = metered.Select(a => new WOAssetsWithPMDetailsVM { PMID = wo.PMID.Value, AssetID = a.AssetID, MeterType = a.MeterReading.MeterType }).ToList(),
                    ReadingDetails = metered.Select(a => new AssetReadingVM
                    {
                        AssetID = a.AssetID, AssetName = a.AssetName, AssetNumber = a.AssetNumber, MeterType = a.MeterReading.MeterType,
                        Reading = a.MeterReading.Reading, ReadingDate = DateTime.Now, PMID = wo.PMID, WOID = wo.WOID
                    }).ToList()
                });
            });

            // FetchQuickPickWOFilters: the session user's templates; a field that names nothing in the session's
            // domain is listed in InvalidFields.
            app.MapGet("/api/mobile/WorkOrders/QuickPickPreference", (HttpContext context) =>
            {
                var session = Session.Of(context);
                var picks = QuickPicks(store, session);
                foreach (var pick in picks)
                    pick.InvalidFields = Invalid(store, session, pick.PreferenceData ?? new WOPreferenceData());
                return Json(picks);
            });

            // CreateQuickWO: a New work order from the template's fields, numbered and kept like a full create.
            app.MapPost("/api/mobile/WorkOrders/QuickAddWO", async (HttpContext context) =>
            {
                var session = Session.Of(context);
                var pick = await Body<WOQuickPickVM>(context.Request);
                var saved = QuickPicks(store, session).FirstOrDefault(q => q.QuickPickPreferenceID == pick?.QuickPickPreferenceID);
                if (saved == null) return Fail("Quick pick " + pick?.QuickPickPreferenceID + " not found.", 404);
                var data = saved.PreferenceData ?? new WOPreferenceData();
                var invalid = Invalid(store, session, data);
                if (invalid.Any()) return Json(new WorkOrderVM { ErrorMessage = saved.FilterName + ": " + string.Join(", ", invalid) + " no longer exist." });
                var department = store.Lookups.Departments.FirstOrDefault(d => d.DepartmentID == data.DepartmentID);
                var task = store.Lookups.Tasks.FirstOrDefault(t => t.TaskID == data.MainTaskID);
                var priority = data.WOPriority ?? store.Lookups.WOPriority.FirstOrDefault(p => p.IsDefault)?.PriorityText;
                return Json(Create(store, session, new WorkOrderVM
                {
                    WODate = DateTime.Now,
                    WOStatus = "New",
                    WOPriority = priority,
                    ParentDivisionID = department?.ParentDepartmentID ?? department?.DepartmentID,
                    DivisionID = department?.ParentDepartmentID != null ? department.DepartmentID : (int?)null,
                    WOTypeID = data.WOTypeID,
                    MainTaskID = data.MainTaskID,
                    WODescription = task?.Description ?? saved.FilterName,
                    WOStartDate = data.WOStartDate,
                    WOEndDate = data.WOEndDate,
                    CrewID = data.CrewID,
                    SupervisorID = data.Supervisor,
                    LeadWorkerID = data.LeadWorker,
                    RequestedBy = store.Employee(session.User)?.EmployeeID
                }));
            });

            // FetchCustomFields("WorkOrder", id, task, department, type): the fields the domain's work orders carry
            // for that task and department (null: any), with the values of work order id (none for a new one).
            RequestDelegate customFields = context =>
            {
                var session = Session.Of(context);
                int? query(string name) => int.TryParse(context.Request.Query[name], out var v) ? v : (int?)null;
                var taskId = query("taskId");
                var departmentId = query("departmentId");
                var record = int.TryParse((string)context.Request.RouteValues["entityId"], out var entityId) ? Find(context, entityId) : null;
                var fields = WithValues(store.WorkOrders.Where(w => w.DomainID == session.DomainID).SelectMany(w => w.CustomFields ?? new List<CustomFieldVM>())
                    .Where(f => (f.TaskID == null || f.TaskID == taskId) && (f.DepartmentID == null || f.DepartmentID == departmentId)), record?.CustomFields);
                return Json(fields).ExecuteAsync(context);
            };
            app.MapGet("/api/mobile/LookUps/{entityId:int}/CustomFields/WorkOrder", customFields);
            // A new work order has no id: the app leaves the segment empty ("LookUps//CustomFields/WorkOrder"),
            // which the server reads without the empty segment (Program.cs).
            app.MapGet("/api/mobile/LookUps/CustomFields/WorkOrder", customFields);
        }

        /// <summary>The number after the highest "WO-n" of the store.</summary>
        internal static AutoNumberFormatVM NextNumber(Store store) => ServerApp.NextNumber("WO-", store.WorkOrders.Select(w => w.WONumber), false);

        static WorkOrderVM Create(Store store, Session session, WorkOrderVM wo)
        {
            wo.WOID = NextId(store.WorkOrders.Select(w => w.WOID));
            wo.DomainID = session.DomainID;
            if (string.IsNullOrWhiteSpace(wo.WONumber) || store.WorkOrders.Any(w => string.Equals(w.WONumber, wo.WONumber.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                wo.WONumber = NextNumber(store).NextID;
                wo.IsNumberUpdated = true;
                wo.UpdatedNumber = wo.WONumber;
            }
            wo.WONumber = wo.WONumber.Trim();
            wo.WODate = wo.WODate ?? DateTime.Now;
            wo.WOStatus = string.IsNullOrEmpty(wo.WOStatus) ? "New" : wo.WOStatus;
            wo.StatusChangeDate = DateTime.Now;
            var nextAssetLine = store.WorkOrders.SelectMany(w => w.WorkOrderAssets ?? new List<WorkOrderAssetVM>()).Select(a => a.WOAssetID).DefaultIfEmpty(0).Max();
            wo.WorkOrderAssets = (wo.WorkOrderAssets ?? new List<WorkOrderAssetVM>()).ToList();
            foreach (var asset in wo.WorkOrderAssets)
            {
                asset.WOID = wo.WOID;
                asset.WOAssetID = ++nextAssetLine;
            }
            wo.WorkOrderTask = wo.WorkOrderTask ?? new List<WorkOrderTaskVM>();
            wo.WorkOrderResource = wo.WorkOrderResource ?? new List<WorkOrderResourceVM>();
            wo.WorkOrderMaterial = wo.WorkOrderMaterial ?? new List<MaterialResourceVM>();
            wo.WorkOrderMiscCost = wo.WorkOrderMiscCost ?? new List<MiscCostVM>();
            wo.WorkOrderCheckList = wo.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>();
            wo.WOComments = wo.WOComments ?? new List<CommentsVM>();
            Address(store, wo, null);
            FollowLinkedRequest(store, wo);
            Derive(store, session, wo);
            wo.LastInsertedID = wo.WOID;
            store.WorkOrders.Add(wo);
            return wo;
        }

        /// <summary>An address with text keeps its id, else takes the old one's or the next free id.</summary>
        static void Address(Store store, WorkOrderVM wo, AddressVM old)
        {
            if (wo.Address == null || string.IsNullOrWhiteSpace(wo.Address.Address1))
            {
                wo.AddressID = null;
                return;
            }
            if (wo.Address.AddressID == 0)
                wo.Address.AddressID = old?.AddressID > 0 ? old.AddressID
                    : store.WorkOrders.Select(w => w.Address?.AddressID ?? 0).Concat(store.ServiceRequests.Select(s => s.IncidentAddress?.AddressID ?? 0)).DefaultIfEmpty(0).Max() + 1;
            wo.AddressID = wo.Address.AddressID;
        }

        /// <summary>
        /// The linked service request carries the work order's number and status; it closes when the work
        /// order is sent with its request closed, and opens again ("WO In Progress") when ReopenSR is set.
        /// </summary>
        static void FollowLinkedRequest(Store store, WorkOrderVM wo)
        {
            var sr = wo.SRID > 0 ? store.ServiceRequests.FirstOrDefault(s => s.SRID == wo.SRID && s.DomainID == wo.DomainID) : null;
            if (sr == null) return;
            var srStatus = wo.ReopenSR && sr.SRStatus == "Close" ? "WO In Progress"
                : wo.ServiceRequest?.SRStatus == "Close" && sr.SRStatus != "Close" ? "Close" : sr.SRStatus;
            if (srStatus != sr.SRStatus)
            {
                var option = store.Lookups.SRStatus.FirstOrDefault(o => o.OptionID == srStatus);
                sr.SRStatus = srStatus;
                sr.SRStatusValue = option?.OptionValue ?? srStatus;
                sr.SRStatusColor = option?.Color;
                sr.SRStatusInitial = sr.SRStatusValue.Substring(0, 1);
                sr.StatusChangeDate = DateTime.Now;
                sr.CompletionDate = srStatus == "Close" ? DateTime.Now : (DateTime?)null;
            }
            wo.ReopenSR = false;
            sr.WOID = wo.WOID;
            sr.WONumber = wo.WONumber;
            var status = store.Lookups.WOStatus.FirstOrDefault(o => string.Equals(o.OptionID, wo.WOStatus, StringComparison.OrdinalIgnoreCase));
            sr.WOStatus = status?.OptionID ?? wo.WOStatus;
            sr.WOStatusColor = status?.Color;
            sr.WOStatusInitial = string.IsNullOrEmpty(status?.OptionID) ? null : status.OptionID.Substring(0, 1);
            wo.ServiceRequest = new WorkOrderSRVM
            {
                SRID = sr.SRID, SRNumber = sr.SRNumber, SRDescription = sr.SRDescription, SRTypeID = sr.SRTypeID, SRType = sr.SRType,
                DepartmentID = sr.ParentDivisionID, Department = sr.ParentDivision, SRStatus = sr.SRStatus, SRStatusColor = sr.SRStatusColor
            };
        }

        /// <summary>The names, colours and initials the lists and the detail show, read from the look-ups.</summary>
        static void Derive(Store store, Session session, WorkOrderVM wo)
        {
            var lookups = store.Lookups;
            var status = lookups.WOStatus.FirstOrDefault(o => string.Equals(o.OptionID, wo.WOStatus, StringComparison.OrdinalIgnoreCase));
            if (status != null)
            {
                wo.WOStatus = status.OptionID;
                wo.WOStatusValue = status.OptionValue;
                wo.WOStatusColor = status.Color;
                wo.WOStatusInitial = string.IsNullOrEmpty(status.OptionID) ? null : status.OptionID.Substring(0, 1);
            }
            var priority = lookups.WOPriority.FirstOrDefault(p => string.Equals(p.PriorityText, wo.WOPriority, StringComparison.OrdinalIgnoreCase));
            if (priority != null)
            {
                wo.WOPriority = priority.PriorityText;
                wo.WOPriorityValue = priority.PriorityValue;
                wo.WOPriorityColor = priority.Color;
            }
            string name(int? id) => lookups.Employees?.FirstOrDefault(e => e.EmployeeID == id) is EmployeeVM e ? (e.FullName ?? (e.FirstName + " " + e.LastName).Trim()) : null;
            wo.LeadWorker = wo.LeadWorkerID.HasValue ? name(wo.LeadWorkerID) ?? wo.LeadWorker : null;
            wo.Supervisor = wo.SupervisorID.HasValue ? name(wo.SupervisorID) ?? wo.Supervisor : null;
            wo.Requester = wo.RequestedBy.HasValue ? name(wo.RequestedBy) ?? wo.Requester : null;
            wo.ParentDivision = wo.ParentDivisionID.HasValue ? lookups.Departments.FirstOrDefault(d => d.DepartmentID == wo.ParentDivisionID)?.DepartmentName ?? wo.ParentDivision : null;
            wo.Division = wo.DivisionID.HasValue ? lookups.Departments.FirstOrDefault(d => d.DepartmentID == wo.DivisionID)?.DepartmentName ?? wo.Division : null;
            wo.WOType = wo.WOTypeID.HasValue ? lookups.WOTypes.FirstOrDefault(t => t.WOTypeID == wo.WOTypeID)?.WOTypeName ?? wo.WOType : null;
            wo.MainTask = wo.MainTaskID.HasValue ? lookups.Tasks.FirstOrDefault(t => t.TaskID == wo.MainTaskID)?.TaskName ?? wo.MainTask : null;
            wo.Crew = wo.CrewID.HasValue ? lookups.Crews.FirstOrDefault(c => c.CrewID == wo.CrewID)?.CrewName ?? wo.Crew : null;
            wo.CraftName = wo.CraftID.HasValue ? lookups.Crafts.FirstOrDefault(c => c.CraftID == wo.CraftID)?.CraftName ?? wo.CraftName : null;
            wo.CustomFields = wo.CustomFields ?? new List<CustomFieldVM>();
            foreach (var data in wo.CustomFields.SelectMany(f => f.CustomFieldData ?? new List<CustomFieldDataVM>()))
            {
                data.RecordID = wo.WOID;
                data.DomainID = wo.DomainID;
            }
            wo.DaysOpen = wo.WODate.HasValue ? Math.Max(0, ((wo.StatusClosedDate ?? DateTime.Today).Date - wo.WODate.Value.Date).Days) : 0;
            wo.ModifiedBy = session.User.UserID;
            wo.ModifiedDate = DateTime.Now;
            wo.ErrorMessage = null;
            wo.OldEntity = null;
        }

        /// <summary>The quick-pick templates of the session's user.</summary>
        static List<WOQuickPickVM> QuickPicks(Store store, Session session) =>
            store.WOQuickPicks != null && store.WOQuickPicks.TryGetValue(session.User.UserName, out var picks) ? picks : new List<WOQuickPickVM>();

        /// <summary>The template's fields that name nothing in the session's domain.</summary>
        static List<string> Invalid(Store store, Session session, WOPreferenceData data)
        {
            var lookups = store.Lookups;
            var domain = session.DomainID;
            var invalid = new List<string>();
            if (data.DepartmentID.HasValue && !lookups.Departments.Any(d => d.DepartmentID == data.DepartmentID && d.DomainID == domain)) invalid.Add("Department");
            if (data.WOTypeID.HasValue && !lookups.WOTypes.Any(t => t.WOTypeID == data.WOTypeID && t.DomainID == domain)) invalid.Add("Type");
            if (data.MainTaskID.HasValue && !lookups.Tasks.Any(t => t.TaskID == data.MainTaskID && t.DomainID == domain)) invalid.Add("Main Task");
            if (data.CrewID.HasValue && !lookups.Crews.Any(c => c.CrewID == data.CrewID && c.DomainID == domain)) invalid.Add("Crew");
            if (data.Supervisor.HasValue && !lookups.Employees.Any(e => e.EmployeeID == data.Supervisor && e.DomainID == domain)) invalid.Add("Supervisor");
            if (data.LeadWorker.HasValue && !lookups.Employees.Any(e => e.EmployeeID == data.LeadWorker && e.DomainID == domain)) invalid.Add("Lead Worker");
            if (!string.IsNullOrEmpty(data.WOPriority) && !lookups.WOPriority.Any(p => string.Equals(p.PriorityText, data.WOPriority, StringComparison.OrdinalIgnoreCase))) invalid.Add("Priority");
            return invalid;
        }
    }
}
