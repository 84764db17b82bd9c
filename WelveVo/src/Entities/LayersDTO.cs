/*
 * Describes one map layer per row of LayersDTO, keyed by ID and carrying a ShapeFileID, with the
 * shape-file columns ShapeFileDTO also has plus display, data source and service settings.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("LayersDTO")]
    public class LayersDTO : IDomainEntity
    {
        [PrimaryKey]
        public int ID { get; set; }
        public int ShapeFileID { get; set; }
        public int DomainID { get; set; }
        public string ShapeFileName { get; set; }
        public string ShapeFilePath { get; set; }
        public string Description { get; set; }
        public string UniqueColumnName { get; set; }
        public string UniqueColumnType { get; set; }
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
        /// <summary>
        /// ParentID stays null when a layer has no parent; isParent is stored independently and
        /// defaults to false.
        /// </summary>
        public int? ParentID { get; set; }
        public bool isParent { get; set; }
    }
}
