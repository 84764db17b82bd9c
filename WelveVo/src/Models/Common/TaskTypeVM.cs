/*
 * Links a task ID to an SR type ID within a domain, with an optional sort order.
 */
namespace WelveVo.Models.Common
{
    public class TaskTypeVM
    {
        public int TaskTypeID { get; set; }
        public int TaskID { get; set; }
        public int SRTypeID { get; set; }
        public int DomainID { get; set; }
        public int? SortOrder { get; set; }
    }
}
