// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Portal and Esri.ArcGISRuntime.Tasks.Geoprocessing namespaces,
// not the real thing. The app imports these namespaces but calls nothing in them; one type each (with no
// members) keeps the imports valid.
namespace Esri.ArcGISRuntime.Portal
{
    /// <summary>An ArcGIS portal (ArcGIS Online or Enterprise); the app uses none.</summary>
    public sealed class ArcGISPortal { ArcGISPortal() { } }
}

namespace Esri.ArcGISRuntime.Tasks.Geoprocessing
{
    /// <summary>A geoprocessing service task; the app uses none.</summary>
    public sealed class GeoprocessingTask { GeoprocessingTask() { } }
}
