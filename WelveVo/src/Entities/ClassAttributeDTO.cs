/*
 * Holds one row of the ClassAttributeDTO table, whose ID SQLite generates on insert instead of
 * taking it from the caller.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("ClassAttributeDTO")]
    public class ClassAttributeDTO
    {
        public ClassAttributeDTO() { }
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
		public int ClassID { get; set; }
		public int SortOrder { get; set; }
        /// <summary>
        /// Stored by SQLite-net as a BLOB column.
        /// </summary>
        public byte[] ClassAttribute { get; set; }
        public int DomainID { get; set; }
        public string DockZone { get; set; }
        public int? ClassAttributeZoneID { get; set; }
    }
}
