/*
 * Ties a user and a layer to the connection settings used to reach that layer, and to separate
 * add, edit, delete and sync flags, with IsValid as a further flag.
 */
namespace WelveVo.Models.GIS
{
    public class GISLayerPermissionsVM
    {
        public int GISUserID { get; set; }
        public int UserID { get; set; }
        public int LayerID { get; set; }
        public LayersVM Layer { get; set; }
        public string ArcGISUserName { get; set; }
        public string ArcGISPassword { get; set; }
        public string DataSourceDefinition { get; set; }
        public string TokenURL { get; set; }
        public bool ArcGISOnline { get; set; }
        public bool AllowAdd { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowDelete { get; set; }
        public bool AllowSync { get; set; }
        public bool IsValid { get; set; }
    }
}
