/*
 * Holds one trip per row, keyed by TripID, with its name and a WOID.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("WorkOrderTripDTO")]
    public class WorkOrderTripDTO
    {
        [PrimaryKey]
        public int TripID { get; set; }
        public int WOID { get; set; }
        public string TripName { get; set; }
    }
}
