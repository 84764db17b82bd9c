/*
 * Turns a list request into sqlite-net query steps. ApplyFilters builds one boolean expression per
 * filter group over a single row parameter and adds it as a Where. Compare makes the test for one
 * property of one item, converting the item's text value to the property's type so typed values
 * are compared. AddPaging sorts and cuts out one page. Or and RemoveWhiteSpaces are small helpers
 * for combining predicates and stripping text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using WelveVo.Helpers.Paging;
using WelveVo.Models.Common;

namespace WelveVo.Helpers.Extensions
{
    public static class QueryExtensions
    {
        /// <summary>
        /// Adds the request's filters to the query: the items of a filter are joined by its Logic,
        /// the filters by "and". A property of an item may be renamed through propertyMap; a
        /// property the table does not have is left out.
        /// </summary>
        public static AsyncTableQuery<T> ApplyFilters<T>(this AsyncTableQuery<T> query, DataSourceRequest request, IDictionary<string, string> propertyMap = null) where T : new()
        {
            // One parameter is shared by every comparison built below, so all of a filter's
            // conditions fit into one lambda over the same row.
            var row = Expression.Parameter(typeof(T), "t");
            foreach (var filter in request.CustomFilters)
            {
                // Any Logic other than "or", null included, joins the items with "and".
                var or = string.Equals(filter.Logic, "or", StringComparison.OrdinalIgnoreCase);
                Expression group = null;
                foreach (var item in filter.CustomFilters)
                {
                    Expression condition = null;
                    // The properties named by one item are always joined with "or", whatever Logic
                    // says: Property ["Supervisor","LeadWorker"] with value 5 gives t.Supervisor
                    // == 5 || t.LeadWorker == 5. A null Property adds nothing.
                    foreach (var name in item.Property ?? new string[0])
                    {
                        var mapped = propertyMap != null && propertyMap.ContainsKey(name) ? propertyMap[name] : name;
                        // Lookup is by exact public property name, so a name the type lacks gives
                        // null and is skipped instead of failing.
                        var property = typeof(T).GetProperty(mapped);
                        if (property == null)
                            continue;
                        var compare = Compare(Expression.Property(row, property), item.Operator, item.Value);
                        condition = condition == null ? compare : Expression.OrElse(condition, compare);
                    }
                    // An item whose properties were all skipped leaves no condition and does not
                    // change the group.
                    if (condition != null)
                        group = group == null ? condition : or ? Expression.OrElse(group, condition) : Expression.AndAlso(group, condition);
                }
                // A filter that produced no condition adds no Where, so it does not narrow the
                // result. Items Status == "Open" and Priority == 2 under Logic "or" give one Where
                // of t.Status == "Open" || t.Priority == 2.
                if (group != null)
                    query = query.Where(Expression.Lambda<Func<T, bool>>(group, row));
            }
            return query;
        }

        /// <summary>
        /// For a string property, Contains, StartsWith and EndsWith call the string method named
        /// like the enum member; every other case compares against a constant typed like the
        /// property.
        /// </summary>
        static Expression Compare(MemberExpression member, OperatorComparer comparer, string value)
        {
            if (member.Type == typeof(string))
            {
                var text = Expression.Constant(value, typeof(string));
                switch (comparer)
                {
                    case OperatorComparer.Contains:
                    case OperatorComparer.StartsWith:
                    case OperatorComparer.EndsWith:
                        return Expression.Call(member, typeof(string).GetMethod(comparer.ToString(), new[] { typeof(string) }), text);
                }
            }
            // Conversion uses the underlying type, so "2" for an int? property becomes the int 2
            // before the constant is typed back as int?. Enum values parse by name ignoring case;
            // other types use invariant culture, so decimals read with a dot.
            var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
            object typed = string.IsNullOrEmpty(value) && type != typeof(string) ? null
                : type.IsEnum ? Enum.Parse(type, value, true)
                : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            var constant = Expression.Constant(typed, member.Type);
            switch (comparer)
            {
                case OperatorComparer.NotEqual: return Expression.NotEqual(member, constant);
                case OperatorComparer.GreaterThan: return Expression.GreaterThan(member, constant);
                case OperatorComparer.GreaterThanOrEqual: return Expression.GreaterThanOrEqual(member, constant);
                case OperatorComparer.LessThan: return Expression.LessThan(member, constant);
                case OperatorComparer.LessThanOrEqual: return Expression.LessThanOrEqual(member, constant);
                // Equal, and any operator not listed, compares for equality, so Contains on a
                // non-string property means equality.
                default: return Expression.Equal(member, constant);
            }
        }

        /// <summary>
        /// Sorts by the request's Sort.Member when the table has it, then takes the request's page
        /// (1-based); a PageSize of 0 or less returns every row.
        /// </summary>
        public static AsyncTableQuery<T> AddPaging<T>(this AsyncTableQuery<T> query, DataSourceRequest request) where T : new()
        {
            var property = request.Sort != null && !string.IsNullOrEmpty(request.Sort.Member) ? typeof(T).GetProperty(request.Sort.Member) : null;
            if (property != null)
            {
                var row = Expression.Parameter(typeof(T), "t");
                // Boxing to object lets one key type serve properties of any type.
                var key = Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(row, property), typeof(object)), row);
                query = request.Sort.SortDirection == ListSortDirection.Descending ? query.OrderByDescending(key) : query.OrderBy(key);
            }
            if (request.PageSize > 0)
            {
                // Page is 1-based: Page 3 with PageSize 20 skips 40 rows and takes 20. The sort is
                // added first, so the page is cut from sorted rows.
                query = query.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize);
            }
            return query;
        }

        /// <summary>
        /// The right lambda is invoked with the left one's parameter instead of having its body
        /// rewritten, so both sides share one parameter.
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var body = Expression.OrElse(left.Body, Expression.Invoke(right, left.Parameters));
            return Expression.Lambda<Func<T, bool>>(body, left.Parameters);
        }

        public static string RemoveWhiteSpaces(this string text)
        {
            // Drops every char that char.IsWhiteSpace accepts, tabs and line breaks included: " a
            // b\tc " gives "abc".
            return text == null ? null : new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}
