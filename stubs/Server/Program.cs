// Stand-in for the product's web API (host name in the app's "ServerUrl" setting) and for the GIS feature and
// geocode services its map reads. A stand-in: ASP.NET Core minimal API, data in memory from seed.json.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Tests start the same app in-process: ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }),
// StartAsync(), then read the bound address from app.Urls.
// Bodies are written and read with Newtonsoft.Json and the library's model classes, as ApiService
// does. Requests are served one at a time, so handlers use the store without locks. An error answers
// 500 with its message as plain text (ApiService shows that text); a missing bearer token answers 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WelveVo.Models.Common;

namespace WelveVo.Server
{
    public static class ServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>Paths served without a bearer token: sign-in, password recovery, ADFS info, version check.</summary>
        static readonly string[] Anonymous =
        {
            "/api/authentication/Login", "/api/authentication/forget-password", "/api/authentication/security-question",
            "/api/authentication/reset-password", "/api/authentication/company-adfs-info",
            "/api/mobile/LookUps/Phone/AppVersion/", "/api/mobile/LookUps/AppVersion/"
        };

        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Warning)
                .AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);

            var store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var gate = new SemaphoreSlim(1, 1);

            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value ?? string.Empty;
                await gate.WaitAsync();
                try
                {
                    if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && !Anonymous.Any(a => path.StartsWith(a, StringComparison.OrdinalIgnoreCase)))
                    {
                        var session = store.Resolve(context.Request);
                        if (session == null)
                        {
                            context.Response.StatusCode = 401;
                            await context.Response.WriteAsync("No bearer token.");
                            return;
                        }
                        context.Items["session"] = session;
                    }
                    // An id the app leaves out makes an empty segment ("LookUps//CustomFields"): read the path without it.
                    if (path.Contains("//"))
                        context.Request.Path = Regex.Replace(path, "/{2,}", "/");
                    await next();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[server] " + path + ": " + ex);
                    context.Response.StatusCode = 500;
                    await context.Response.WriteAsync("An error has occurred: " + ex.Message);
                }
                finally
                {
                    gate.Release();
                    // The log line leaves out the query of the log-in, which carries the password.
                    var query = path.EndsWith("/Login", StringComparison.OrdinalIgnoreCase) ? string.Empty : context.Request.QueryString.Value;
                    Console.WriteLine($"[server] {context.Request.Method} {path}{query} -> {context.Response.StatusCode}");
                }
            });

            app.UseRouting();
            AuthEndpoints.Map(app, store);
            LookupEndpoints.Map(app, store);
            RecordEndpoints.Map(app, store);
            WorkOrderEndpoints.Map(app, store);
            WorkOrderLineEndpoints.Map(app, store);
            ServiceRequestEndpoints.Map(app, store);
            AssetEndpoints.Map(app, store);
            InspectionEndpoints.Map(app, store);
            NotificationEndpoints.Map(app, store);
            PartEndpoints.Map(app, store);
            GisEndpoints.Map(app, store);
            SyncEndpoints.Map(app, store);
            FeatureService.Map(app, store);
            GeocodeEndpoints.Map(app, store);
            BasemapService.Map(app, store);
            return app;
        }

        public static IResult Json(object value, int statusCode = 200) =>
            Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, statusCode);

        /// <summary>An error ApiService turns into a QuarevikAMException carrying this message.</summary>
        public static IResult Fail(string message, int statusCode = 500) => Results.Content(message, "text/plain", Encoding.UTF8, statusCode);

        public static async Task<string> Text(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        public static async Task<T> Body<T>(HttpRequest request)
        {
            var text = await Text(request);
            return string.IsNullOrWhiteSpace(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>The number after the highest "{prefix}n" of the given numbers (prefix1001 when there is none).</summary>
        public static AutoNumberFormatVM NextNumber(string prefix, IEnumerable<string> numbers, bool isLocked = true)
        {
            var pattern = new Regex("^" + Regex.Escape(prefix) + @"(\d+)$");
            var last = numbers.Select(n => pattern.Match(n ?? string.Empty)).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(1000).Max();
            return new AutoNumberFormatVM { IdentityPrefix = prefix, IdentityValue = (last + 1).ToString(), IncrementBy = 1, IsLocked = isLocked, AutoGenerate = true, NextID = prefix + (last + 1) };
        }

        /// <summary>One more than the highest of the ids (1 when there is none).</summary>
        public static int NextId(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;

        /// <summary>The fields, one per FieldID by SortOrder, each a copy with the record's values of it (none without them).</summary>
        public static List<CustomFieldVM> WithValues(IEnumerable<CustomFieldVM> fields, IEnumerable<CustomFieldVM> values) =>
            fields.GroupBy(f => f.FieldID).Select(g =>
            {
                var field = JsonConvert.DeserializeObject<CustomFieldVM>(JsonConvert.SerializeObject(g.First()));
                field.CustomFieldData = values?.FirstOrDefault(f => f.FieldID == g.Key)?.CustomFieldData ?? new List<CustomFieldDataVM>();
                return field;
            }).OrderBy(f => f.SortOrder).ToList();

        /// <summary>Makes a seed path such as "/arcgis/rest/services" absolute on the host the request came to.</summary>
        public static string Absolute(HttpRequest request, string path) =>
            path != null && path.StartsWith("/") ? $"{request.Scheme}://{request.Host}{path}" : path;
    }
}
