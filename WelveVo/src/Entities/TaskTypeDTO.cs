/*
 * Pairs a TaskID with an SRTypeID per row of TaskTypeDTO, with a DomainID and an optional sort
 * order.
 */
using SQLite;

namespace WelveVo.Entities
{
    [Table("TaskTypeDTO")]
    public class TaskTypeDTO: IDomainEntity
    {
        [PrimaryKey]
        public int TaskTypeID { get; set; }
        public int TaskID { get; set; }
        public int SRTypeID { get; set; }
        public int DomainID { get; set; }
        public int? SortOrder { get; set; }

        public TaskTypeDTO() { }
    }
}
