/*
 * Stores a RecentIds string with a UserId and ObjectId per row; SQLite generates the ID.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("RecentViewDTO")]
    public class RecentViewDTO
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public int UserId { get; set; }
        public int ObjectId { get; set; }
        public string RecentIds { get; set; }
    }
}
