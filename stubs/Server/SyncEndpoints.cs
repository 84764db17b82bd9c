// Stand-in for the product's web API: going offline and syncing back, settings, global search. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
// Going offline (HotSpotFragment.GoOffline) reads the session domain's records in full pages
// (WorkOrders/serviceRequests/inspection PagedList), the offline asset and part lists, and the custom
// fields, options, employee roles and inspection zones the store's records carry.
using System;
using System.Collections.Generic;
using WelveVo.Helpers.Paging;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.Inspection;
using WelveVo.Models.Warehouse;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class SyncEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            // (Block bodies: an async expression lambda would bind as a RequestDelegate and drop its answer.)
            // LoadPagedWorkOrders / LoadPagedSRs: POST .../PagedList/{isSearch} a DataSourceRequest -> DataSourceResultVM of full
            // records of the session's domain, filtered, sorted by the request's Sort and paged.
            app.MapPost("/api/mobile/WorkOrders/PagedList/{isSearch}", async (HttpContext context) =>
                { return Json(Paged(store.WorkOrders.Where(w => w.DomainID == Session.Of(context).DomainID), await Body<DataSourceRequest>(context.Request), context.Request)); });
            app.MapPost("/api/mobile/serviceRequests/PagedList/{isSearch}", async (HttpContext context) =>
                { return Json(Paged(store.ServiceRequests.Where(s => s.DomainID == Session.Of(context).DomainID), await Body<DataSourceRequest>(context.Request), context.Request)); });
            // LoadPagedInspections: PagedList?sortBy=&sortDirection= (the body's Sort names the same order).
            app.MapPost("/api/mobile/inspection/PagedList", async (HttpContext context) =>
                { return Json(Paged(store.Inspections.Where(i => i.DomainID == Session.Of(context).DomainID), await Body<DataSourceRequest>(context.Request), context.Request)); });

            // OL_LoadAssets: the domain's assets as offline list rows.
            app.MapGet("/api/mobile/assetinventory/offlineassetlist", (HttpContext context) =>
                Json(store.Assets.Where(a => a.DomainID == Session.Of(context).DomainID).Select(a => new OL_AssetListVM
                {
                    AssetID = a.AssetID, ANumber = a.AssetNumber, AName = a.AssetName, Addr = a.Address?.Address1, AddrID = a.AddressID,
                    CatID = a.CategoryID, CatName = a.Category, ClassID = a.ClassID, Class = a.AMClass, DeptID = a.ParentDivisionID, Dept = a.ParentDivision,
                    PrevCount = a.PreventativeCount, CorrCount = a.CorrectiveCount, IsActive = a.IsActive == true, DomainID = a.DomainID,
                    SCodeNo = a.ScanCodeNo, ShapeFileId = a.ShapeFileId, UniqueValue = a.UniqueValue
                }).ToList()));

            // OL_LoadParts: the domain's parts with their stock, one row per part.
            app.MapGet("/api/mobile/WarehouseInventory/OfflinePartList", (HttpContext context) =>
                Json(store.Parts.Where(p => p.DomainID == Session.Of(context).DomainID).Select(p => new OL_PartListVM
                {
                    PartID = p.PartID, PNumber = p.PartNumber, PName = p.PartName, UOM = p.UOM, UOMSale = p.UOMSale, IsActive = p.IsActive,
                    ClassID = p.ClassID, CName = p.ClassName, DeptID = p.DepartmentID, DomainID = p.DomainID, AvailQty = p.AvalaibleQty,
                    WareID = p.WarehouseID, WareName = p.WarehouseName, LocID = p.LocationID?.FirstOrDefault() ?? 0, LocName = p.LocationName,
                    WareLoc = p.WarehouseLocation?.FirstOrDefault(), AvgCost = p.AvgCost ?? 0, IsKit = p.IsKit, CollectPartDetail = p.CollectPartDetail
                }).ToList()));

            // LoadCustomFields / LoadCustomFieldOptions: the fields the domain's work orders, service requests and
            // assessments carry (without record values), and their options.
            app.MapGet("/api/mobile/LookUps/OfflineCustomFields", (HttpContext context) => Json(CustomFields(store, Session.Of(context).DomainID)));
            app.MapGet("/api/mobile/LookUps/OfflineCustomFieldOptions", (HttpContext context) =>
                Json(CustomFields(store, Session.Of(context).DomainID).SelectMany(f => f.CustomFieldOptions ?? new List<CustomFieldOptionVM>()).ToList()));

            // LoadEmployeeRoles: each active resource employee of the domain in each employee role of his department
            // (a role without department: every employee of the domain).
            app.MapGet("/api/mobile/LookUps/EmployeeRoles", (HttpContext context) =>
            {
                var domain = Session.Of(context).DomainID;
                var roles = store.Lookups.ResourceRoles.Where(r => r.ResourceType == "Employee" && r.IsActive == true && (r.DomainID == null || r.DomainID == domain));
                var employees = store.Lookups.Employees.Where(e => e.DomainID == domain && e.IsActive == true && e.IsResource == true);
                return Json(roles.SelectMany(r => employees.Where(e => r.DepartmentID == null || e.ParentDivisionID == r.DepartmentID)
                    .Select(e => new EmployeeRoleVM { EmployeeRoleID = r.ResourceRoleID * 10000 + e.EmployeeID, ResourceRoleID = r.ResourceRoleID, EmployeeID = e.EmployeeID })).ToList());
            });

            // OL_FetchInspectionZones / OL_FetchInsCustomFields / OL_FetchInsCustomFieldOptions: the zones, fields and
            // options the domain's inspections carry, per inspection type.
            app.MapGet("/api/mobile/lookups/OLInspectionZones", (HttpContext context) =>
                Json(InspectionZones(store, Session.Of(context).DomainID).GroupBy(z => (z.Zone.InspectionTypeID, z.Zone.Zone))
                    .Select(g => new InspectionZoneVM { InspectionTypeID = g.Key.InspectionTypeID, InspectionZone = g.Key.Zone, SortOrder = g.First().Zone.SortOrder ?? 0, DomainID = Session.Of(context).DomainID })
                    .OrderBy(z => z.InspectionTypeID).ThenBy(z => z.SortOrder).ToList()));
            app.MapGet("/api/mobile/lookups/OLInspectionCustomFields", (HttpContext context) =>
                Json(InspectionFields(store, Session.Of(context).DomainID).Select(f => new InspectionCustomFieldVM
                {
                    InspectionFieldID = f.Field.FieldID, InspectionFieldName = f.Field.FieldName, LabelCaption = f.Field.LabelCaption, ModifiedCaption = f.Field.ModifiedCaption,
                    InspectionTypeID = f.TypeID, FieldType = f.Field.FieldType, FieldDataType = f.Field.FieldDataType, FieldLength = f.Field.FieldLength,
                    IsMandatory = f.Field.IsMandatory, IsEditable = f.Field.IsEditable, Zone = f.Zone, SortOrder = f.Field.SortOrder, IsHidden = f.Field.IsHidden, DomainID = f.Field.DomainID
                }).ToList()));
            app.MapGet("/api/mobile/lookups/OLInspectionCustomFieldOptions", (HttpContext context) =>
                Json(InspectionFields(store, Session.Of(context).DomainID).SelectMany(f => (f.Field.CustomFieldOptions ?? new List<CustomFieldOptionVM>()).Select(o => new InsCustomFieldOptionVM
                {
                    InspectionFieldOptionID = o.FieldOptionID, InspectionFieldID = f.Field.FieldID, FieldOptionValue = o.FieldOptionValue, IsActive = o.IsActive, DomainID = f.Field.DomainID
                })).ToList()));
        }

        /// <summary>Records filtered by the request's groups, sorted by its Sort (else by the query's sortBy), paged.</summary>
        static DataSourceResultVM<T> Paged<T>(IEnumerable<T> records, DataSourceRequest request, HttpRequest http)
        {
            request = request ?? new DataSourceRequest();
            var member = !string.IsNullOrEmpty(request.Sort?.Member) ? request.Sort.Member : (string)http.Query["sortBy"];
            var descending = !string.IsNullOrEmpty(request.Sort?.Member) ? request.Sort.SortDirection == ListSortDirection.Descending
                : !string.Equals(http.Query["sortDirection"], "asc", StringComparison.OrdinalIgnoreCase);
            var property = string.IsNullOrEmpty(member) ? null : typeof(T).GetProperty(member);
            if (property != null)
                records = descending ? records.OrderByDescending(r => property.GetValue(r), Comparer<object>.Default) : records.OrderBy(r => property.GetValue(r), Comparer<object>.Default);
            // The filters and the page: RecordEndpoints.Page on the records themselves (the sort is done above).
            var unsorted = new DataSourceRequest { Page = request.Page, PageSize = request.PageSize, CustomFilters = request.CustomFilters };
            var page = RecordEndpoints.Page(records.ToList(), r => r, unsorted, new DefaultHttpContext().Request);
            return new DataSourceResultVM<T> { Data = page.Data.Cast<T>().ToList(), Total = page.Total };
        }

        static List<CustomFieldVM> CustomFields(Store store, int domain) =>
            WithValues(store.WorkOrders.Where(w => w.DomainID == domain).SelectMany(w => w.CustomFields ?? new List<CustomFieldVM>())
                .Concat(store.ServiceRequests.Where(s => s.DomainID == domain).SelectMany(s => s.CustomFields ?? new List<CustomFieldVM>()))
                .Concat(store.ConditionAssessments.Where(c => c.DomainID == domain).SelectMany(c => c.CustomFields ?? new List<CustomFieldVM>())), null)
                .OrderBy(f => f.ObjectName).ThenBy(f => f.SortOrder).ToList();

        static IEnumerable<(TypeAttributeZoneVM Zone, int TypeID)> InspectionZones(Store store, int domain) =>
            store.Inspections.Where(i => i.DomainID == domain).SelectMany(i => (i.AttributeZones ?? new List<TypeAttributeZoneVM>()).Select(z => (z, i.InspectionTypeID)));

        static List<(CustomFieldVM Field, int TypeID, string Zone)> InspectionFields(Store store, int domain) =>
            InspectionZones(store, domain).SelectMany(z => (z.Zone.CustomFields ?? new List<CustomFieldVM>()).Select(f => (Field: f, z.TypeID, z.Zone.Zone)))
                .GroupBy(f => (f.Field.FieldID, f.TypeID)).Select(g => g.First()).OrderBy(f => f.TypeID).ThenBy(f => f.Field.SortOrder).ToList();
    }
}
