/*
 * Maps rows of ShapeFileDTO keyed by ShapeFileID: file name, path, description, the unique
 * column's name and type, and a HasAssets flag. LayersDTO repeats these columns.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("ShapeFileDTO")]
    public class ShapeFileDTO
    {
        public ShapeFileDTO() { }
        [PrimaryKey]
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
