// Stand-in for the product's web API: its database. A stand-in, the data lives in memory, loaded from
// seed.json into the library's own model classes (MasterLookupVM, WorkOrderVM, ServiceRequestVM, ...).
// The seed's dates are written for "SeedDate" and moved forward on load by (today - SeedDate) days,
// so the seed always reads as fresh ("closed today" counts, alert times).
// Sessions: a token made by this server reads "u{UserID}d{DomainID}.{random}"; any other non-empty
// bearer token stands for the first seeded user in his first domain (the session a test writes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using WelveVo.Models;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.GIS;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.Warehouse;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Server
{
    /// <summary>A user account of the stand-in; Role names an entry of Store.Roles.</summary>
    public class SeedUser
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public int EmployeeID { get; set; }
        public string Role { get; set; }
        public List<int> DomainIDs { get; set; }
        public string PasswordQuestion { get; set; }
        public string PasswordAnswer { get; set; }
        public string LanguageCode { get; set; }
    }

    /// <summary>Who a request runs as: the user and the domain its token names.</summary>
    public class Session
    {
        public SeedUser User { get; set; }
        public int DomainID { get; set; }

        public static Session Of(HttpContext context) => context.Items["session"] as Session;
    }

    public class Store
    {
        public DateTime SeedDate { get; set; }
        public Dictionary<string, string> AppVersion { get; set; }
        public CompanyDetailVM Company { get; set; }
        /// <summary>Role name to the permission map the app stores under "Permissions" (module, action, allowed).</summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, bool>>> Roles { get; set; }
        public List<SeedUser> Users { get; set; }
        public List<UserVM> LoggedInUsers { get; set; }
        public List<GISLayerPermissionsVM> GISLayerPermissions { get; set; }
        public MasterLookupVM Lookups { get; set; }
        public List<WorkOrderVM> WorkOrders { get; set; }
        public List<ServiceRequestVM> ServiceRequests { get; set; }
        public List<AssetVM> Assets { get; set; }
        public List<InspectionVM> Inspections { get; set; }
        public List<ConditionAssessmentVM> ConditionAssessments { get; set; }
        public List<PartVM> Parts { get; set; }
        public List<NotificationAlertVM> Alerts { get; set; }
        public List<CommentsVM> Comments { get; set; }
        /// <summary>The checklist lines each task brings to a work order ("add from task checklists").</summary>
        public List<TaskChecklistVM> TaskChecklists { get; set; }
        /// <summary>Work-order quick-pick templates by user name.</summary>
        public Dictionary<string, List<WOQuickPickVM>> WOQuickPicks { get; set; }
        public List<UserDeviceVM> UserDevices { get; set; } = new List<UserDeviceVM>();
        /// <summary>The tiled basemap services of the map's basemap server.</summary>
        public List<ServiceVM> TiledBasemaps { get; set; }

        static readonly Regex TokenPattern = new Regex(@"^u(\d+)d(\d+)\.");

        public static Store Load(string path)
        {
            var seed = JObject.Parse(File.ReadAllText(path));
            var seedDate = (DateTime)seed["SeedDate"];
            var shift = DateTime.Today - seedDate.Date;
            foreach (var value in seed.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.Date).ToList())
                value.Value = ((DateTime)value.Value).Add(shift);
            seed["SeedDate"] = DateTime.Today;
            return seed.ToObject<Store>();
        }

        public SeedUser FindUser(string name) =>
            Users.FirstOrDefault(u => string.Equals(u.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(u.Email, name?.Trim(), StringComparison.OrdinalIgnoreCase));

        public string NewToken(SeedUser user, int domainId) => $"u{user.UserID}d{domainId}.{Guid.NewGuid():N}";

        /// <summary>The session of a request's bearer token, or null when it carries none.</summary>
        public Session Resolve(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            var token = header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : string.Empty;
            if (token.Length == 0)
                return null;
            var match = TokenPattern.Match(token);
            var user = match.Success ? Users.FirstOrDefault(u => u.UserID == int.Parse(match.Groups[1].Value)) : null;
            if (user != null && user.DomainIDs.Contains(int.Parse(match.Groups[2].Value)))
                return new Session { User = user, DomainID = int.Parse(match.Groups[2].Value) };
            return new Session { User = Users[0], DomainID = Users[0].DomainIDs[0] };
        }

        public EmployeeVM Employee(SeedUser user) => Lookups.Employees.FirstOrDefault(e => e.EmployeeID == user.EmployeeID);

        /// <summary>"My" work orders (dashboard, isUserIdRequired lists): the employee leads or supervises it.</summary>
        public static bool IsMine(WorkOrderVM wo, int employeeId) => wo.LeadWorkerID == employeeId || wo.SupervisorID == employeeId;

        /// <summary>"My" service requests: assigned to the employee.</summary>
        public static bool IsMine(ServiceRequestVM sr, int employeeId) => sr.AssignedTo == employeeId;
    }
}
