// Stand-in for the product's web API: a work order's lines: assets, tasks, checklists, resources, time, misc costs, records it was made from. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
// Every line call answers the whole work order as it stands after the change (WorkOrderVM), as
// WorkOrderService reads it; a work order outside the session's domain answers 404.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class WorkOrderLineEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            WorkOrderVM Find(HttpContext context, int woId) =>
                store.WorkOrders.FirstOrDefault(w => w.WOID == woId && w.DomainID == Session.Of(context).DomainID);
            IResult Missing(int woId) => Fail("Work order " + woId + " not found.", 404);
            IResult Saved(HttpContext context, WorkOrderVM wo)
            {
                wo.ModifiedDate = DateTime.Now;
                wo.ModifiedBy = Session.Of(context).User.UserID;
                return Json(wo);
            }

            // ---- assets ----
            // AddAssets: a JSON array of asset ids; each asset of the domain not yet on the order is added.
            app.MapPost("/api/mobile/workOrders/{woId:int}/woasset", async (HttpContext context, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var ids = await Body<List<int>>(context.Request) ?? new List<int>();
                foreach (var asset in ids.Select(id => store.Assets.FirstOrDefault(a => a.AssetID == id && a.DomainID == wo.DomainID)))
                {
                    if (asset == null || wo.WorkOrderAssets.Any(a => a.AssetID == asset.AssetID)) continue;
                    wo.WorkOrderAssets.Add(new WorkOrderAssetVM
                    {
                        WOID = wo.WOID, WOAssetID = NextId(store.WorkOrders.SelectMany(w => w.WorkOrderAssets).Select(a => a.WOAssetID)),
                        AssetID = asset.AssetID, AssetNumber = asset.AssetNumber, AssetName = asset.AssetName, AMClass = asset.AMClass,
                        AMCategory = asset.Category, Department = asset.ParentDivision, InstallDate = asset.InstallDate, IsComplete = false,
                        SortOrder = (wo.WorkOrderAssets.Max(a => a.SortOrder) ?? 0) + 1, ShapeFileId = asset.ShapeFileId,
                        UniqueValue = asset.UniqueValue, Address = asset.Address
                    });
                }
                return Saved(context, wo);
            });
            // UpdateWorkOrderAsset: the WO-asset's own fields (completion, cost, comments, custom fields).
            app.MapPut("/api/mobile/workorders/woasset", async (HttpContext context) =>
            {
                var line = await Body<WorkOrderAssetVM>(context.Request);
                var wo = Find(context, line?.WOID ?? 0);
                if (wo == null) return Missing(line?.WOID ?? 0);
                var old = wo.WorkOrderAssets.FirstOrDefault(a => a.WOAssetID == line.WOAssetID);
                if (old == null) return Fail("Work order asset " + line.WOAssetID + " not found.", 404);
                old.IsComplete = line.IsComplete;
                old.CompletionDate = line.IsComplete == true ? line.CompletionDate ?? old.CompletionDate ?? DateTime.Now : null;
                old.Cost = line.Cost;
                old.Comments = line.Comments;
                old.UnderWarranty = line.UnderWarranty;
                old.CustomFields = line.CustomFields ?? old.CustomFields;
                return Saved(context, wo);
            });
            // MarkWOAssetComplete: one asset; UpdateWOAssetStatus: every incomplete asset.
            app.MapPut("/api/mobile/workorders/{woId:int}/WOAsset/SetAssetComplete/{woAssetId:int}", (HttpContext context, int woId, int woAssetId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var line = wo.WorkOrderAssets.FirstOrDefault(a => a.WOAssetID == woAssetId);
                if (line == null) return Fail("Work order asset " + woAssetId + " not found.", 404);
                line.IsComplete = true;
                line.CompletionDate = DateTime.Now;
                return Saved(context, wo);
            });
            app.MapPut("/api/mobile/workorders/{woId:int}/WOAsset/SetIsComplete", (HttpContext context, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                foreach (var line in wo.WorkOrderAssets.Where(a => a.IsComplete != true))
                {
                    line.IsComplete = true;
                    line.CompletionDate = DateTime.Now;
                }
                return Saved(context, wo);
            });

            // ---- tasks and checklists ----
            app.MapPost("/api/mobile/workOrders/{woId:int}/Task", async (HttpContext context, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var task = await Body<WorkOrderTaskVM>(context.Request);
                var def = store.Lookups.Tasks.FirstOrDefault(t => t.TaskID == task.TaskID);
                if (def == null) return Fail("Task " + task.TaskID + " not found.", 400);
                task.WOID = woId;
                task.WOTaskID = NextId(store.WorkOrders.SelectMany(w => w.WorkOrderTask).Select(t => t.WOTaskID));
                task.TaskName = def.TaskName;
                task.Description = string.IsNullOrEmpty(task.Description) ? def.Description : task.Description;
                task.CompletionDate = task.IsComplete == true ? task.CompletionDate ?? DateTime.Now : null;
                wo.WorkOrderTask.Add(task);
                return Saved(context, wo);
            });
            app.MapPut("/api/mobile/workOrders/{woId:int}/Task", async (HttpContext context, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var task = await Body<WorkOrderTaskVM>(context.Request);
                var old = wo.WorkOrderTask.FirstOrDefault(t => t.WOTaskID == task.WOTaskID);
                if (old == null) return Fail("Task " + task.WOTaskID + " not found.", 404);
                var def = store.Lookups.Tasks.FirstOrDefault(t => t.TaskID == task.TaskID);
                old.TaskID = task.TaskID;
                old.TaskName = def?.TaskName ?? task.TaskName;
                old.Description = task.Description;
                old.TaskStartDate = task.TaskStartDate;
                old.TaskEndDate = task.TaskEndDate;
                old.Cost = task.Cost;
                old.IsComplete = task.IsComplete;
                old.CompletionDate = task.IsComplete == true ? task.CompletionDate ?? DateTime.Now : null;
                return Saved(context, wo);
            });
            app.MapDelete("/api/mobile/workOrders/{woId:int}/Task/{woTaskId:int}", (HttpContext context, int woId, int woTaskId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var task = wo.WorkOrderTask.FirstOrDefault(t => t.WOTaskID == woTaskId);
                if (task == null) return Fail("Task " + woTaskId + " not found.", 404);
                wo.WorkOrderTask.Remove(task);
                return Saved(context, wo);
            });
            app.MapPut("/api/mobile/workOrders/{woId:int}/TaskComplete/{woTaskId:int}", (HttpContext context, int woId, int woTaskId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var task = wo.WorkOrderTask.FirstOrDefault(t => t.WOTaskID == woTaskId);
                if (task == null) return Fail("Task " + woTaskId + " not found.", 404);
                task.IsComplete = true;
                task.CompletionDate = DateTime.Now;
                return Saved(context, wo);
            });

            app.MapPost("/api/mobile/workOrders/{woId:int}/Checklist", async (HttpContext context, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var item = await Body<WorkOrderCheckListVM>(context.Request);
                wo.WorkOrderCheckList = wo.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>();
                item.WOID = woId;
                item.WOCheckListID = NextId(store.WorkOrders.SelectMany(w => w.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>()).Select(c => c.WOCheckListID));
                item.SortOrder = item.SortOrder ?? (wo.WorkOrderCheckList.Max(c => c.SortOrder) ?? 0) + 1;
                wo.WorkOrderCheckList.Add(item);
                return Saved(context, wo);
            });
            app.MapPut("/api/mobile/workOrders/Checklist/{id:int}", async (HttpContext context, int id) =>
            {
                var item = await Body<WorkOrderCheckListVM>(context.Request);
                var wo = CheckListOwner(store, context, id);
                if (wo == null) return Fail("Checklist item " + id + " not found.", 404);
                var old = wo.WorkOrderCheckList.First(c => c.WOCheckListID == id);
                old.CheckListText = item.CheckListText;
                old.CheckListDesc = item.CheckListDesc;
                old.CheckListCheck1 = item.CheckListCheck1;
                old.CheckListCheck2 = item.CheckListCheck2;
                old.SortOrder = item.SortOrder ?? old.SortOrder;
                return Saved(context, wo);
            });
            app.MapDelete("/api/mobile/workOrders/Checklist/{id:int}", (HttpContext context, int id) =>
            {
                var wo = CheckListOwner(store, context, id);
                if (wo == null) return Fail("Checklist item " + id + " not found.", 404);
                wo.WorkOrderCheckList.Remove(wo.WorkOrderCheckList.First(c => c.WOCheckListID == id));
                return Saved(context, wo);
            });
            // GetTaskChecklist: the checklist lines of the tasks sent (tasks of the order's domain) whose text or description
            // holds the search text of the path; a line the order's checklist already has comes selected.
            app.MapPut("/api/mobile/workOrders/TaskChecklist/{woId:int}/{search?}", async (HttpContext context, int woId, string search) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var taskIds = await Body<List<int>>(context.Request) ?? new List<int>();
                bool holds(string text) => (text ?? string.Empty).IndexOf((search ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
                return Json(TaskChecklists(store, wo).Where(t => taskIds.Contains(t.TaskID) && (holds(t.TaskText) || holds(t.TaskDesc))).Select(t => new TaskChecklistVM
                {
                    TaskCheckListID = t.TaskCheckListID, TaskID = t.TaskID, TaskText = t.TaskText, TaskDesc = t.TaskDesc,
                    IsSelected = (wo.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>()).Any(c => string.Equals(c.CheckListText, t.TaskText, StringComparison.OrdinalIgnoreCase))
                }).ToList());
            });
            // AddTaskChecklist: the task checklist lines by id join the order's checklist, open; a text it has already is skipped.
            app.MapPut("/api/mobile/workOrders/{woId:int}/TaskList", async (HttpContext context, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var ids = (await Body<List<int>>(context.Request) ?? new List<int>()).Distinct().ToList();
                var lines = ids.Select(id => TaskChecklists(store, wo).FirstOrDefault(t => t.TaskCheckListID == id)).ToList();
                if (lines.Contains(null)) return Fail("Task checklist " + ids[lines.IndexOf(null)] + " not found.", 404);
                wo.WorkOrderCheckList = wo.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>();
                foreach (var line in lines.Where(t => !wo.WorkOrderCheckList.Any(c => string.Equals(c.CheckListText, t.TaskText, StringComparison.OrdinalIgnoreCase))))
                    wo.WorkOrderCheckList.Add(new WorkOrderCheckListVM
                    {
                        WOID = woId, WOCheckListID = NextId(store.WorkOrders.SelectMany(w => w.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>()).Select(c => c.WOCheckListID)),
                        CheckListText = line.TaskText, CheckListDesc = line.TaskDesc, CheckListCheck1 = false, CheckListCheck2 = false,
                        SortOrder = (wo.WorkOrderCheckList.Max(c => c.SortOrder) ?? 0) + 1
                    });
                return Saved(context, wo);
            });
            // CompleteWOChecklists: every item is completed (CheckListCheck2) and gets the pass mark asked for (CheckListCheck1), as the offline path does.
            app.MapPut("/api/mobile/workOrders/CompleteWOChecklist/{woId:int}", async (HttpContext context, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var model = await Body<CompleteAllChecklistVM>(context.Request) ?? new CompleteAllChecklistVM();
                foreach (var item in wo.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>())
                {
                    item.CheckListCheck1 = model.CheckListCheck1 || model.PassAll;
                    if (model.CompleteAll || model.CheckListCheck2) item.CheckListCheck2 = true;
                }
                return Saved(context, wo);
            });

            // ---- resources, time, misc costs ----
            app.MapPost("/api/mobile/workOrders/woresource", async (HttpContext context) =>
            {
                var line = await Body<WorkOrderResourceVM>(context.Request);
                var wo = Find(context, line?.WOID ?? 0);
                if (wo == null) return Missing(line?.WOID ?? 0);
                line.WOResourceID = NextResourceId(store);
                Price(line);
                wo.WorkOrderResource.Add(line);
                return Saved(context, wo);
            });
            app.MapPut("/api/mobile/workorders/woresource", async (HttpContext context) =>
            {
                var line = await Body<WorkOrderResourceVM>(context.Request);
                var wo = Find(context, line?.WOID ?? 0);
                if (wo == null) return Missing(line?.WOID ?? 0);
                var at = wo.WorkOrderResource.ToList().FindIndex(r => r.WOResourceID == line.WOResourceID);
                if (at < 0) return Fail("Resource " + line.WOResourceID + " not found.", 404);
                Price(line);
                wo.WorkOrderResource[at] = line;
                return Saved(context, wo);
            });
            // WOAddTime: a labour line for the employee, and with IsMyCrew one for each employee he supervises.
            app.MapPost("/api/mobile/workOrders/AddTime", async (HttpContext context) =>
            {
                var model = await Body<AddTimeVM>(context.Request);
                var wo = Find(context, model?.WOID ?? 0);
                if (wo == null) return Missing(model?.WOID ?? 0);
                var people = store.Lookups.Employees.Where(e => e.EmployeeID == model.ResourceID
                    || (model.IsMyCrew && e.SupervisorID == model.ResourceID && e.DomainID == wo.DomainID && e.IsActive == true)).ToList();
                if (people.Count == 0) return Fail("Employee " + model.ResourceID + " not found.", 400);
                foreach (var person in people)
                {
                    var overtime = (model.PayType ?? string.Empty).IndexOf("over", StringComparison.OrdinalIgnoreCase) >= 0;
                    var line = new WorkOrderResourceVM
                    {
                        WOID = wo.WOID, WOResourceID = NextResourceId(store), ResourceType = "Labor", ResourceID = person.EmployeeID,
                        ResourceName = person.FullName, Units = model.ActualUnits, PayType = model.PayType, ResourceDate = model.ResourceDate,
                        UnitCost = overtime && person.OverTimeRate.HasValue ? person.OverTimeRate : person.HourlyRate
                    };
                    Price(line);
                    wo.WorkOrderResource.Add(line);
                }
                return Saved(context, wo);
            });
            app.MapPost("/api/mobile/workorders/womisccost", async (HttpContext context) =>
            {
                var line = await Body<MiscCostVM>(context.Request);
                var wo = Find(context, line?.EntityID ?? 0);
                if (wo == null) return Missing(line?.EntityID ?? 0);
                line.MiscCostID = NextId(store.WorkOrders.SelectMany(w => w.WorkOrderMiscCost).Select(m => m.MiscCostID));
                PriceMisc(wo, line);
                wo.WorkOrderMiscCost.Add(line);
                return Saved(context, wo);
            });
            app.MapPut("/api/mobile/workorders/womisccost", async (HttpContext context) =>
            {
                var line = await Body<MiscCostVM>(context.Request);
                var wo = Find(context, line?.EntityID ?? 0);
                if (wo == null) return Missing(line?.EntityID ?? 0);
                var at = wo.WorkOrderMiscCost.ToList().FindIndex(m => m.MiscCostID == line.MiscCostID);
                if (at < 0) return Fail("Misc cost " + line.MiscCostID + " not found.", 404);
                PriceMisc(wo, line);
                wo.WorkOrderMiscCost[at] = line;
                return Saved(context, wo);
            });

            // ---- a work order made from another record ----
            // GetSRWorkOrderDetail: the new work order's fields read from the service request (as the
            // offline path: the mapper, the next number, the main task of the request type).
            app.MapGet("/api/mobile/serviceRequests/{srId:int}/SRWordOrderDetail", (HttpContext context, int srId) =>
            {
                var sr = store.ServiceRequests.FirstOrDefault(s => s.SRID == srId && s.DomainID == Session.Of(context).DomainID);
                if (sr == null) return Fail("Service request " + srId + " not found.", 404);
                var wo = ServiceRequestMappers.Map_ServiceRequestVM_WorkOrderVM(sr);
                wo.WONumber = WorkOrderEndpoints.NextNumber(store).NextID;
                var taskType = sr.SRTypeID.HasValue ? store.Lookups.TaskTypes.FirstOrDefault(t => t.SRTypeID == sr.SRTypeID.Value) : null;
                var task = taskType != null ? store.Lookups.Tasks.FirstOrDefault(t => t.TaskID == taskType.TaskID) : null;
                if (task != null)
                {
                    wo.MainTaskID = task.TaskID;
                    wo.MainTask = task.TaskName;
                }
                return Json(wo);
            });

            // Look-ups of the resource form: roles of a type in the domain, the names of a role, a work order's trips.
            app.MapGet("/api/mobile/lookups/Phone/ResourceRoles/{type}/{domainId:int}", (string type, int domainId) =>
                Json(store.Lookups.ResourceRoles.Where(r => string.Equals(r.ResourceType, type, StringComparison.OrdinalIgnoreCase)
                    && (r.DomainID == null || r.DomainID == domainId)).ToList()));
            app.MapGet("/api/mobile/LookUps/ResourceNamesByRole/{type}/{roleId:int}/{deptId?}", (HttpContext context, string type, int roleId, string deptId) =>
            {
                var domain = Session.Of(context).DomainID;
                int? dept = int.TryParse(deptId, out var d) ? d : (int?)null;
                IEnumerable<LookupVM> names;
                switch (type)
                {
                    case "Equipment":
                        names = store.Lookups.Equipments.Where(e => e.ResourceRoleID == roleId && e.DomainID == domain && e.IsActive == true)
                            .Select(e => new LookupVM { Id = e.EquipmentID, Text = e.EquipmentName });
                        break;
                    case "Contractor":
                        names = store.Lookups.Vendors.Where(v => v.ResourceRoleID == roleId && v.DomainID == domain && v.IsActive == true)
                            .Select(v => new LookupVM { Id = v.VendorID, Text = v.VendorName });
                        break;
                    default:
                        var role = store.Lookups.ResourceRoles.FirstOrDefault(r => r.ResourceRoleID == roleId);
                        names = store.Lookups.Employees.Where(e => e.DomainID == domain && e.IsActive == true && e.IsResource == true
                                && (role?.DepartmentID == null || e.ParentDivisionID == role.DepartmentID || e.ParentDivisionID == dept))
                            .Select(e => new LookupVM { Id = e.EmployeeID, Text = e.FullName, DepartmentId = e.ParentDivisionID });
                        break;
                }
                return Json(names.ToList());
            });
            app.MapGet("/api/mobile/lookups/Phone/WOTrips/{woId:int}", (HttpContext context, int woId) =>
                Find(context, woId) == null ? Missing(woId)
                    : Json(store.Lookups.WOTrips.Where(t => t.WOID == woId).Select(t => new LookupVM { Id = t.TripID, Text = t.TripName }).ToList()));
        }

        /// <summary>The task checklist lines of the tasks in the work order's domain.</summary>
        static IEnumerable<TaskChecklistVM> TaskChecklists(Store store, WorkOrderVM wo) =>
            (store.TaskChecklists ?? new List<TaskChecklistVM>()).Where(t => store.Lookups.Tasks.Any(k => k.TaskID == t.TaskID && k.DomainID == wo.DomainID));

        static int NextResourceId(Store store) => NextId(store.WorkOrders.SelectMany(w => w.WorkOrderResource).Select(r => r.WOResourceID));

        static WorkOrderVM CheckListOwner(Store store, HttpContext context, int id) =>
            store.WorkOrders.FirstOrDefault(w => w.DomainID == Session.Of(context).DomainID && (w.WorkOrderCheckList ?? new List<WorkOrderCheckListVM>()).Any(c => c.WOCheckListID == id));

        /// <summary>A resource line's total: its units (else the estimate) times the unit cost.</summary>
        static void Price(WorkOrderResourceVM line)
        {
            var units = line.Units ?? line.EstimatedUnits;
            line.TotalCost = units.HasValue && line.UnitCost.HasValue ? Math.Round(units.Value * line.UnitCost.Value, 2) : (double?)null;
        }

        static void PriceMisc(WorkOrderVM wo, MiscCostVM line)
        {
            line.MiscTotalCost = line.MiscUnits.HasValue && line.MiscUnitCost.HasValue ? Math.Round(line.MiscUnits.Value * line.MiscUnitCost.Value, 2) : line.MiscTotalCost;
            line.AssetName = line.AssetID.HasValue ? wo.WorkOrderAssets.FirstOrDefault(a => a.AssetID == line.AssetID)?.AssetName ?? line.AssetName : null;
        }
    }
}
