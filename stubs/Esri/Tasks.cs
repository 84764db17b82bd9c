// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Tasks, .Tasks.Geocoding and .Tasks.Offline namespaces, not the real thing.
// LocatorTask calls the geocode service at its URI (GeocodeServer REST). There is no tile export or geodatabase sync service here:
// - an ExportTileCacheJob reads the tiled service's description (a service the server doesn't have fails the job) and
//   writes the package (the stand-in's own format, JSON: the service, the area of interest, the level ids and, for each
//   level of the service's tiling scheme, the tiles over the area as blank placeholders), which TileCache reads back;
// - a GenerateGeodatabaseJob reads each chosen layer of the feature service (its description, and its features in
//   the parameters' GeometryFilter with the layer's query) and writes them to the geodatabase file, which
//   Geodatabase.OpenAsync reads back (the stand-in's own file format: JSON; attachments are not taken).
// Jobs report their status changes through JobChanged after the host operation in progress (as a phone would,
// off the caller's stack).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Http;
using Esri.ArcGISRuntime.Security;

namespace Esri.ArcGISRuntime.Tasks
{
    public enum JobStatus { NotStarted = 0, Started = 1, Paused = 2, Succeeded = 3, Failed = 4, Canceling = 5 }

    /// <summary>
    /// Unlike the Job in ArcGIS Runtime, this one has no Cancel, no Pause, no Progress and no
    /// Messages. Its status only goes NotStarted, Started, then Succeeded or Failed, so Paused and
    /// Canceling are never set.
    /// </summary>
    public abstract class Job
    {
        readonly object gate = new object();
        internal readonly TaskCompletionSource<object> done = new TaskCompletionSource<object>();

        public JobStatus Status { get; private set; } = JobStatus.NotStarted;
        public Exception Error { get; private set; }
        public event EventHandler JobChanged;

        public void Start()
        {
            lock (gate)
            {
                if (Status != JobStatus.NotStarted) return;
                Status = JobStatus.Started;
            }
            DeviceHost.Post(() =>
            {
                try { JobChanged?.Invoke(this, EventArgs.Empty); }
                finally
                {
                    Task<object> run;
                    try { run = RunAsync(); } catch (Exception e) { run = Task.FromException<object>(e); }
                    run.ContinueWith(t => DeviceHost.Post(() => Finish(t)), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                }
            });
        }

        void Finish(Task<object> run)
        {
            if (run.IsCompletedSuccessfully) Status = JobStatus.Succeeded;
            else { Error = run.Exception?.InnerException ?? new OperationCanceledException(); Status = JobStatus.Failed; }
            try { JobChanged?.Invoke(this, EventArgs.Empty); }
            finally { if (Error == null) done.TrySetResult(run.Result); else done.TrySetException(Error); }
        }

        internal abstract Task<object> RunAsync();
    }

    public abstract class Job<T> : Job
    {
        /// <summary>Starts the job when it has not started, and waits for its result (throws its error when it fails).</summary>
        public async Task<T> GetResultAsync()
        {
            Start();
            return (T)await done.Task;
        }
    }
}

namespace Esri.ArcGISRuntime.Tasks.Geocoding
{
    /// <summary>
    /// In ArcGIS Runtime a geocode result also carries attributes, a score and an extent. Here it
    /// keeps only the label and the display location.
    /// </summary>
    public sealed class GeocodeResult
    {
        internal GeocodeResult() { }
        public string Label { get; internal set; }
        public MapPoint DisplayLocation { get; internal set; }
    }

    public sealed class SuggestResult
    {
        internal SuggestResult() { }
        public string Label { get; internal set; }
    }

    /// <summary>A geocode service at its URI, called through its REST operations: findAddressCandidates, suggest, reverseGeocode.</summary>
    public sealed class LocatorTask
    {
        LocatorTask(Uri uri) { Uri = uri; }

        public Uri Uri { get; }

        public static Task<LocatorTask> CreateAsync(Uri uri) => Task.FromResult(new LocatorTask(uri ?? throw new ArgumentNullException(nameof(uri))));

