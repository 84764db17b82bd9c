// Stand-in for the product's web API: inspections and condition assessments: create, edit, status, attributes, ratings. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
// An inspection type's attribute zones, an assessment type's condition lines and custom fields are
// the ones the domain's stored records of that type carry (their values left out).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.Inspection;
using WelveVo.Models.WorkOrder;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class InspectionEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            // The types' templates stay those of the seed even when its records are deleted.
            var seededInspections = store.Inspections.ToList();
            var seededAssessments = store.ConditionAssessments.ToList();
            List<TypeAttributeZoneVM> Zones(int domainId, int typeId) => TypeZones(seededInspections.Concat(store.Inspections), domainId, typeId);
            List<AssessmentDetailVM> Conditions(int domainId, int typeId) => TypeConditions(seededAssessments.Concat(store.ConditionAssessments), domainId, typeId);
            InspectionVM Inspection(HttpContext context, int id) =>
                store.Inspections.FirstOrDefault(i => i.InspectionID == id && i.DomainID == Session.Of(context).DomainID);
            ConditionAssessmentVM Assessment(HttpContext context, int id) =>
                store.ConditionAssessments.FirstOrDefault(c => c.AssesmentID == id && c.DomainID == Session.Of(context).DomainID);
            bool Mine(HttpContext context, int? assignedTo, int? supervisor) =>
                !(bool.TryParse(context.Request.Query["isUserIdRequired"], out var mine) && mine)
                || assignedTo == Session.Of(context).User.EmployeeID || supervisor == Session.Of(context).User.EmployeeID;

            // ---- Inspections ----
            app.MapPost("/api/mobile/Inspection/Phone/PagedList", async (HttpContext context) =>
            {
                var records = store.Inspections.Where(i => i.DomainID == Session.Of(context).DomainID && Mine(context, i.AssignedTo, i.Supervisor));
                return Json(RecordEndpoints.Page(records, InspectionMapper.Map_InspectionVM_InspectionListVM, await Body<DataSourceRequest>(context.Request), context.Request));
            });
            app.MapGet("/api/mobile/Inspection/nextnumber", () => Json(NextNumber("INS-", store.Inspections.Select(i => i.InspectionNumber))));
            app.MapGet("/api/mobile/Inspection/{id:int}", (HttpContext context, int id) =>
                Inspection(context, id) is InspectionVM found ? Json(found) : Fail("Inspection " + id + " not found.", 404));

            app.MapPost("/api/mobile/Inspection/Create", async (HttpContext context) =>
            {
                var inspection = await Body<InspectionVM>(context.Request);
                inspection.InspectionID = NextId(store.Inspections.Select(i => i.InspectionID));
                inspection.DomainID = Session.Of(context).DomainID;
                if (string.IsNullOrWhiteSpace(inspection.InspectionNumber) || store.Inspections.Any(i => i.InspectionNumber == inspection.InspectionNumber))
                {
                    inspection.InspectionNumber = NextNumber("INS-", store.Inspections.Select(i => i.InspectionNumber)).NextID;
                    inspection.IsNumberUpdated = true;
                    inspection.UpdatedNumber = inspection.InspectionNumber;
                }
                inspection.InspectionDate = inspection.InspectionDate ?? DateTime.Now;
                inspection.LastInsertedID = inspection.InspectionID;
                Derive(store, Session.Of(context), inspection);
                store.Inspections.Add(inspection);
                return Json(inspection);
            });

            // UpdateInspection (header, status, attributes): the stored record becomes the one sent, in its domain.
            app.MapPut("/api/mobile/Inspection/update", async (HttpContext context) =>
            {
                var inspection = await Body<InspectionVM>(context.Request);
                var stored = Inspection(context, inspection.InspectionID);
                if (stored == null) return Fail("Inspection " + inspection.InspectionID + " not found.", 404);
                inspection.DomainID = stored.DomainID;
                inspection.WorkOrders = inspection.WorkOrders ?? stored.WorkOrders;
                inspection.CommentsVM = inspection.CommentsVM ?? stored.CommentsVM;
                Derive(store, Session.Of(context), inspection);
                store.Inspections[store.Inspections.IndexOf(stored)] = inspection;
                return Json(inspection);
            });
            app.MapDelete("/api/mobile/inspection/{id:int}", (HttpContext context, int id) =>
                Inspection(context, id) is InspectionVM found ? Json(store.Inspections.Remove(found)) : Fail("Inspection " + id + " not found.", 404));

            // AddWOToInspection (also replayed from the offline queue): the work orders join the inspection's list.
            app.MapPost("/api/mobile/inspection/Test", async (HttpContext context) =>
            {
                var test = await Body<WorkOrderTestVM>(context.Request) ?? new WorkOrderTestVM();
                var inspection = Inspection(context, test.TestId);
                if (inspection == null) return Fail("Inspection " + test.TestId + " not found.", 404);
                var linked = Linked(store, inspection.DomainID, inspection.WorkOrders, test);
                if (linked == null) return Fail("Work order " + string.Join(", ", test.WOIds ?? new List<int>()) + " not found.", 404);
                inspection.WorkOrders = linked;
                return Json(inspection);
            });

            app.MapGet("/api/mobile/Inspection/AttributeZones/{typeId:int}", (HttpContext context, int typeId) =>
                Json(Zones(Session.Of(context).DomainID, typeId)));

            // CreateFromAsset: one inspection of the type per asset of the domain.
            app.MapPost("/api/mobile/inspection/CreateFromAsset", async (HttpContext context) =>
            {
                var model = await Body<CAInsFromAssetVM>(context.Request);
                var session = Session.Of(context);
                var created = new List<CAInsInfoVM>();
                foreach (var asset in store.Assets.Where(a => a.DomainID == session.DomainID && (model.AssetIDs ?? new int[0]).Contains(a.AssetID)))
                {
                    var inspection = new InspectionVM
                    {
                        InspectionID = NextId(store.Inspections.Select(i => i.InspectionID)),
                        InspectionNumber = NextNumber("INS-", store.Inspections.Select(i => i.InspectionNumber)).NextID,
                        InspectionTypeID = model.TypeID,
                        AssetID = asset.AssetID,
                        DomainID = session.DomainID,
                        InspectionDate = DateTime.Now,
                        AttributeZones = Zones(session.DomainID, model.TypeID)
                    };
                    Derive(store, session, inspection);
                    store.Inspections.Add(inspection);
                    created.Add(new CAInsInfoVM { EntityID = inspection.InspectionID, Number = inspection.InspectionNumber, Date = inspection.InspectionDate, AssetName = inspection.AssetName, Type = inspection.InspectionTypeName });
                }
                return Json(created);
            });

            // ---- Condition assessments ----
            app.MapPost("/api/mobile/ConditionAssessments/Phone/PagedList", async (HttpContext context) =>
            {
                var records = store.ConditionAssessments.Where(c => c.DomainID == Session.Of(context).DomainID && Mine(context, c.AssignedTo, c.Supervisor));
                return Json(RecordEndpoints.Page(records, ConditionAssessmentMapper.Map_ConditionAssesmentVM_ConditionAssesmentListVM, await Body<DataSourceRequest>(context.Request), context.Request));
            });
            app.MapGet("/api/mobile/ConditionAssessments/nextNumber", () => Json(NextNumber("CA-", store.ConditionAssessments.Select(c => c.AssesmentNumber))));
            app.MapGet("/api/mobile/ConditionAssessments/{id:int}", (HttpContext context, int id) =>
                Assessment(context, id) is ConditionAssessmentVM found ? Json(found) : Fail("Condition assessment " + id + " not found.", 404));
            app.MapGet("/api/mobile/ConditionAssessments/ConditionDetails/{typeId:int}", (HttpContext context, int typeId) =>
                Json(Conditions(Session.Of(context).DomainID, typeId)));
            app.MapGet("/api/mobile/ConditionAssessments/LatestCA/{assetId:int}/{typeId:int}", (HttpContext context, int assetId, int typeId) =>
                Json(store.ConditionAssessments.Where(c => c.DomainID == Session.Of(context).DomainID && c.AssetID == assetId && c.AssesmentTypeID == typeId)
                    .OrderByDescending(c => c.AssesmentDate).FirstOrDefault()));

            app.MapPost("/api/mobile/ConditionAssessments", async (HttpContext context) =>
            {
                var assessment = await Body<ConditionAssessmentVM>(context.Request);
                var session = Session.Of(context);
                assessment.AssesmentID = NextId(store.ConditionAssessments.Select(c => c.AssesmentID));
                assessment.DomainID = session.DomainID;
                if (string.IsNullOrWhiteSpace(assessment.AssesmentNumber) || store.ConditionAssessments.Any(c => c.AssesmentNumber == assessment.AssesmentNumber))
                {
                    assessment.AssesmentNumber = NextNumber("CA-", store.ConditionAssessments.Select(c => c.AssesmentNumber)).NextID;
                    assessment.IsNumberUpdated = true;
                }
                Derive(store, session, assessment);
                store.ConditionAssessments.Add(assessment);
                return Json(assessment);
            });
            app.MapPut("/api/mobile/ConditionAssessments", async (HttpContext context) =>
            {
                var assessment = await Body<ConditionAssessmentVM>(context.Request);
                var stored = Assessment(context, assessment.AssesmentID);
                if (stored == null) return Fail("Condition assessment " + assessment.AssesmentID + " not found.", 404);
                assessment.DomainID = stored.DomainID;
                assessment.WorkOrders = assessment.WorkOrders ?? stored.WorkOrders;
                assessment.CommentsVM = assessment.CommentsVM ?? stored.CommentsVM;
                Derive(store, Session.Of(context), assessment);
                store.ConditionAssessments[store.ConditionAssessments.IndexOf(stored)] = assessment;
                return Json(assessment);
            });
            // AddWOToConditionAssessment: the work orders join the assessment's list.
            app.MapPost("/api/mobile/ConditionAssessments/Test", async (HttpContext context) =>
            {
                var test = await Body<WorkOrderTestVM>(context.Request) ?? new WorkOrderTestVM();
                var assessment = Assessment(context, test.TestId);
                if (assessment == null) return Fail("Condition assessment " + test.TestId + " not found.", 404);
                var linked = Linked(store, assessment.DomainID, assessment.WorkOrders, test);
                if (linked == null) return Fail("Work order " + string.Join(", ", test.WOIds ?? new List<int>()) + " not found.", 404);
                assessment.WorkOrders = linked;
                return Json(assessment);
            });
            // CanDelete: an assessment with work orders linked to it stays.
            app.MapGet("/api/mobile/ConditionAssessments/CanDelete/{id:int}", (HttpContext context, int id) =>
                Assessment(context, id) is ConditionAssessmentVM found ? Json(!(found.WorkOrders ?? new List<WelveVo.Models.WorkOrder.WorkOrderListVM>()).Any()) : Fail("Condition assessment " + id + " not found.", 404));
            app.MapDelete("/api/mobile/ConditionAssessments/{id:int}", (HttpContext context, int id) =>
                Assessment(context, id) is ConditionAssessmentVM found ? Json(store.ConditionAssessments.Remove(found)) : Fail("Condition assessment " + id + " not found.", 404));

            app.MapPost("/api/mobile/ConditionAssessments/createFromAsset", async (HttpContext context) =>
            {
                var model = await Body<CAInsFromAssetVM>(context.Request);
                var session = Session.Of(context);
                var created = new List<CAInsInfoVM>();
                foreach (var asset in store.Assets.Where(a => a.DomainID == session.DomainID && (model.AssetIDs ?? new int[0]).Contains(a.AssetID)))
                {
                    var assessment = new ConditionAssessmentVM
                    {
                        AssesmentID = NextId(store.ConditionAssessments.Select(c => c.AssesmentID)),
                        AssesmentNumber = NextNumber("CA-", store.ConditionAssessments.Select(c => c.AssesmentNumber)).NextID,
                        AssesmentTypeID = model.TypeID,
                        AssetID = asset.AssetID,
                        DomainID = session.DomainID,
                        AssesmentDate = DateTime.Now,
                        CAAssessmentDetails = Conditions(session.DomainID, model.TypeID)
                    };
                    Derive(store, session, assessment);
                    store.ConditionAssessments.Add(assessment);
                    created.Add(new CAInsInfoVM { EntityID = assessment.AssesmentID, Number = assessment.AssesmentNumber, Date = assessment.AssesmentDate, AssetName = assessment.AssetName, Type = assessment.AssesmentTypeName });
                }
                return Json(created);
            });

            // FetchCustomFields("ConditionAssesment", id, typeId): the fields the domain's assessments of that type carry, with the values of assessment id.
            app.MapGet("/api/mobile/LookUps/{entityId:int?}/CustomFields/ConditionAssesment", (HttpContext context, int? entityId) =>
            {
                var session = Session.Of(context);
                var typeId = int.TryParse(context.Request.Query["typeId"], out var t) ? t : (int?)null;
                var record = entityId.HasValue ? Assessment(context, entityId.Value) : null;
                var fields = WithValues(seededAssessments.Concat(store.ConditionAssessments).Where(c => c.DomainID == session.DomainID).SelectMany(c => c.CustomFields ?? new List<CustomFieldVM>())
                    .Where(f => f.AssesmentTypeID == null || f.AssesmentTypeID == typeId), record?.CustomFields);
                return Json(fields);
            });
        }

        /// <summary>The linked work orders with those the test names (WOIds, WOId) added, or null when one is not in the domain.</summary>
        static List<WorkOrderListVM> Linked(Store store, int domainId, IEnumerable<WorkOrderListVM> linked, WorkOrderTestVM test)
        {
            var found = (test.WOIds ?? new List<int>()).Append(test.WOId).Where(id => id > 0).Distinct()
                .Select(id => store.WorkOrders.FirstOrDefault(w => w.WOID == id && w.DomainID == domainId)).ToList();
            if (found.Count == 0 || found.Contains(null)) return null;
            var list = (linked ?? new List<WorkOrderListVM>()).ToList();
            list.AddRange(found.Where(w => list.All(l => l.WOID != w.WOID)).Select(WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM));
            return list;
        }

        static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        /// <summary>The attribute zones of an inspection type: those its stored inspections carry, fields without values.</summary>
        static List<TypeAttributeZoneVM> TypeZones(IEnumerable<InspectionVM> records, int domainId, int typeId) =>
            records.Where(i => i.DomainID == domainId && i.InspectionTypeID == typeId).SelectMany(i => i.AttributeZones ?? new List<TypeAttributeZoneVM>())
                .GroupBy(z => z.Zone).Select(g => new TypeAttributeZoneVM
                {
                    Zone = g.Key,
                    InspectionTypeID = typeId,
                    SortOrder = g.First().SortOrder,
                    CustomFields = WithValues(g.SelectMany(z => z.CustomFields ?? new List<CustomFieldVM>()), null)
                }).OrderBy(z => z.SortOrder).ToList();

        /// <summary>The condition lines of an assessment type: those its stored assessments rate, unrated.</summary>
        static List<AssessmentDetailVM> TypeConditions(IEnumerable<ConditionAssessmentVM> records, int domainId, int typeId) =>
            records.Where(c => c.DomainID == domainId && c.AssesmentTypeID == typeId).SelectMany(c => c.CAAssessmentDetails ?? new List<AssessmentDetailVM>())
                .Where(d => d.Condition != null).GroupBy(d => d.ConditionID)
                .Select(g => new AssessmentDetailVM { ConditionID = g.Key, Condition = Copy(g.First().Condition) })
                .OrderBy(d => d.Condition.SortOrder).ToList();

        static (string Status, string Color) Status(List<OptionVM> options, string status)
        {
            var option = (options ?? new List<OptionVM>()).FirstOrDefault(o => string.Equals(o.OptionID, status, StringComparison.OrdinalIgnoreCase) || string.Equals(o.OptionValue, status, StringComparison.OrdinalIgnoreCase))
                ?? (string.IsNullOrEmpty(status) ? (options ?? new List<OptionVM>()).FirstOrDefault(o => o.IsDefault) : null);
            return option != null ? (option.OptionID, option.Color) : (status, null);
        }

        static string EmployeeName(Store store, int? id) => id > 0 ? store.Lookups.Employees.FirstOrDefault(e => e.EmployeeID == id)?.FullName : null;

        /// <summary>The names, colours and asset the lists and the detail show, read from the look-ups and the assets.</summary>
        static void Derive(Store store, Session session, InspectionVM inspection)
        {
            (inspection.InspectionStatus, inspection.InspectionStatusColor) = Status(store.Lookups.InspectionStatus, inspection.InspectionStatus);
            inspection.InspectionStatusInitial = string.IsNullOrEmpty(inspection.InspectionStatus) ? null : inspection.InspectionStatus.Substring(0, 1);
            inspection.InspectionTypeName = store.Lookups.InspectionTypes.FirstOrDefault(t => t.InspectionTypeID == inspection.InspectionTypeID)?.InspectionType ?? inspection.InspectionTypeName;
            inspection.InspectionAssets = inspection.InspectionAssets ?? new List<InspectionAssetVM>();
            if (inspection.AssetID == 0 && inspection.InspectionAssets.Any())
                inspection.AssetID = inspection.InspectionAssets[0].AssetID;
            var asset = store.Assets.FirstOrDefault(a => a.AssetID == inspection.AssetID && a.DomainID == inspection.DomainID);
            inspection.Asset = asset != null ? JsonConvert.DeserializeObject<CommonAssetVM>(JsonConvert.SerializeObject(asset)) : (inspection.Asset ?? new CommonAssetVM());
            inspection.AssetName = inspection.Asset.AssetName ?? inspection.AssetName;
            if (asset != null && !inspection.InspectionAssets.Any())
                inspection.InspectionAssets.Add(JsonConvert.DeserializeObject<InspectionAssetVM>(JsonConvert.SerializeObject(asset)));
            foreach (var a in inspection.InspectionAssets)
                a.InspectionID = inspection.InspectionID;
            inspection.LeadWorkerName = inspection.Employee = EmployeeName(store, inspection.AssignedTo);
            inspection.SupervisorName = EmployeeName(store, inspection.Supervisor);
            inspection.AttributeZones = (inspection.AttributeZones ?? new List<TypeAttributeZoneVM>()).ToList();
            foreach (var data in inspection.AttributeZones.SelectMany(z => z.CustomFields ?? new List<CustomFieldVM>()).SelectMany(f => f.CustomFieldData ?? new List<CustomFieldDataVM>()))
            {
                data.RecordID = inspection.InspectionID;
                data.DomainID = inspection.DomainID;
            }
            inspection.ModifiedBy = session.User.UserName;
            inspection.ModifiedDate = DateTime.Now;
        }

        static void Derive(Store store, Session session, ConditionAssessmentVM assessment)
        {
            (assessment.CAStatus, assessment.CAStatusColor) = Status(store.Lookups.CAStatus, assessment.CAStatus);
            assessment.AssesmentTypeName = store.Lookups.AssesmentTypes.FirstOrDefault(t => t.AssesmentTypeID == assessment.AssesmentTypeID)?.AssesmentType ?? assessment.AssesmentTypeName;
            var asset = store.Assets.FirstOrDefault(a => a.AssetID == assessment.AssetID && a.DomainID == assessment.DomainID);
            assessment.Asset = asset != null ? JsonConvert.DeserializeObject<CAAssetVM>(JsonConvert.SerializeObject(asset)) : (assessment.Asset ?? new CAAssetVM());
            assessment.AssetName = assessment.Asset.AssetName ?? assessment.AssetName;
            assessment.EmployeeName = EmployeeName(store, assessment.AssignedTo);
            assessment.SupervisorName = EmployeeName(store, assessment.Supervisor);
            if (assessment.AssesmentDate == default) assessment.AssesmentDate = DateTime.Now;
            assessment.CAAssessmentDetails = (assessment.CAAssessmentDetails ?? new List<AssessmentDetailVM>()).ToList();
            var nextDetailId = store.ConditionAssessments.SelectMany(c => c.CAAssessmentDetails ?? new List<AssessmentDetailVM>()).Select(d => d.AssesmentDetailID).DefaultIfEmpty(0).Max();
            foreach (var detail in assessment.CAAssessmentDetails)
            {
                detail.AssesmentID = assessment.AssesmentID;
                if (detail.AssesmentDetailID == 0) detail.AssesmentDetailID = ++nextDetailId;
                detail.WeightedACI = detail.ConditionValue.HasValue && detail.Condition?.Weightage != null ? detail.ConditionValue * detail.Condition.Weightage / 100 : null;
            }
            assessment.CustomFields = (assessment.CustomFields ?? new List<CustomFieldVM>()).ToList();
            foreach (var data in assessment.CustomFields.SelectMany(f => f.CustomFieldData ?? new List<CustomFieldDataVM>()))
            {
                data.RecordID = assessment.AssesmentID;
                data.DomainID = assessment.DomainID;
            }
            assessment.ModifiedDate = DateTime.Now;
        }
    }
}
