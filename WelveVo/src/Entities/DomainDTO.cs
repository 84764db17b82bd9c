/*
 * Maps the DomainDTO table: a DomainID key and its name.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("DomainDTO")]
    public class DomainDTO
    {
        [PrimaryKey]
        public int DomainID { get; set; }
        public string DomainName { get; set; }
    }
}