        public async Task<IReadOnlyList<GeocodeResult>> GeocodeAsync(string searchText)
        {
            var answer = await Rest.GetAsync(Operation("findAddressCandidates"), new Dictionary<string, string> { ["SingleLine"] = searchText, ["outFields"] = "*" }, null).ConfigureAwait(false);
            var sr = Rest.SpatialReferenceOf(answer.Obj("spatialReference"));
            return answer.Arr("candidates").Select(c => new GeocodeResult { Label = c.Str("address"), DisplayLocation = Rest.GeometryOf(c.Obj("location"), sr) as MapPoint }).ToList();
        }

        public async Task<IReadOnlyList<SuggestResult>> SuggestAsync(string searchText)
        {
            var answer = await Rest.GetAsync(Operation("suggest"), new Dictionary<string, string> { ["text"] = searchText }, null).ConfigureAwait(false);
            return answer.Arr("suggestions").Select(s => new SuggestResult { Label = s.Str("text") }).ToList();
        }

        /// <summary>The address nearest the location (none when the service finds none).</summary>
        public async Task<IReadOnlyList<GeocodeResult>> ReverseGeocodeAsync(MapPoint location)
        {
            var answer = await Rest.GetAsync(Operation("reverseGeocode"), new Dictionary<string, string> { ["location"] = Rest.Json(Rest.GeometryJson(location)) }, null).ConfigureAwait(false);
            var address = answer.Obj("address");
            return address == null ? new GeocodeResult[0]
                : new[] { new GeocodeResult { Label = address.Value.Str("Match_addr"), DisplayLocation = Rest.GeometryOf(answer.Obj("location"), null) as MapPoint } };
        }

        Uri Operation(string name) => new Uri(Uri.AbsoluteUri.TrimEnd('/') + "/" + name);
    }
}

namespace Esri.ArcGISRuntime.Tasks.Offline
{
    public sealed class ExportTileCacheParameters
    {
        public Geometry.Geometry AreaOfInterest { get; set; }
        /// <summary>
        /// The export job here stores this value and never reads it. In ArcGIS Runtime it sets how
        /// much the exported tiles are compressed.
        /// </summary>
        public float CompressionQuality { get; set; }
        public IList<int> LevelIds { get; } = new List<int>();
    }

    public sealed class ExportTileCacheJob : Job<TileCache>
    {
        readonly Uri service;
        readonly Credential credential;
        readonly ExportTileCacheParameters parameters;
        readonly string path;
        internal ExportTileCacheJob(Uri service, Credential credential, ExportTileCacheParameters parameters, string path) { this.service = service; this.credential = credential; this.parameters = parameters; this.path = path; }

        internal override async Task<object> RunAsync()
        {
            var info = await Rest.GetAsync(service, null, credential).ConfigureAwait(false);
            var tiling = info.Obj("tileInfo") ?? throw new ArcGISWebException(service + " is not a tiled service.");
            var sr = Rest.SpatialReferenceOf(info.Obj("spatialReference"));
            var area = (sr != null && parameters.AreaOfInterest.SpatialReference != null ? GeometryEngine.Project(parameters.AreaOfInterest, sr) : parameters.AreaOfInterest).Extent;
            var origin = tiling.Obj("origin").Value;
            double originX = origin.GetProperty("x").GetDouble(), originY = origin.GetProperty("y").GetDouble();
            var tiles = new List<object>();
            foreach (var lod in tiling.Arr("lods").Where(l => parameters.LevelIds.Contains(l.GetProperty("level").GetInt32())))
            {
                var span = lod.GetProperty("resolution").GetDouble() * tiling.GetProperty("cols").GetInt32();
                for (var row = (int)Math.Floor((originY - area.YMax) / span); row <= (int)Math.Floor((originY - area.YMin) / span); row++)
                    for (var col = (int)Math.Floor((area.XMin - originX) / span); col <= (int)Math.Floor((area.XMax - originX) / span); col++)
                        tiles.Add(new { level = lod.GetProperty("level").GetInt32(), row, col, image = "" });
            }
            System.IO.File.WriteAllText(path, Rest.Json(new { service = service.AbsoluteUri, areaOfInterest = Rest.GeometryJson(area), levelIds = parameters.LevelIds, tiles }));
            var cache = new TileCache(path);
            await cache.LoadAsync().ConfigureAwait(false);
            return cache;
        }
    }

    public sealed class ExportTileCacheTask
    {
        readonly Uri service;
        readonly Credential credential;
        ExportTileCacheTask(Uri service, Credential credential) { this.service = service; this.credential = credential; }

