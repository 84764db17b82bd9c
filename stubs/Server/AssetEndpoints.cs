// Stand-in for the product's web API: assets: tree, list, scan, detail, create/edit, meter readings. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
// Tree nodes (TreeView/Category|Class/{parentId}, 0 = top level) are the domain's categories or classes;
// a tree filter (an item of FilterType "Tree Filter" on CategoryID/ClassID) and AssetCount take the
// node with everything below it. Meter readings live with the app (started empty); a reading of a
// meter type with IsHigher must not be lower than the asset's latest earlier one of that type, taken
// since that meter's last reset (ResetReading). The asset detail carries the feature service's
// feature whose FACILITYID is the asset's number (GISVariables), when there is one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelveVo.Helpers.Filters;
using WelveVo.Mappers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using WelveVo.Models.WorkOrder;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class AssetEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            var readings = new List<AssetReadingVM>();
            // A reset keeps the highest reading id of its moment: readings up to it no longer bind later ones.
            var resets = new List<(int AssetID, string MeterType, int LastID)>();
            int NextReadingId() => NextId(readings.Select(r => r.AssetReadingID).Concat(resets.Select(r => r.LastID)));
            int Domain(HttpContext c) => Session.Of(c).DomainID;
            IEnumerable<AssetVM> Assets(HttpContext c) => store.Assets.Where(a => a.DomainID == Domain(c));
            AssetVM Find(HttpContext c, int id) => Assets(c).FirstOrDefault(a => a.AssetID == id);

            // Categories (a location tree) and classes: the nodes under parentId (0: the top level).
            List<(int Id, int? Parent, string Text, bool PM)> Categories(HttpContext c) => store.Lookups.Categories
                .Where(x => x.DomainID == Domain(c)).Select(x => (x.CategoryID, x.ParentCategoryID, x.CategoryName, false)).ToList();
            List<(int Id, int? Parent, string Text, bool PM)> Classes(HttpContext c) => store.Lookups.Classes
                .Where(x => x.DomainID == null || x.DomainID == Domain(c)).Select(x => (x.ClassID, x.ParentClassID, x.ClassName, x.PMRequired)).ToList();
            IResult Tree(List<(int Id, int? Parent, string Text, bool PM)> nodes, int parentId, string type) => Json(new TreeVM
            {
                id = parentId,
                items = nodes.Where(n => (n.Parent ?? 0) == parentId).OrderBy(n => n.Text).Select(n => new TreeVM
                {
                    id = n.Id, text = n.Text, Name = n.Text, ParentId = n.Parent, NodeType = type, PMRequired = n.PM,
                    HasChildren = nodes.Any(k => k.Parent == n.Id), Level = Depth(nodes, n.Id)
                }).ToList()
            });
            app.MapGet("/api/mobile/LookUps/Phone/TreeView/Category/{parentId:int}", (HttpContext c, int parentId) => Tree(Categories(c), parentId, "Category"));
            app.MapGet("/api/mobile/LookUps/Phone/TreeView/Class/{parentId:int}", (HttpContext c, int parentId) => Tree(Classes(c), parentId, "Class"));

            // AssetCount/{Location|Class}/{id}: the domain's assets in the node or below it.
            app.MapGet("/api/mobile/AssetInventory/Phone/AssetCount/{treeType}/{id:int}", (HttpContext c, string treeType, int id) =>
            {
                var isClass = string.Equals(treeType, "Class", StringComparison.OrdinalIgnoreCase);
                var ids = Below(isClass ? Classes(c) : Categories(c), id);
                return Json(Assets(c).Count(a => ids.Contains(isClass ? a.ClassID : a.CategoryID)));
            });

            // PagedList?sortBy=&sortDirection=: tree filters take their node's subtree, the rest as the record lists do.
            app.MapPost("/api/mobile/Assetinventory/Phone/PagedList", async (HttpContext c) =>
            {
                var request = await Body<WelveVo.Models.Common.DataSourceRequest>(c.Request) ?? new WelveVo.Models.Common.DataSourceRequest();
                var records = Assets(c);
                var tree = (request.CustomFilters ?? new List<EntityFilter>()).Where(g => g.CustomFilters.Any(i => i.FilterType == "Tree Filter")).ToList();
                foreach (var item in tree.SelectMany(g => g.CustomFilters))
                {
                    var isClass = (item.Property ?? new string[0]).Contains("ClassID");
                    var ids = Below(isClass ? Classes(c) : Categories(c), int.Parse(item.Value, CultureInfo.InvariantCulture));
                    records = records.Where(a => ids.Contains(isClass ? a.ClassID : a.CategoryID)).ToList();
                }
                request.CustomFilters = (request.CustomFilters ?? new List<EntityFilter>()).Except(tree).ToList();
                return Json(RecordEndpoints.Page(records, AssetInventoryMappers.Map_AssetVM_AssetListVM, request, c.Request));
            });

            // The asset with its child assets, work orders, inspections and condition assessments.
            app.MapGet("/api/mobile/assetinventory/{id:int}", (HttpContext c, int id) =>
                Find(c, id) is AssetVM asset ? Json(Detail(store, asset)) : Fail("Asset " + id + " not found.", 404));
            // An unknown code answers an empty asset (AssetID 0): the app says no asset has it.
            app.MapGet("/api/mobile/assetinventory/SearchByScanCodeNumber", (HttpContext c) =>
            {
                var code = ((string)c.Request.Query["scanCodeNumber"] ?? string.Empty).Trim();
                var asset = Assets(c).FirstOrDefault(a => string.Equals(a.ScanCodeNo, code, StringComparison.OrdinalIgnoreCase));
                return Json(asset != null ? Detail(store, asset) : new AssetVM());
            });
            app.MapGet("/api/mobile/LookUps/Phone/ClassAttributes/{classId:int}", (HttpContext c, int classId) =>
                Json((store.Lookups.ClassAttributes ?? new List<ClassAttributeZoneVM>()).Where(z => z.ClassID == classId && (z.DomainID == 0 || z.DomainID == Domain(c))).ToList()));
            // The map layer of the asset's shape file, its service on this host, keyed by the asset's unique value.
            app.MapGet("/api/mobile/AssetInventory/Phone/{id:int}/GISVariables", (HttpContext c, int id) =>
            {
                var asset = Find(c, id);
                if (asset == null) return Fail("Asset " + id + " not found.", 404);
                var layer = store.Lookups.Layers?.FirstOrDefault(l => l.DomainID == asset.DomainID && asset.ShapeFileId.HasValue && l.ShapeFileID == (int)asset.ShapeFileId.Value);
                if (layer == null) return Json(new AssetShapeFileVM());
                var shape = layer.Clone();
                shape.DataSourceDefinition = Absolute(c.Request, shape.DataSourceDefinition);
                shape.UniqueValue = asset.UniqueValue;
                return Json(shape);
            });

            // An asset can go while no work order, inspection, condition assessment or child asset refers to it.
            app.MapGet("/api/mobile/AssetInventory/CanDelete/{id:int}", (HttpContext c, int id) =>
                Find(c, id) is AssetVM asset ? Json(!IsReferred(store, asset)) : Fail("Asset " + id + " not found.", 404));
            app.MapDelete("/api/mobile/AssetInventory/{id:int}", (HttpContext c, int id) =>
            {
                var asset = Find(c, id);
                if (asset == null) return Fail("Asset " + id + " not found.", 404);
                if (IsReferred(store, asset)) return Fail("Asset " + asset.AssetNumber + " is in use and cannot be deleted.");
                store.Assets.Remove(asset);
                readings.RemoveAll(r => r.AssetID == id);
                return Json("Asset " + asset.AssetNumber + " deleted.");
            });

            // NextNumber/{classID}: the class's series (the prefix its assets use, else the class name's first
            // three letters) after its highest number.
            app.MapGet("/api/mobile/AssetInventory/NextNumber/{classId:int}", (HttpContext c, int classId) =>
                Json(new AutoNumberFormatVM { NextID = NextNumber(store, Domain(c), classId), AutoGenerate = true, IsLocked = false, IncrementBy = 1, ClassID = classId.ToString() }));
            app.MapGet("/api/mobile/AssetInventory/ScanCodeExists/{code}/{id:int}", (HttpContext c, string code, int id) =>
                Json(Assets(c).Any(a => a.AssetID != id && string.Equals(a.ScanCodeNo, code?.Trim(), StringComparison.OrdinalIgnoreCase))));

            // Create (a child asset too, by its ParentAssetID): the next id; a taken number answers ErrorMessage.
            app.MapPost("/api/mobile/AssetInventory", async (HttpContext c) =>
            {
                var asset = await Body<AssetVM>(c.Request);
                if (asset == null) return Fail("No asset.", 400);
                var error = Check(store, Domain(c), asset, 0);
                if (error != null) return Json(new AssetVM { ErrorMessage = error });
                asset.AssetID = NextId(store.Assets.Select(a => a.AssetID));
                asset.DomainID = Domain(c);
                Complete(store, asset);
                asset.UniqueValue = string.IsNullOrEmpty(asset.UniqueValue) ? asset.AssetNumber : asset.UniqueValue;
                asset.ChildAssets = new List<AssetVM>();
                asset.AttributeZones = new List<ClassAttributeZoneVM>();
                asset.LastInsertedID = asset.AssetID;
                store.Assets.Add(asset);
                return Json(Detail(store, asset));
            });
            // Update: the stored asset takes the body's values (its domain and id stay).
            app.MapPut("/api/mobile/AssetInventory", async (HttpContext c) =>
            {
                var asset = await Body<AssetVM>(c.Request);
                var stored = asset == null ? null : Find(c, asset.AssetID);
                if (stored == null) return Fail("Asset " + asset?.AssetID + " not found.", 404);
                var error = Check(store, Domain(c), asset, asset.AssetID);
                if (error != null) return Json(new AssetVM { AssetID = asset.AssetID, ErrorMessage = error });
                asset.DomainID = stored.DomainID;
                asset.UniqueValue = stored.UniqueValue;
                asset.ShapeFileId = stored.ShapeFileId;
                asset.ChildAssets = new List<AssetVM>();
                asset.AttributeZones = new List<ClassAttributeZoneVM>();
                asset.OldEntity = Newtonsoft.Json.JsonConvert.SerializeObject(stored);
                Complete(store, asset);
                store.Assets[store.Assets.IndexOf(stored)] = asset;
                return Json(Detail(store, asset));
            });
            // FetchAddresses (the address picker of the asset, work order and service request forms): the master
            // addresses whose street holds the typed text, the first pageSize.
            app.MapGet("/api/mobile/LookUps/Phone/PagedAddressMaster/{pageSize:int}", (HttpContext c, int pageSize) =>
            {
                var text = ((string)c.Request.Query["address"] ?? string.Empty).Trim();
                return Json((store.Lookups.MasterAddresses ?? new List<MasterAddressVM>())
                    .Where(m => (m.Address ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Take(Math.Max(1, pageSize)).ToList());
            });
            // The app fires these after a save; nobody subscribes here.
            app.MapPost("/api/mobile/AssetInventory/FireNotifications/{id:int}", (int id) => Json("No notifications for asset " + id + "."));

            // Meter readings.
            app.MapGet("/api/mobile/AssetInventory/{id:int}/LastReading", (HttpContext c, int id) =>
                Find(c, id) == null ? Fail("Asset " + id + " not found.", 404)
                    : Json(readings.Where(r => r.AssetID == id).OrderByDescending(r => r.ReadingDate).ThenByDescending(r => r.AssetReadingID).ToList()));
            app.MapPost("/api/mobile/AssetInventory/ValidateAssetReading", async (HttpContext c) =>
            {
                var reading = await Body<AssetReadingVM>(c.Request);
                if (reading == null || Find(c, reading.AssetID) == null) return Fail("Asset " + reading?.AssetID + " not found.", 404);
                return Json(Validate(store, readings, resets, reading));
            });
            app.MapPost("/api/mobile/AssetInventory/Reading", async (HttpContext c) =>
            {
                var reading = await Body<AssetReadingVM>(c.Request);
                var asset = reading == null ? null : Find(c, reading.AssetID);
                if (asset == null) return Fail("Asset " + reading?.AssetID + " not found.", 404);
                var check = Validate(store, readings, resets, reading);
                if (!check.IsReadingValid || !check.IsReadingDateValid) return Fail(check.IsReadingValid ? check.InvalidReadingDateMsg : check.InvalidReadingMsg);
                reading.AssetReadingID = NextReadingId();
                reading.AssetName = asset.AssetName;
                reading.AssetNumber = asset.AssetNumber;
                readings.Add(reading);
                return Json(reading);
            });
            app.MapPut("/api/mobile/AssetInventory/Reading/{readingId:int}", async (HttpContext c, int readingId) =>
            {
                var reading = await Body<AssetReadingVM>(c.Request);
                var stored = readings.FirstOrDefault(r => r.AssetReadingID == readingId && Find(c, r.AssetID) != null);
                if (stored == null || reading == null) return Fail("Meter reading " + readingId + " not found.", 404);
                reading.AssetReadingID = readingId;
                reading.AssetID = stored.AssetID;
                reading.MeterType = stored.MeterType;
                var check = Validate(store, readings, resets, reading);
                if (!check.IsReadingValid || !check.IsReadingDateValid) return Fail(check.IsReadingValid ? check.InvalidReadingDateMsg : check.InvalidReadingMsg);
                stored.Reading = reading.Reading;
                stored.ReadingDate = reading.ReadingDate;
                stored.Comments = reading.Comments;
                return Json(stored);
            });
            app.MapDelete("/api/mobile/AssetInventory/{id:int}/Reading/{readingId:int}", (HttpContext c, int id, int readingId) =>
                Find(c, id) == null ? Fail("Asset " + id + " not found.", 404)
                    : Json(readings.RemoveAll(r => r.AssetID == id && r.AssetReadingID == readingId) > 0));
            // ResetMeterType: the asset's meters of the types sent start over.
            app.MapPost("/api/mobile/AssetInventory/{id:int}/ResetReading", async (HttpContext c, int id) =>
            {
                var asset = Find(c, id);
                if (asset == null) return Fail("Asset " + id + " not found.", 404);
                var meters = (await Body<List<MeterTypeVM>>(c.Request) ?? new List<MeterTypeVM>()).Select(t => store.Lookups.MeterTypes?.FirstOrDefault(m =>
                    m.MeterTypeID == t.MeterTypeID || string.Equals(m.MeterType, t.MeterType, StringComparison.OrdinalIgnoreCase))).ToList();
                if (meters.Count == 0 || meters.Contains(null)) return Fail("Unknown meter type.", 400);
                var last = NextReadingId() - 1;
                resets.AddRange(meters.Distinct().Select(m => (id, m.MeterType, last)));
                return Json("Meter " + string.Join(", ", meters.Select(m => m.MeterType).Distinct()) + " of " + asset.AssetNumber + " reset.");
            });
            // UpdateMeterReadingWOAssets (a PM work order's close): every reading under the rules above, or none.
            app.MapPut("/api/mobile/AssetInventory/MeterReadingWOAssets", async (HttpContext c) =>
            {
                var added = new List<AssetReadingVM>();
                foreach (var reading in await Body<List<AssetReadingVM>>(c.Request) ?? new List<AssetReadingVM>())
                {
                    var asset = Find(c, reading.AssetID);
                    if (asset == null) return Fail("Asset " + reading.AssetID + " not found.", 404);
                    reading.AssetReadingID = 0;
                    var check = Validate(store, readings.Concat(added).ToList(), resets, reading);
                    if (!check.IsReadingValid || !check.IsReadingDateValid) return Fail(asset.AssetNumber + ": " + (check.IsReadingValid ? check.InvalidReadingDateMsg : check.InvalidReadingMsg));
                    reading.AssetReadingID = NextReadingId() + added.Count;
                    reading.AssetName = asset.AssetName;
                    reading.AssetNumber = asset.AssetNumber;
                    added.Add(reading);
                }
                readings.AddRange(added);
                return Json(true);
            });
            // UpdateNextReading: the PM's next run starts from the asset's latest reading of the meter; the
            // asset's line on the PM's work orders carries it (GetMeterReadingWOAssets offers it).
            app.MapPut("/api/mobile/AssetInventory/UpdateNextReading", async (HttpContext c) =>
            {
                foreach (var pm in await Body<List<WOAssetsWithPMDetailsVM>>(c.Request) ?? new List<WOAssetsWithPMDetailsVM>())
                {
                    var latest = readings.Where(r => r.AssetID == pm.AssetID && string.Equals(r.MeterType, pm.MeterType, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(r => r.ReadingDate).ThenByDescending(r => r.AssetReadingID).FirstOrDefault();
                    if (Find(c, pm.AssetID) == null || latest == null) return Fail("No " + pm.MeterType + " reading of asset " + pm.AssetID + ".", 404);
                    foreach (var line in store.WorkOrders.Where(w => w.PMID == pm.PMID && w.DomainID == Domain(c)).SelectMany(w => w.WorkOrderAssets ?? new List<WorkOrderAssetVM>()).Where(a => a.AssetID == pm.AssetID))
                        line.MeterReading = new WorkOrderMReadingVM { MeterType = latest.MeterType, Reading = latest.Reading, Date = latest.ReadingDate, Comments = latest.Comments };
                }
                return Json(true);
            });
        }

        static int Depth(List<(int Id, int? Parent, string Text, bool PM)> nodes, int id)
        {
            var depth = 1;
            for (var node = nodes.FirstOrDefault(n => n.Id == id); node.Parent.HasValue && depth < 50; node = nodes.FirstOrDefault(n => n.Id == node.Parent))
                depth++;
            return depth;
        }

        /// <summary>The node's id and the ids of every node below it.</summary>
        static HashSet<int> Below(List<(int Id, int? Parent, string Text, bool PM)> nodes, int id)
        {
            var ids = new HashSet<int> { id };
            for (var added = true; added;)
                added = nodes.Where(n => n.Parent.HasValue && ids.Contains(n.Parent.Value)).Select(n => ids.Add(n.Id)).ToList().Any(a => a);
            return ids;
        }

        static bool IsReferred(Store store, AssetVM asset) =>
            store.WorkOrders.Any(w => w.WorkOrderAssets != null && w.WorkOrderAssets.Any(a => a.AssetID == asset.AssetID))
            || store.Inspections.Any(i => i.AssetID == asset.AssetID) || store.ConditionAssessments.Any(ca => ca.AssetID == asset.AssetID)
            || store.Assets.Any(a => a.ParentAssetID == asset.AssetID);

        static string NextNumber(Store store, int domainId, int classId)
        {
            var numbers = store.Assets.Where(a => a.DomainID == domainId && a.ClassID == classId && !string.IsNullOrEmpty(a.AssetNumber)).Select(a => a.AssetNumber).ToList();
            var match = numbers.Select(n => Regex.Match(n, @"^(.*?)(\d+)$")).FirstOrDefault(m => m.Success);
            var name = store.Lookups.Classes.FirstOrDefault(k => k.ClassID == classId)?.ClassName ?? "AST";
            var prefix = match != null ? match.Groups[1].Value : new string(name.Where(char.IsLetter).Take(3).ToArray()).ToUpperInvariant() + "-";
            var width = match != null ? match.Groups[2].Value.Length : 4;
            var next = store.Assets.Where(a => a.DomainID == domainId && a.AssetNumber != null && a.AssetNumber.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(a => int.TryParse(a.AssetNumber.Substring(prefix.Length), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            return prefix + next.ToString(new string('0', width));
        }

        /// <summary>What stops a save: a missing number, name, class or location, or a number or scan code taken by another asset.</summary>
        static string Check(Store store, int domainId, AssetVM asset, int id)
        {
            if (string.IsNullOrWhiteSpace(asset.AssetNumber) || string.IsNullOrWhiteSpace(asset.AssetName)) return "Asset number and name are required.";
            if (!store.Lookups.Classes.Any(k => k.ClassID == asset.ClassID)) return "Class " + asset.ClassID + " does not exist.";
            if (!store.Lookups.Categories.Any(k => k.CategoryID == asset.CategoryID)) return "Location " + asset.CategoryID + " does not exist.";
            var others = store.Assets.Where(a => a.DomainID == domainId && a.AssetID != id);
            if (others.Any(a => string.Equals(a.AssetNumber, asset.AssetNumber.Trim(), StringComparison.OrdinalIgnoreCase))) return "Asset number " + asset.AssetNumber + " already exists.";
            if (!string.IsNullOrEmpty(asset.ScanCodeNo) && others.Any(a => string.Equals(a.ScanCodeNo, asset.ScanCodeNo, StringComparison.OrdinalIgnoreCase))) return "Scan code " + asset.ScanCodeNo + " is used by another asset.";
            if (asset.ParentAssetID.HasValue && (asset.ParentAssetID == id || !store.Assets.Any(a => a.AssetID == asset.ParentAssetID && a.DomainID == domainId))) return "Parent asset " + asset.ParentAssetID + " does not exist.";
            return null;
        }

        /// <summary>Names from the ids: class, location, and the class's useful life when none is given.</summary>
        static void Complete(Store store, AssetVM asset)
        {
            var assetClass = store.Lookups.Classes.First(k => k.ClassID == asset.ClassID);
            asset.AMClass = assetClass.ClassName;
            asset.PMRequired = assetClass.PMRequired;
            asset.UsefulLife = asset.UsefulLife ?? assetClass.UsefulLife;
            asset.Category = store.Lookups.Categories.First(k => k.CategoryID == asset.CategoryID).CategoryName;
            asset.AssetNumber = asset.AssetNumber.Trim();
            asset.ParentAsset = null;
        }

        /// <summary>A copy of the stored asset with what refers to it: child assets, work orders, inspections, condition assessments.</summary>
        static AssetVM Detail(Store store, AssetVM stored)
        {
            var asset = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetVM>(Newtonsoft.Json.JsonConvert.SerializeObject(stored));
            asset.ChildAssets = store.Assets.Where(a => a.ParentAssetID == stored.AssetID).ToList();
            asset.UsefulLife = asset.UsefulLife ?? store.Lookups.Classes.FirstOrDefault(k => k.ClassID == stored.ClassID)?.UsefulLife;
            var parent = store.Assets.FirstOrDefault(a => a.AssetID == stored.ParentAssetID);
            asset.ParentAsset = parent == null ? null : new AssetVM { AssetID = parent.AssetID, AssetNumber = parent.AssetNumber, AssetName = parent.AssetName };
            asset.WorkOrders = store.WorkOrders.Where(w => w.WorkOrderAssets != null && w.WorkOrderAssets.Any(a => a.AssetID == stored.AssetID)).Select(w => new AssetWOVM
            {
                AssetID = stored.AssetID, WOID = w.WOID, WONumber = w.WONumber, RequestedBy = w.RequestedBy, Requester = w.Requester, DepartmentID = w.ParentDivisionID,
                Department = w.ParentDivision, WODate = w.WODate, WOStatus = w.WOStatus, WOStatusText = w.WOStatusValue, WOStatusInitial = w.WOStatusInitial,
                WOPriority = w.WOPriority, WOType = w.WOType, WOTask = w.MainTask, DomainID = w.DomainID, WOPriorityColor = w.WOPriorityColor,
                WOStatusColor = w.WOStatusColor, WODescription = w.WODescription
            }).ToList();
            asset.Inspections = store.Inspections.Where(i => i.AssetID == stored.AssetID).Select(i => new AssetInspectionVM
            {
                InspectionID = i.InspectionID, InspectionNumber = i.InspectionNumber, InspectionDate = i.InspectionDate, AssetID = i.AssetID, AssetName = stored.AssetName,
                AssetNumber = stored.AssetNumber, InspectionTypeID = i.InspectionTypeID, InspectionType = i.InspectionTypeName, RequestedBy = i.AssignedTo,
                Requester = i.Employee, Status = i.InspectionStatus, StatusColor = i.InspectionStatusColor
            }).ToList();
            asset.ConditionAssessments = store.ConditionAssessments.Where(ca => ca.AssetID == stored.AssetID).Select(ca => new AssetCAVM
            {
                AssesmentID = ca.AssesmentID, AssesmentNumber = ca.AssesmentNumber, AssessmentDate = ca.AssesmentDate, AssetID = ca.AssetID, AssetName = stored.AssetName,
                AssetNumber = stored.AssetNumber, AssesmentTypeID = ca.AssesmentTypeID, AssesmentType = ca.AssesmentTypeName, RequestedBy = ca.AssignedTo,
                Requester = ca.EmployeeName, Status = ca.CAStatus, StatusColor = ca.CAStatusColor
            }).ToList();
            asset.GISVariables = FeatureService.GisVariables(stored);
            asset.CorrectiveCount = asset.WorkOrders.Count(w => !string.Equals(w.WOType, "Preventive", StringComparison.OrdinalIgnoreCase));
            asset.PreventativeCount = asset.WorkOrders.Count(w => string.Equals(w.WOType, "Preventive", StringComparison.OrdinalIgnoreCase));
            return asset;
        }

        /// <summary>
        /// A reading may not lie in the future, and a meter type counting up (IsHigher) may not go below
        /// the asset's latest earlier reading of that type since the meter's last reset (nor above a later one).
        /// </summary>
        static MAssetReadingValidVM Validate(Store store, List<AssetReadingVM> readings, List<(int AssetID, string MeterType, int LastID)> resets, AssetReadingVM reading)
        {
            var result = new MAssetReadingValidVM { IsReadingValid = true, IsReadingDateValid = true };
            if (reading.ReadingDate > DateTime.Now.AddMinutes(5))
            {
                result.IsReadingDateValid = false;
                result.InvalidReadingDateMsg = "The reading date cannot be in the future.";
            }
            var meter = store.Lookups.MeterTypes?.FirstOrDefault(m => string.Equals(m.MeterType, reading.MeterType, StringComparison.OrdinalIgnoreCase));
            if (meter == null)
            {
                result.IsReadingValid = false;
                result.InvalidReadingMsg = "Meter type " + reading.MeterType + " does not exist.";
                return result;
            }
            if (reading.Reading < 0)
            {
                result.IsReadingValid = false;
                result.InvalidReadingMsg = "The reading cannot be negative.";
            }
            else if (meter.IsHigher == true)
            {
                int since(int id) => resets.Count(x => x.AssetID == reading.AssetID && x.MeterType == meter.MeterType && x.LastID < (id == 0 ? int.MaxValue : id));
                var same = readings.Where(r => r.AssetID == reading.AssetID && r.MeterType == meter.MeterType && r.AssetReadingID != reading.AssetReadingID
                    && since(r.AssetReadingID) == since(reading.AssetReadingID)).ToList();
                var before = same.Where(r => r.ReadingDate <= reading.ReadingDate).OrderByDescending(r => r.ReadingDate).FirstOrDefault();
                var after = same.Where(r => r.ReadingDate > reading.ReadingDate).OrderBy(r => r.ReadingDate).FirstOrDefault();
                if (before != null && reading.Reading < before.Reading)
                {
                    result.IsReadingValid = false;
                    result.InvalidReadingMsg = string.Format(CultureInfo.InvariantCulture, "The {0} reading must be at least the last reading, {1}.", meter.MeterType, before.Reading);
                }
                else if (after != null && reading.Reading > after.Reading)
                {
                    result.IsReadingValid = false;
                    result.InvalidReadingMsg = string.Format(CultureInfo.InvariantCulture, "The {0} reading must not exceed the later reading, {1}.", meter.MeterType, after.Reading);
                }
            }
            return result;
        }
    }
}
