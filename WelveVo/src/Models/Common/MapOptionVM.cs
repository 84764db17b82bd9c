/*
 * GIS map configuration for a domain: data source and resource definitions, server URLs, ArcGIS
 * credentials and per-module switches for showing the map. Most switches are bool?, so null, false
 * and true are distinct, and nothing here supplies a default for null.
 */
using System;

namespace WelveVo.Models.Common
{
    public class MapOptionVM
    {
        public int MapID { get; set; }

        public int DomainID { get; set; }

        public string DisplayCaption { get; set; }

        public int ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public bool IsDefault { get; set; }

        public string GISHighlightColor { get; set; }

        public string ResourceDefinition { get; set; }

        public string DataSourceDefinition { get; set; }

        public string ResourceName { get; set; }

        public bool? ShowESRIMap { get; set; }

        public string DataSourceType { get; set; }

        /// <summary>
        /// ZoomValue is a string, not a number, so no range is enforced here.
        /// </summary>
        public string ZoomValue { get; set; }

        public bool? ShowGISInAssetInventory { get; set; }

        /// <summary>
        /// Second data source definition kept beside DataSourceDefinition; this class does not
        /// combine the two.
        /// </summary>
        public string DataSourceDefinition2 { get; set; }

        public bool? ViewGISMapInSR { get; set; }

        public bool? ViewGISMapInPM { get; set; }

        public bool? ViewGISMapInWO { get; set; }

        public bool? ViewGISMapInAsset { get; set; }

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
