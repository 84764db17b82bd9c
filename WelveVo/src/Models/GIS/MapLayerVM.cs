/*
 * Holds the settings needed to draw one layer on a map, including connection details, label and
 * display field, and whether its assets are visible.
 */
namespace WelveVo.Models.GIS
{
    public class MapLayerVM
    {
        public long ID { get; set; }
        public string UniqueColumnName { get; set; }
        /// <summary>
        /// A double here, while AssetShapeFileVM keeps ShapeFileID as an int.
        /// </summary>
        public double ShapeFileID { get; set; }
        public bool AssetVisible { get; set; }
        public bool HasAssets { get; set; }
        public string DataSourceDefinition { get; set; }
        public string ResourceDefinition { get; set; }
        public bool FeatureService { get; set; }
        public string ShowAsLabel { get; set; }
        public string EsriUsername { get; set; }
        public string EsriPassword { get; set; }
        public string TokenUrl { get; set; }
        public bool ArcGisOnline { get; set; }
        public string DisplayField { get; set; }
    }
}
