// Stand-in for the product's web API: the look-up, dashboard, company and alert calls of
// LookupService, AuthService and AlertService. A stand-in, data in memory; each answer is computed
// from the store for the session's user and domain.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class LookupEndpoints
    {
        /// <summary>Statuses the dashboard does not count as active (the app's own fallback filters).</summary>
        static readonly string[] WONotActive = { "New", "Close", "Cancel" };
        static readonly string[] SRNotActive = { "New", "Close", "Cancel", "WO In Progress" };

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/api/mobile/LookUps/domains", (HttpContext context) =>
                Json(store.Company.Domains.Where(d => Session.Of(context).User.DomainIDs.Contains(d.DomainID)).ToList()));

            app.MapGet("/api/mobile/LookUps/LoggedInUsers/{domainId:int}", (int domainId) =>
                Json(store.LoggedInUsers.Where(u => u.DomainID == domainId).ToList()));

            app.MapGet("/api/mobile/LookUps/CompanyDetails", () => Json(store.Company));

            app.MapGet("/api/mobile/LookUps/CompanyOption", () => Json(store.Lookups.CompanyOptions));

            // LookupService.GetAppVersion (GetAsync<string>); an unknown platform answers null ("update needed").
            foreach (var prefix in new[] { "/api/mobile/LookUps/Phone/AppVersion/", "/api/mobile/LookUps/AppVersion/" })
                app.MapGet(prefix + "{platform}", (string platform) =>
                    Json(store.AppVersion.FirstOrDefault(v => string.Equals(v.Key, platform, StringComparison.OrdinalIgnoreCase)).Value));

            // AuthService.SaveUserDevice: keeps one record per PlayerID.
            app.MapPost("/api/mobile/Alerts/UserDevice", async (HttpContext context) =>
            {
                var device = await Body<UserDeviceVM>(context.Request) ?? new UserDeviceVM();
                device.UserID = device.UserID == 0 ? Session.Of(context).User.UserID : device.UserID;
                var known = store.UserDevices.FirstOrDefault(d => d.PlayerID == device.PlayerID);
                device.UserDeviceID = known?.UserDeviceID ?? NextId(store.UserDevices.Select(d => d.UserDeviceID));
                store.UserDevices.Remove(known);
                store.UserDevices.Add(device);
                Console.WriteLine($"[server] push device of user {device.UserID}: player {device.PlayerID}, token {device.Token}, notifications {(device.IsEnabled ? "on" : "off")}");
                return Json(device);
            });

            // LookupService.FetchMasterLookups: GET answers every list, POST (a JSON array of
            // MasterLookupVM property names) only those. Without a domain id the session's domain is used.
            app.MapGet("/api/mobile/LookUps/Phone/Masterlookups/{domainId:int?}", (HttpContext context, int? domainId) =>
                Json(MasterLookups(store, context, domainId)));
            app.MapPost("/api/mobile/LookUps/Phone/Masterlookups/{domainId:int?}", async (HttpContext context, int? domainId) =>
            {
                var names = await Body<string[]>(context.Request) ?? new string[0];
                var all = MasterLookups(store, context, domainId);
                var some = new JObject();
                foreach (var name in names.Where(n => n != null && typeof(MasterLookupVM).GetProperty(n) != null && all[n] != null))
                    some[name] = all[name];
                return Json(some);
            });

            // LookupService.FetchDashboardStats -> Dictionary<string, DashboardVM>, keyed as DashboardFragment reads it.
            app.MapGet("/api/mobile/LookUps/Dashboard", (HttpContext context) =>
            {
                var session = Session.Of(context);
                var employeeId = session.User.EmployeeID;
                var today = DateTime.Today;
                var wos = store.WorkOrders.Where(w => w.DomainID == session.DomainID && Store.IsMine(w, employeeId)).ToList();
                var srs = store.ServiceRequests.Where(s => s.DomainID == session.DomainID && Store.IsMine(s, employeeId)).ToList();
                var woActive = ActiveStatuses(store.Lookups.WOStatus, session.DomainID, WONotActive);
                var srActive = ActiveStatuses(store.Lookups.SRStatus, session.DomainID, SRNotActive);
                return Json(new Dictionary<string, DashboardVM>
                {
                    ["My Work Order"] = new DashboardVM
                    {
                        StatisticsType = "My Work Order",
                        New = wos.Count(w => w.WOStatus == "New"),
                        Active = wos.Count(w => woActive.Contains(w.WOStatus)),
                        Closed = wos.Count(w => w.WOStatus == "Close" && w.StatusChangeDate?.Date == today),
                        woActiveStatus = string.Join(",", woActive)
                    },
                    ["My Service Request"] = new DashboardVM
                    {
                        StatisticsType = "My Service Request",
                        New = srs.Count(s => s.SRStatus == "New"),
                        Active = srs.Count(s => srActive.Contains(s.SRStatus)),
                        Closed = srs.Count(s => s.SRStatus == "Close" && s.StatusChangeDate?.Date == today),
                        WOInProgress = srs.Count(s => s.SRStatus == "WO In Progress"),
                        srActiveStatus = string.Join(",", srActive)
                    }
                });
            });

            // LookupService.FetchGISLayerPermissions: the user's layers, pointed at this server's feature service.
            app.MapGet("/api/LookUps/GISLayerPermissions", (HttpContext context) =>
            {
                var session = Session.Of(context);
                return Json(store.GISLayerPermissions.Where(p => p.UserID == session.User.UserID).Select(p =>
                {
                    var layer = store.Lookups.Layers.First(l => l.ShapeFileID == p.LayerID);
                    var source = Absolute(context.Request, layer.DataSourceDefinition);
                    var permission = JsonConvert.DeserializeObject<GISLayerPermissionsVM>(JsonConvert.SerializeObject(p));
                    permission.DataSourceDefinition = source;
                    permission.Layer = new LayersVM
                    {
                        LayerID = layer.ShapeFileID, LayerName = layer.ShapeFileName, LayerPath = layer.ShapeFilePath, Description = layer.Description,
                        UniqueColumnName = layer.UniqueColumnName, UniqueColumnType = layer.UniqueColumnType, HasAssets = layer.HasAssets,
                        DomainID = layer.DomainID, ResourceDefinition = layer.ResourceDefinition, DataSourceDefinition = source,
                        FeatureService = layer.FeatureService, ArcGISOnline = layer.ArcGISOnline, ShowAsLabel = layer.ShowAsLabel
                    };
                    return permission;
                }).ToList());
            });

            app.MapGet("/api/mobile/Alerts/UnreadCount", (HttpContext context) =>
                Json(store.Alerts.Count(a => a.UserID == Session.Of(context).User.UserID && !a.Read)));

            // AlertService.GetUserAlerts: a DataSourceRequest (CustomFilters such as Read != True, Page from 1, PageSize) -> DataSourceResult, newest first.
            app.MapPost("/api/mobile/Alerts/GetUserAlerts", async (HttpContext context) =>
            {
                var request = await Body<DataSourceRequest>(context.Request);
                var mine = store.Alerts.Where(a => a.UserID == Session.Of(context).User.UserID).OrderByDescending(a => a.CreatedDate).ToList();
                return Json(RecordEndpoints.Page(mine, a => a, request, context.Request));
            });

            // AlertService.ReadAlerts: the body is plain text "3,7"; True in the path marks all of the user's alerts.
            app.MapPost("/api/mobile/Alerts/ReadAlerts/{setAllRead}", async (HttpContext context, string setAllRead) =>
            {
                var ids = (await Text(context.Request)).Split(new[] { ',', '"', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => int.TryParse(t, out var id) ? id : 0).ToList();
                var all = string.Equals(setAllRead, "True", StringComparison.OrdinalIgnoreCase);
                foreach (var alert in store.Alerts.Where(a => a.UserID == Session.Of(context).User.UserID && (all || ids.Contains(a.NotificationAlertID))))
                    alert.Read = true;
                return Json(new DataSourceRequest());
            });
        }

        /// <summary>
        /// MasterLookupVM for the session: the seed's lists without the items of other domains (an item
        /// with a DomainID other than 0), the user's id, employee and role permissions, and the map
        /// sources made absolute on this host.
        /// </summary>
        static JObject MasterLookups(Store store, HttpContext context, int? domainId)
        {
            var session = Session.Of(context);
            var domain = domainId.GetValueOrDefault() == 0 ? session.DomainID : domainId.Value;
            var all = JObject.FromObject(store.Lookups);
            foreach (var list in all.Properties().Select(p => p.Value).OfType<JArray>())
                foreach (var item in list.OfType<JObject>().Where(i => OtherDomain(i, domain)).ToList())
                    item.Remove();

            var employee = store.Employee(session.User);
            all["UserId"] = session.User.UserID;
            all["LoggedInEmployee"] = employee == null ? null : JObject.FromObject(new LoggedInEmployeeVM
            {
                EmployeeID = employee.EmployeeID, EmployeeNumber = employee.EmployeeNumber, FullName = employee.FullName,
                FirstName = employee.FirstName, LastName = employee.LastName, HourlyRate = employee.HourlyRate ?? 0,
                HolidayRate = employee.HolidayRate ?? 0, OverTimeRate = employee.OverTimeRate ?? 0, OtherRate = employee.OtherRate ?? 0,
                UserID = session.User.UserID, SupervisorID = employee.SupervisorID, IsSupervisor = employee.IsSupervisor ?? false,
                IsLeadWorker = employee.IsLeadWorker ?? false, IsResource = employee.IsResource, IsActive = employee.IsActive ?? true,
                UserName = session.User.UserName, DomainID = domain, ParentDivisionID = employee.ParentDivisionID,
                ParentDivision = employee.ParentDivision, DivisionID = employee.DivisionID, Division = employee.Division
            });
            all["Permissions"] = JObject.FromObject(store.Roles[session.User.Role]);
            all["MapOptions"]["DomainID"] = domain;
            all["MapOptions"]["DataSourceDefinition"] = Absolute(context.Request, (string)all["MapOptions"]["DataSourceDefinition"]);
            all["MapOptions"]["GeocodeServerURL"] = Absolute(context.Request, (string)all["MapOptions"]["GeocodeServerURL"]);
            all["CompanyOptions"]["OfflineBasemapURL"] = Absolute(context.Request, (string)all["CompanyOptions"]["OfflineBasemapURL"]);
            foreach (var layer in ((JArray)all["Layers"]).OfType<JObject>())
                layer["DataSourceDefinition"] = Absolute(context.Request, (string)layer["DataSourceDefinition"]);
            return all;
        }

        static bool OtherDomain(JObject item, int domain) =>
            item["DomainID"] is JValue value && value.Type == JTokenType.Integer && (int)value != 0 && (int)value != domain;

        static List<string> ActiveStatuses(List<OptionVM> statuses, int domain, string[] notActive) =>
            statuses.Where(s => (s.DomainID ?? 0) == 0 || s.DomainID == domain).Select(s => s.OptionID).Where(s => !notActive.Contains(s)).ToList();
    }
}
