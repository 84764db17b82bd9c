/*
 * Holds map settings per row of MapOptionDTO: captions, a highlight color, resource and data
 * source definitions, server URLs, account fields and a set of nullable flags for where a map may
 * be viewed. MapID is generated by SQLite on insert, and ModifiedBy and ModifiedDate hold the last
 * change.
 */
using System;
using WelveVo.Entities;
using SQLite;

namespace WelveVo.Entities
{
    [Table("MapOptionDTO")]
    public class MapOptionDTO
    {
        [PrimaryKey, AutoIncrement]
        public int MapID { get; set; }
        public int DomainID { get; set; }
        public string DisplayCaption { get; set; }
        public int ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Non-nullable, unlike most flags in this class, so it reads false when never set.
        /// </summary>
        public bool IsDefault { get; set; }
        public string GISHighlightColor { get; set; }
        public string ResourceDefinition { get; set; }
        public string DataSourceDefinition { get; set; }
        public string ResourceName { get; set; }
        /// <summary>
        /// This and the ViewGISMapIn flags are nullable, so null is a third state separate from
        /// false.
        /// </summary>
        public Boolean? ShowESRIMap { get; set; }
        public string DataSourceType { get ; set; }
        /// <summary>
        /// Stored as a string, so any numeric use needs parsing.
        /// </summary>
        public string ZoomValue { get; set;}
        public Boolean? ShowGISInAssetInventory { get; set; }
        public string DataSourceDefinition2 { get; set; }
        public Boolean? ViewGISMapInSR { get; set; }
        public Boolean? ViewGISMapInPM { get; set; }
        public Boolean? ViewGISMapInWO { get; set; }
        public Boolean? ViewGISMapInAsset { get; set; }
        public string GeocodeServerURL { get; set; }
        public string GISPrintURL { get; set; }
        public bool? FeatureServer { get; set; }
        public bool? ViewGISMapInProject { get; set; }
        public string GeometryServerUrl { get; set; }
        public bool? ViewGISMapInCA { get; set; }
        public bool? ViewGISMapInIns { get; set; }
        public string ArcGISUserName { get; set; }
        public string ArcGISPassword { get; set; }
        public bool? UseProxy { get; set; }
        public bool? ArcGISOnline { get; set; }
        public string ContractorPortalDataSourceDefinition { get; set; }
        public bool? ViewGISMapInPdM { get; set; }
        public string TokenURL { get; set; }
        public string LoadMode { get; set; }
        public bool? EnableDetailConfiguration { get; set; }
    }
}
