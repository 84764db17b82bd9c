// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Location namespace, not the real thing. There is no
// positioning hardware in the stand-in device: a location data source starts and stops but reports no location.
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Location
{
    public abstract class LocationDataSource
    {
        public bool IsStarted { get; private set; }
        public Task StartAsync() { IsStarted = true; return Task.CompletedTask; }
        public Task StopAsync() { IsStarted = false; return Task.CompletedTask; }
    }

    /// <summary>The device's own positioning (GPS, network); none here.</summary>
    public class SystemLocationDataSource : LocationDataSource { }
}
