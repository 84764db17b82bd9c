/*
 * Holds a stored layer's definition, its connection settings and the user and time of its last
 * change; ParentID and ParentLayer let layers nest under a group.
 */
using System;
using System.Collections.Generic;

namespace WelveVo.Models.GIS
{
    public class LayersVM
    {
        public int LayerID { get; set; }
        public string LayerName { get; set; }
        public string LayerPath { get; set; }
        public string Description { get; set; }
        public string UniqueColumnName { get; set; }
        public string UniqueColumnType { get; set; }
        public bool HasAssets { get; set; }
        public int DomainID { get; set; }
        public int ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string AttributeProperties { get; set; }
        /// <summary>
        /// Untyped lists; their element types are not fixed here.
        /// </summary>
        public List<object> MapLayers { get; set; }
        public List<object> ShapeFileProperties { get; set; }
        public string ResourceDefinition { get; set; }
        public string DataSourceDefinition { get; set; }
        /// <summary>
        /// Nullable, so null is a third state that the plain bool FeatureService on
        /// AssetShapeFileVM cannot hold; the same holds for ArcGISOnline.
        /// </summary>
        public bool? FeatureService { get; set; }
        public string ArcGISUserName { get; set; }
        public string ArcGISPassword { get; set; }
        public string TokenURL { get; set; }
        public bool? ArcGISOnline { get; set; }
        public string ShowAsLabel { get; set; }
        public int? ParentID { get; set; }

        public LayersVM ParentLayer { get; set; }
        public bool IsGroup { get; set; }

    }
}
