namespace WelveVo.Droid
{
    /// <summary>
    /// A GIS layer offered for adding features (FeatureLayerSelectionActivity): the app's layer record ID, the
    /// service's layer ID, its name and its feature service URL.
    /// </summary>
    public class GISSublayerVM
    {
        /// <summary>ID of the app's layer record (AssetShapeFileVM.ID).</summary>
        public long LayerID { get; set; }
        /// <summary>The layer's ID in its service (AssetShapeFileVM.ShapeFileID), which the layer permissions name.</summary>
        public long ID { get; set; }
        public string Name { get; set; }
        public bool isParent { get; set; }
        /// <summary>The layer's feature service URL ("{data source}/{resource}/FeatureServer/{ID}").</summary>
        public string Url { get; set; }
    }
}
