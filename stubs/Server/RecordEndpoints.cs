// Stand-in for the product's web API: the work order and service request records the dashboard's
// path reads (WorkOrderService.FetchPagedWorkOrders / GetWorkOrder, ServiceRequestService
// .FetchPagedServiceRequests / GetServiceRequest). A stand-in, data in memory; each answer is
// computed from the request and the store for the session's user and domain.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using WelveVo.Helpers.Filters;
using WelveVo.Helpers.Paging;
using WelveVo.Mappers;
using WelveVo.Models.Common;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class RecordEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
            // Phone/PagedList?sortBy=&sortDirection=&isUserIdRequired=: a DataSourceRequest -> DataSourceResult of list rows.
            app.MapPost("/api/mobile/WorkOrders/Phone/PagedList", async (HttpContext context) =>
            {
                var session = Session.Of(context);
                var mine = IsUserIdRequired(context.Request);
                var records = store.WorkOrders.Where(w => w.DomainID == session.DomainID && (!mine || Store.IsMine(w, session.User.EmployeeID)));
                return Json(Page(records, WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM, await Body<DataSourceRequest>(context.Request), context.Request));
            });
            app.MapPost("/api/mobile/ServiceRequests/Phone/PagedList", async (HttpContext context) =>
            {
                var session = Session.Of(context);
                var mine = IsUserIdRequired(context.Request);
                var records = store.ServiceRequests.Where(s => s.DomainID == session.DomainID && (!mine || Store.IsMine(s, session.User.EmployeeID)));
                return Json(Page(records, ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestLisVM, await Body<DataSourceRequest>(context.Request), context.Request));
            });

            // GetWorkOrder / GetServiceRequest: the record of the session's domain (a request with its linked work order's fields), or 404.
            app.MapGet("/api/mobile/workorders/{id:int}", (HttpContext context, int id) =>
                store.WorkOrders.FirstOrDefault(w => w.WOID == id && w.DomainID == Session.Of(context).DomainID) is WorkOrderVM wo
                    ? Json(wo) : Fail("Work order " + id + " not found.", 404));
            app.MapGet("/api/mobile/serviceRequests/{id:int}", (HttpContext context, int id) =>
                store.ServiceRequests.FirstOrDefault(s => s.SRID == id && s.DomainID == Session.Of(context).DomainID) is ServiceRequestVM sr
                    ? Linked(store, sr) : Fail("Service request " + id + " not found.", 404));
        }

        static IResult Linked(Store store, ServiceRequestVM sr)
        {
            ServiceRequestEndpoints.LinkedWorkOrder(store, sr);
            return Json(sr);
        }

        static bool IsUserIdRequired(HttpRequest request) =>
            bool.TryParse(request.Query["isUserIdRequired"], out var mine) && mine;

        /// <summary>
        /// Filters (groups and-ed, a group's items joined by its Logic, an item's properties or-ed),
        /// sorts by the query's sortBy/sortDirection ("asc" ascending, otherwise descending) and takes
        /// the request's page (from 1). Properties are read by name from the record, else from its row.
        /// </summary>
        public static DataSourceResult Page<TRecord, TRow>(IEnumerable<TRecord> records, Func<TRecord, TRow> toRow, DataSourceRequest request, HttpRequest http)
        {
            request = request ?? new DataSourceRequest();
            var rows = records.Select(r => (Record: (object)r, Row: (object)toRow(r)))
                .Where(r => (request.CustomFilters ?? new List<EntityFilter>()).All(group => Matches(r.Record, r.Row, group))).ToList();
            var sortBy = (string)http.Query["sortBy"];
            if (!string.IsNullOrEmpty(sortBy))
            {
                Func<(object Record, object Row), object> key = r => Read(r.Record, r.Row, sortBy, out var value) ? value : null;
                rows = string.Equals(http.Query["sortDirection"], "asc", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderBy(key, Comparer<object>.Default).ToList() : rows.OrderByDescending(key, Comparer<object>.Default).ToList();
            }
            var size = request.PageSize > 0 ? request.PageSize : Math.Max(1, rows.Count);
            var page = Math.Max(1, request.Page);
            return new DataSourceResult { Data = rows.Skip((page - 1) * size).Take(size).Select(r => r.Row).ToList(), Total = rows.Count };
        }

        static bool Matches(object record, object row, EntityFilter group)
        {
            var items = (group.CustomFilters ?? new List<EntityFilterItem>()).ToList();
            if (items.Count == 0) return true;
            bool test(EntityFilterItem item) => (item.Property ?? new string[0]).Any(p => Read(record, row, p, out var value) && Compare(value, item.Operator, item.Value));
            return string.Equals(group.Logic, "or", StringComparison.OrdinalIgnoreCase) ? items.Any(test) : items.All(test);
        }

        /// <summary>A property of the record, else of its list row; false when neither has it.</summary>
        static bool Read(object record, object row, string name, out object value)
        {
            var source = record.GetType().GetProperty(name) != null ? record : row.GetType().GetProperty(name) != null ? row : null;
            value = source?.GetType().GetProperty(name).GetValue(source);
            return source != null;
        }

        static bool Compare(object actual, OperatorComparer op, string text)
        {
            if (op == OperatorComparer.Contains || op == OperatorComparer.StartsWith || op == OperatorComparer.EndsWith)
            {
                var s = Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty;
                text = text ?? string.Empty;
                return op == OperatorComparer.Contains ? s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    : op == OperatorComparer.StartsWith ? s.StartsWith(text, StringComparison.OrdinalIgnoreCase) : s.EndsWith(text, StringComparison.OrdinalIgnoreCase);
            }
            object expected;
            try { expected = Parse(text, actual?.GetType()); }
            catch (FormatException) { return op == OperatorComparer.NotEqual; }
            if (op == OperatorComparer.BitFieldIncludesAny)
                return actual != null && expected != null && (Convert.ToInt64(actual) & Convert.ToInt64(expected)) != 0;
            var order = actual is string a && expected is string e ? string.Compare(a, e, StringComparison.OrdinalIgnoreCase)
                : actual == null || expected == null ? (actual == expected ? 0 : (int?)null)
                : ((IComparable)actual).CompareTo(expected);
            switch (op)
            {
                case OperatorComparer.NotEqual: return order != 0;
                case OperatorComparer.GreaterThan: return order > 0;
                case OperatorComparer.GreaterThanOrEqual: return order >= 0;
                case OperatorComparer.LessThan: return order < 0;
                case OperatorComparer.LessThanOrEqual: return order <= 0;
                default: return order == 0;
            }
        }

        /// <summary>The filter's text as the property's type (dates in the current culture, as the phone writes them, or invariant).</summary>
        static object Parse(string text, Type type)
        {
            if (type == typeof(string) || text == null) return text;
            if (text.Length == 0 || type == null) return text.Length == 0 ? null : text;
            if (type == typeof(DateTime))
                return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date) ? date : DateTime.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
