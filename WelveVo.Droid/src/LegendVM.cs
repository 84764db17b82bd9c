/*
 * Pairs a layer's name and ID with one legend entry.
 */
using Esri.ArcGISRuntime.Mapping;

namespace WelveVo.Droid
{
    public class LegendVM
    {
        public string LayerName { get; set; }
        public LegendInfo Legend { get; set; }

        public long LayerID { get; set; }
    }
}
