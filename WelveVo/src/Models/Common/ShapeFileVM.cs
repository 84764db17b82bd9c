/*
 * Describes one stored shape file: name, path, description, the unique column's name and type, and
 * whether it has assets.
 */
namespace WelveVo.Models.Common
{
    public class ShapeFileVM
    {
        public int ShapeFileID { get; set; }
        public int DomainID { get; set; }
        public string ShapeFileName { get; set; }
        public string ShapeFilePath { get; set; }
        public string Description { get; set; }
        public string UniqueColumnName { get; set; }
        public string UniqueColumnType { get; set; }
        public bool HasAssets { get; set; }
    }
}