        public static Task<ExportTileCacheTask> CreateAsync(Uri serviceUri, Credential credential) =>
            Task.FromResult(new ExportTileCacheTask(serviceUri ?? throw new ArgumentNullException(nameof(serviceUri)), credential));

        public ExportTileCacheJob ExportTileCache(ExportTileCacheParameters parameters, string downloadFilePath) =>
            parameters == null ? throw new ArgumentNullException(nameof(parameters)) : new ExportTileCacheJob(service, credential, parameters, downloadFilePath);
    }

    public sealed class GenerateLayerOption
    {
        public GenerateLayerOption(long layerId) { LayerId = layerId; }
        public long LayerId { get; }
    }

    public sealed class GenerateGeodatabaseParameters
    {
        public Geometry.Geometry GeometryFilter { get; set; }
        public bool ReturnAttachments { get; set; } = true;
        public IList<GenerateLayerOption> LayerOptions { get; } = new List<GenerateLayerOption>();
    }

    public sealed class GenerateGeodatabaseJob : Job<Geodatabase>
    {
        readonly Uri service;
        readonly GenerateGeodatabaseParameters parameters;
        readonly string path;
        internal GenerateGeodatabaseJob(Uri service, GenerateGeodatabaseParameters parameters, string path) { this.service = service; this.parameters = parameters; this.path = path; }

        internal override async Task<object> RunAsync()
        {
            var layers = new List<object>();
            foreach (var option in parameters.LayerOptions)
            {
                var layer = new Uri(service.AbsoluteUri.TrimEnd('/') + "/" + option.LayerId);
                var info = await Rest.GetAsync(layer, null, null).ConfigureAwait(false);
                var form = new Dictionary<string, string> { ["where"] = "1=1", ["outFields"] = "*", ["returnGeometry"] = "true" };
                var sr = Rest.SpatialReferenceOf(info.Obj("spatialReference"));
                if (parameters.GeometryFilter != null && !parameters.GeometryFilter.IsEmpty)
                {
                    var area = (sr != null && parameters.GeometryFilter.SpatialReference != null ? GeometryEngine.Project(parameters.GeometryFilter, sr) : parameters.GeometryFilter).Extent;
                    form["geometry"] = Rest.Json(new { xmin = area.XMin, ymin = area.YMin, xmax = area.XMax, ymax = area.YMax });
                    form["geometryType"] = "esriGeometryEnvelope";
                    form["spatialRel"] = "esriSpatialRelIntersects";
                }
                layers.Add(new { id = option.LayerId, info, query = await Rest.PostAsync(new Uri(layer.AbsoluteUri + "/query"), form, null).ConfigureAwait(false) });
            }
            System.IO.File.WriteAllText(path, Rest.Json(new { service = service.AbsoluteUri, layers }));
            return await Geodatabase.OpenAsync(path).ConfigureAwait(false);
        }
    }

    /// <summary>A feature service's sync operations. CreateAsync reads the service's description (its layers).</summary>
    public sealed class GeodatabaseSyncTask
    {
        readonly Uri service;
        readonly List<long> layerIds;
        GeodatabaseSyncTask(Uri service, List<long> layerIds) { this.service = service; this.layerIds = layerIds; }

        public static async Task<GeodatabaseSyncTask> CreateAsync(Uri serviceUri)
        {
            if (serviceUri == null) throw new ArgumentNullException(nameof(serviceUri));
            var info = await Rest.GetAsync(serviceUri, null, null).ConfigureAwait(false);
            var ids = info.Arr("layers").Select(l => long.TryParse(l.Str("id"), out var id) ? id : -1).Where(id => id >= 0).ToList();
            return new GeodatabaseSyncTask(serviceUri, ids);
        }

        public Task<GenerateGeodatabaseParameters> CreateDefaultGenerateGeodatabaseParametersAsync(Envelope extent)
        {
            var parameters = new GenerateGeodatabaseParameters { GeometryFilter = extent };
            foreach (var id in layerIds) parameters.LayerOptions.Add(new GenerateLayerOption(id));
            return Task.FromResult(parameters);
        }

        public GenerateGeodatabaseJob GenerateGeodatabase(GenerateGeodatabaseParameters parameters, string pathToGeodatabase) =>
            parameters == null ? throw new ArgumentNullException(nameof(parameters)) : new GenerateGeodatabaseJob(service, parameters, pathToGeodatabase);
    }
}
