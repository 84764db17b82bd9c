/*
 * Holds one map layer's connection, credential and display settings, and builds the layer's
 * service address from them when AbsoluteUri is read. Clone gives an independent copy, since every
 * member is a value type or a string.
 */
namespace WelveVo.Models.GIS
{
    public class AssetShapeFileVM
    {
        public int ID { get; set; }
        public int ShapeFileID { get; set; }
        public int DomainID { get; set; }
        public string ShapeFileName { get; set; }
        public string ShapeFilePath { get; set; }
        public string Description { get; set; }
        public string UniqueColumnName { get; set; }
        public string UniqueColumnType { get; set; }
        public string UniqueValue { get; set; }
        public bool HasAssets { get; set; }
        public string DisplayField { get; set; }
        public string ShowAsLabel { get; set; }
        public string ResourceDefinition { get; set; }
        public string DataSourceDefinition { get; set; }
        public bool FeatureService { get; set; }
        public string ArcGISUserName { get; set; }
        public string ArcGISPassword { get; set; }
        public string TokenURL { get; set; }
        public bool ArcGISOnline { get; set; }
        public int? ParentID { get; set; }
        public bool isParent { get; set; }
        public bool IsGroup { get; set; }

        //get absolute service path
        public string AbsoluteUri
        {
            get
            {
                // Both parts are required; if either is null or empty the address is empty rather
                // than partial.
                if (string.IsNullOrEmpty(this.DataSourceDefinition) || string.IsNullOrEmpty(this.ResourceDefinition))
                {
                    return string.Empty;
                }
                
                var path = this.FeatureService ? "/FeatureServer/" : "/MapServer/";
                // For example, DataSourceDefinition "a", ResourceDefinition "b", FeatureService
                // true and ShapeFileID 3 give "a/b/FeatureServer/3"; with FeatureService false the
                // result is "a/b/MapServer/3".
                return this.DataSourceDefinition + "/" + this.ResourceDefinition + path + this.ShapeFileID.ToString();
            }
        }

        public bool IsLoaded { get; set; }

        public AssetShapeFileVM Clone()
        {
            return (AssetShapeFileVM)this.MemberwiseClone();
        }
    }
}
