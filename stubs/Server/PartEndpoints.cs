// Stand-in for the product's web API: parts and warehouses: stock and non-stock parts on work orders, collect, return, transfer. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
// Stock lives in each part's PartsDetail rows (one per warehouse location; a part seeded without
// rows gets one per location from its own quantities). A row's ReceiveDetails are the serial and
// warehouse part numbers on the shelf; issuing them to a work-order line moves them to the line's
// PartsIssueDetail, and returning or deleting the line puts them back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelveVo.Helpers.Paging;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.Warehouse;
using WelveVo.Models.WorkOrder;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class PartEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            foreach (var part in store.Parts)
                Rows(part);

            WorkOrderVM Find(HttpContext context, int woId) =>
                store.WorkOrders.FirstOrDefault(w => w.WOID == woId && w.DomainID == Session.Of(context).DomainID);
            IResult Missing(int woId) => Fail("Work order " + woId + " not found.", 404);
            IEnumerable<PartVM> Parts(HttpContext context) => store.Parts.Where(p => p.DomainID == Session.Of(context).DomainID);
            (PartVM Part, PartDetailVM Row) Row(HttpContext context, int partsDetailId) =>
                Parts(context).SelectMany(p => p.PartsDetail.Select(d => (p, d))).FirstOrDefault(x => x.d.PartsDetailID == partsDetailId);
            IResult Saved(HttpContext context, WorkOrderVM wo)
            {
                wo.ModifiedDate = DateTime.Now;
                wo.ModifiedBy = Session.Of(context).User.UserID;
                return Json(wo);
            }

            // ---- stock parts ----
            // FetchPagedPartDetails: the domain's stock rows (with PartsAttached, only parts on the given assets), filtered, sorted by the path's key, paged.
            app.MapPost("/api/mobile/WarehouseInventory/PartsDetail/{sortBy}/{sortDir}", async (HttpContext context, string sortBy, string sortDir) =>
            {
                var request = await Body<DataSourceRequest>(context.Request);
                var assetIds = ((string)context.Request.Query["assetIds"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                var onAssets = store.Assets.Where(a => assetIds.Contains(a.AssetID)).SelectMany(a => a.AssetParts ?? new List<WelveVo.Models.AssetInventory.AssetPartVM>()).Select(p => p.PartID).ToList();
                var rows = Parts(context).Where(p => assetIds.Count == 0 || onAssets.Contains(p.PartID)).SelectMany(p => p.PartsDetail.Select(Copy)).ToList();
                var key = (sortBy ?? "PartName").Split('.').Last();
                var property = typeof(PartDetailVM).GetProperty(key) ?? typeof(PartDetailVM).GetProperty("PartName");
                rows = string.Equals(sortDir, "asc", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderBy(r => property.GetValue(r), Comparer<object>.Default).ToList()
                    : rows.OrderByDescending(r => property.GetValue(r), Comparer<object>.Default).ToList();
                return Json(RecordEndpoints.Page(rows, r => r, request, context.Request));
            });
            // CreateMaterialResource: stock ("Material") and non-stock ("NSMaterial") lines; stock lines issue their actual units (and collected numbers) from their row.
            app.MapPost("/api/mobile/workorders/{woId:int}/MaterialResource/{createPO:bool}", async (HttpContext context, int woId, bool createPO) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var lines = await Body<List<MaterialResourceVM>>(context.Request) ?? new List<MaterialResourceVM>();
                foreach (var line in lines)
                {
                    line.WOID = wo.WOID;
                    line.WOResourceID = NextId(store.WorkOrders.SelectMany(w => w.WorkOrderMaterial ?? new List<MaterialResourceVM>()).Select(m => m.WOResourceID));
                    line.ResourceDate = line.ResourceDate ?? DateTime.Now;
                    line.IsNonStockPart = line.ResourceType == "NSMaterial";
                    if (line.IsNonStockPart)
                    {
                        line.CanDeleteNSPart = true;
                        line.ResourceName = line.PartName = line.NSPartName;
                        line.PartNumber = line.NSPartNumber;
                    }
                    else
                    {
                        var (part, row) = Row(context, line.PartsDetailID);
                        if (part == null) return Fail("Part detail " + line.PartsDetailID + " not found.", 404);
                        line.ResourceName = part.PartName;
                        line.PartsIssueDetail = Issue(part, row, line.Units ?? 0, line.PartsIssueDetail);
                        line.AvailableQty = Available(row);
                    }
                    line.TotalCost = line.UnitCost.HasValue ? Math.Round(line.UnitCost.Value * (line.Units ?? 0), 2) : line.TotalCost;
                    wo.WorkOrderMaterial.Add(line);
                }
                return Saved(context, wo);
            });
            // DeleteMaterialResource: the line goes; a stock line's units and numbers go back to its row.
            app.MapPost("/api/mobile/workorders/{woId:int}/MaterialResource/{resourceId:int}", (HttpContext context, int woId, int resourceId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                var line = wo.WorkOrderMaterial.FirstOrDefault(m => m.WOResourceID == resourceId);
                if (line == null) return Fail("Part line " + resourceId + " not found.", 404);
                if (!line.IsNonStockPart && Row(context, line.PartsDetailID) is var (part, row) && row != null)
                    Return(row, line.Units ?? 0, line.PartsIssueDetail);
                wo.WorkOrderMaterial.Remove(line);
                return Saved(context, wo);
            });
            // UpdateMaterialResource: a line's estimate and comments.
            app.MapPut("/api/mobile/workorders/MaterialResourceBasicInfo/{resourceId:int}", async (HttpContext context, int resourceId) =>
            {
                var body = await Body<MaterialResourceVM>(context.Request);
                var line = Find(context, body?.WOID ?? 0)?.WorkOrderMaterial.FirstOrDefault(m => m.WOResourceID == resourceId);
                if (line == null) return Json(false);
                line.EstimatedUnits = body.EstimatedUnits;
                line.Comments = body.Comments;
                return Json(true);
            });
            // UpdateMaterialResourceUnits: new actual units; a stock line issues or returns the difference (and its numbers).
            app.MapPut("/api/mobile/workorders/MaterialResource/UpdateActual/{resourceId:int}", async (HttpContext context, int resourceId) =>
            {
                var body = await Body<MaterialResourceVM>(context.Request);
                var wo = Find(context, body?.WOID ?? 0);
                if (wo == null) return Missing(body?.WOID ?? 0);
                var line = wo.WorkOrderMaterial.FirstOrDefault(m => m.WOResourceID == resourceId);
                if (line == null) return Fail("Part line " + resourceId + " not found.", 404);
                if (!line.IsNonStockPart && Row(context, line.PartsDetailID) is var (part, row) && row != null)
                {
                    Return(row, line.Units ?? 0, line.PartsIssueDetail);
                    line.PartsIssueDetail = Issue(part, row, body.Units ?? 0, body.PartsIssueDetail);
                    line.AvailableQty = Available(row);
                }
                line.Units = body.Units;
                line.TotalCost = line.UnitCost.HasValue ? Math.Round(line.UnitCost.Value * (line.Units ?? 0), 2) : body.TotalCost;
                return Saved(context, wo);
            });
            // CheckAutoRevaluateInventory ("//" before the quantity is read as "/"): true when the quantity is more than the row has on hand.
            app.MapGet("/api/mobile/workorders/{woId:int}/AutoRevaluateInventory/{partId:int}/{warehouseId:int}/{locationId:int}/{quantity}", (HttpContext context, int woId, int partId, int warehouseId, int locationId, string quantity) =>
            {
                var row = Parts(context).Where(p => p.PartID == partId).SelectMany(p => p.PartsDetail).FirstOrDefault(d => d.WarehouseID == warehouseId && d.LocationID == locationId);
                return Json(row != null && double.Parse(quantity, CultureInfo.InvariantCulture) > row.InStockQty.GetValueOrDefault());
            });

            // ---- non-stock parts ----
            app.MapGet("/api/mobile/WarehouseInventory/NSPart/NextNumber", () => Json(NextNSNumber(store)));
            app.MapPost("/api/mobile/WarehouseInventory/NSPart/Create", async (HttpContext context) =>
            {
                var part = await Body<NSPartCreateVM>(context.Request);
                if (string.IsNullOrWhiteSpace(part?.NSPartName)) return Fail("A part name is required.", 400);
                if (string.IsNullOrWhiteSpace(part.NSPartNumber)) { part.NSPartNumber = NextNSNumber(store).NextID; part.IsAutoNumberAdded = true; }
                if (store.Lookups.NSParts.Any(p => p.PartNumber == part.NSPartNumber)) { part.IsAutonumberExists = true; return Json(part); }
                part.NSPartID = NextId(store.Lookups.NSParts.Select(p => p.PartID));
                var vendor = store.Lookups.Vendors?.FirstOrDefault(v => v.VendorID == part.VendorID);
                var pClass = store.Lookups.PIClasses?.FirstOrDefault(c => c.ClassID == part.ClassID);
                store.Lookups.NSParts.Add(new NonStockPartVM
                {
                    PartID = part.NSPartID, PartName = part.NSPartName, PartNumber = part.NSPartNumber, UOM = part.UOM, VendorID = part.VendorID,
                    Vendor = vendor?.VendorName, VendorSiteID = part.VendorSiteID, ClassID = part.ClassID, Class = pClass?.ClassName,
                    AccountNumber = part.AccountNumber ?? pClass?.AccountNumber
                });
                return Json(part);
            });
            // GetPIClasses: one node whose items are the domain's classes under classId (0: the roots).
            app.MapGet("/api/mobile/LookUps/Phone/TreeView/PIClass/{classId:int}", (HttpContext context, int classId) =>
            {
                var classes = store.Lookups.PIClasses.Where(c => c.DomainID == Session.Of(context).DomainID).ToList();
                return Json(new TreeVM
                {
                    id = classId,
                    items = classes.Where(c => (c.ParentClassID ?? 0) == classId).OrderBy(c => c.SortOrder).Select(c => new TreeVM
                    {
                        id = c.ClassID, text = c.ClassName, Name = c.ClassName, ParentId = c.ParentClassID, NodeType = "PIClass",
                        HasChildren = classes.Any(k => k.ParentClassID == c.ClassID)
                    }).ToList()
                });
            });
            // GetAccountNumbers: the account numbers of the domain's warehouses and part classes.
            app.MapGet("/api/mobile/LookUps/Phone/AccountNumber/{domainId:int}/{module}", (int domainId, string module) =>
                Json(store.Lookups.Warehouses.Where(w => w.DomainID == domainId).Select(w => w.AccountNumber)
                    .Concat(store.Lookups.PIClasses.Where(c => c.DomainID == domainId).Select(c => c.AccountNumber))
                    .Where(a => !string.IsNullOrEmpty(a)).Distinct().OrderBy(a => a)
                    .Select((a, i) => new AccountNumberVM { AccountNumberID = i + 1, AccountNumber = a }).ToList()));

            // ---- serial and warehouse part numbers, stock, transfer ----
            // GetCollectPartDetailsEntity: the part's numbers on the shelf.
            app.MapGet("/api/mobile/WarehouseInventory/CollectPartDetails/{partId:int}", (HttpContext context, int partId) =>
                Json(Parts(context).Where(p => p.PartID == partId).SelectMany(p => p.PartsDetail).SelectMany(d => d.ReceiveDetails ?? new List<PartReceiveDetailVM>())
                    .Select(r => new CollectPartDTO { ID = r.PartReceiveDetailID, SerialNumber = r.SerialNo, WarehousePartNumber = r.WarehousePartNo, PartID = partId }).ToList()));
            // GetCollectPartDetailsForReturn: the numbers the work order's lines of that row have issued.
            app.MapGet("/api/mobile/WarehouseInventory/Return/CollectPartDetails/{partsDetailId:int}/{woId:int}", (HttpContext context, int partsDetailId, int woId) =>
            {
                var wo = Find(context, woId);
                if (wo == null) return Missing(woId);
                return Json(wo.WorkOrderMaterial.Where(m => m.PartsDetailID == partsDetailId && !m.IsNonStockPart)
                    .SelectMany(m => (m.PartsIssueDetail ?? new List<PartIssueDetailVM>()).Select(d => new CollectPartDTO { ID = d.PartIssueDetailID, SerialNumber = d.SerialNo, WarehousePartNumber = d.WarehousePartNo, PartID = m.ResourceID })).ToList());
            });
            // UpdateInStock: a stock adjustment of one row (received numbers go on the shelf, issued ones come off).
            app.MapPut("/api/mobile/WarehouseInventory/Part/UpdateStock/{partsDetailId:int}", async (HttpContext context, int partsDetailId) =>
            {
                var body = await Body<UpdateInventoryVM>(context.Request);
                var (part, row) = Row(context, partsDetailId);
                if (row == null) return Fail("Part detail " + partsDetailId + " not found.", 404);
                row.InStockQty = body.NewQty != 0 || body.DifferenceQty == 0 ? body.NewQty : row.InStockQty.GetValueOrDefault() + body.DifferenceQty;
                foreach (var r in body.PartReceiveDetail ?? new List<PartReceiveDetailVM>())
                {
                    r.PartReceiveDetailID = NextReceiveId(store);
                    row.ReceiveDetails.Add(r);
                }
                foreach (var i in body.PartsIssueDetail ?? new List<PartIssueDetailVM>())
                    row.ReceiveDetails.RemoveAll(r => r.SerialNo == i.SerialNo && r.WarehousePartNo == i.WarehousePartNo);
                Totals(part);
                return Json(Copy(row));
            });
            // TransferPart: moves TransferQty (and the chosen numbers) from a row to the row of the target warehouse and location, made if missing.
            app.MapPut("/api/mobile/WarehouseInventory/Part/TransferPart/{partId:int}", async (HttpContext context, int partId) =>
            {
                var body = await Body<PartTransferVM>(context.Request);
                var part = Parts(context).FirstOrDefault(p => p.PartID == partId);
                var from = part?.PartsDetail.FirstOrDefault(d => d.PartsDetailID == body.PartsDetailId);
                if (from == null) return Fail("Part detail " + body?.PartsDetailId + " not found.", 404);
                if (body.TransferQty <= 0 || body.TransferQty > Available(from)) return Fail("The transfer quantity is more than is available.", 400);
                var to = part.PartsDetail.FirstOrDefault(d => d.WarehouseID == body.TransferWarehouseId && d.LocationID == body.TransferLocationId);
                if (to == null)
                {
                    to = Copy(from);
                    to.PartsDetailID = NextId(store.Parts.SelectMany(p => p.PartsDetail).Select(d => d.PartsDetailID));
                    to.WarehouseID = body.TransferWarehouseId;
                    to.LocationID = body.TransferLocationId;
                    to.WarehouseName = store.Lookups.Warehouses.FirstOrDefault(w => w.WarehouseID == to.WarehouseID)?.WarehouseName;
                    to.LocationName = store.Lookups.PILocations.FirstOrDefault(l => l.LocationID == to.LocationID)?.LocationName;
                    to.InStockQty = 0;
                    to.ReservedQty = 0;
                    to.ReceiveDetails = new List<PartReceiveDetailVM>();
                    part.PartsDetail.Add(to);
                }
                from.InStockQty -= body.TransferQty;
                to.InStockQty += body.TransferQty;
                foreach (var i in body.PartsIssueDetail ?? new List<PartIssueDetailVM>())
                {
                    var moved = from.ReceiveDetails.FirstOrDefault(r => r.SerialNo == i.SerialNo && r.WarehousePartNo == i.WarehousePartNo);
                    if (moved == null) continue;
                    from.ReceiveDetails.Remove(moved);
                    to.ReceiveDetails.Add(moved);
                }
                Totals(part);
                return Json(new List<PartDetailVM> { Copy(from), Copy(to) });
            });
        }

        /// <summary>A part's stock rows: seeded ones get the part's fields they leave out; a part without rows gets one per location.</summary>
        static void Rows(PartVM part)
        {
            if (part.PartsDetail == null || !part.PartsDetail.Any())
                part.PartsDetail = (part.LocationID ?? new List<int>()).Select((location, i) => new PartDetailVM
                {
                    PartsDetailID = part.PartID * 10 + i + 1, LocationID = location, LocationName = part.LocationName,
                    InStockQty = part.InStockQty, ReservedQty = part.ReservedQty
                }).ToList();
            foreach (var row in part.PartsDetail)
            {
                row.PartID = part.PartID;
                row.PartName = part.PartName;
                row.PartNumber = part.PartNumber;
                row.WarehouseID = row.WarehouseID == 0 ? part.WarehouseID : row.WarehouseID;
                row.WarehouseName = row.WarehouseName ?? part.WarehouseName;
                row.IsActive = part.IsActive;
                row.UOM = part.UOM;
                row.UOMSale = part.UOMSale;
                row.AvgCost = part.AvgCost;
                row.CostMethod = part.CostMethod;
                row.Manufacturer = part.Manufacturer;
                row.ModelNumber = part.ModelNumber;
                row.ClassID = part.ClassID ?? 0;
                row.ClassName = part.ClassName;
                row.CollectPartDetail = part.CollectPartDetail;
                row.IsKit = part.IsKit;
                row.IsConsumable = part.IsConsumable;
                row.ReceiveDetails = row.ReceiveDetails ?? new List<PartReceiveDetailVM>();
                row.IssueDetails = new List<PartIssueDetailVM>();
            }
        }

        /// <summary>A row as answered: its on-hand figures without the shelf's numbers.</summary>
        static PartDetailVM Copy(PartDetailVM row)
        {
            var copy = row.Clone();
            copy.AvailQty = Available(row);
            copy.IssueDetails = new List<PartIssueDetailVM>();
            copy.ReceiveDetails = new List<PartReceiveDetailVM>();
            return copy;
        }

        static double Available(PartDetailVM row) => Math.Max(0, row.InStockQty.GetValueOrDefault() - row.ReservedQty);

        /// <summary>Takes units off the row and the chosen numbers off its shelf; answers the issued numbers.</summary>
        static List<PartIssueDetailVM> Issue(PartVM part, PartDetailVM row, double units, IEnumerable<PartIssueDetailVM> chosen)
        {
            row.InStockQty -= units;
            var issued = new List<PartIssueDetailVM>();
            foreach (var d in (chosen ?? new List<PartIssueDetailVM>()).Where(d => !string.IsNullOrWhiteSpace(d.SerialNo) || !string.IsNullOrWhiteSpace(d.WarehousePartNo)))
            {
                var shelf = row.ReceiveDetails.FirstOrDefault(r => r.SerialNo == d.SerialNo && r.WarehousePartNo == d.WarehousePartNo);
                if (shelf != null) row.ReceiveDetails.Remove(shelf);
                issued.Add(new PartIssueDetailVM
                {
                    PartIssueDetailID = shelf?.PartReceiveDetailID ?? 0, SerialNo = d.SerialNo, WarehousePartNo = d.WarehousePartNo, QtyIssued = 1,
                    PartID = part.PartID, WarehouseID = row.WarehouseID, LocationID = row.LocationID, WarehouseName = row.WarehouseName, LocationName = row.LocationName,
                    IssueDate = DateTime.Now, IssueCost = part.AvgCost.GetValueOrDefault()
                });
            }
            Totals(part);
            return issued;
        }

        /// <summary>Puts a line's units and numbers back on the row.</summary>
        static void Return(PartDetailVM row, double units, IEnumerable<PartIssueDetailVM> issued)
        {
            row.InStockQty += units;
            foreach (var d in issued ?? new List<PartIssueDetailVM>())
                if (!row.ReceiveDetails.Any(r => r.SerialNo == d.SerialNo && r.WarehousePartNo == d.WarehousePartNo))
                    row.ReceiveDetails.Add(new PartReceiveDetailVM { PartReceiveDetailID = d.PartIssueDetailID, SerialNo = d.SerialNo, WarehousePartNo = d.WarehousePartNo, QtyReceived = 1 });
        }

        /// <summary>The part's totals follow its rows.</summary>
        static void Totals(PartVM part)
        {
            part.InStockQty = part.PartsDetail.Sum(d => d.InStockQty.GetValueOrDefault());
            part.AvalaibleQty = part.PartsDetail.Sum(Available);
            part.TotalAvailableQty = part.AvalaibleQty;
        }

        static int NextReceiveId(Store store) =>
            NextId(store.Parts.SelectMany(p => p.PartsDetail).SelectMany(d => d.ReceiveDetails).Select(r => r.PartReceiveDetailID)
                .Concat(store.WorkOrders.SelectMany(w => w.WorkOrderMaterial ?? new List<MaterialResourceVM>()).SelectMany(m => m.PartsIssueDetail ?? new List<PartIssueDetailVM>()).Select(i => i.PartIssueDetailID)));

        /// <summary>"NS-" and one more than the highest number of the non-stock parts.</summary>
        static AutoNumberFormatVM NextNSNumber(Store store) => NextNumber("NS-", store.Lookups.NSParts.Select(p => p.PartNumber), false);
    }
}
