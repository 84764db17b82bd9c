/*
 * Stores key and value string pairs in the CompanyOptionDTO table, with an ID that SQLite
 * generates.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("CompanyOptionDTO")]
    public class CompanyOptionDTO
    {
        public CompanyOptionDTO() { }
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
