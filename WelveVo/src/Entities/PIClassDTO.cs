/*
 * Maps rows of PIClassDTO keyed by ClassID, with a name, account number, optional sort order and
 * an optional ParentClassID.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("PIClassDTO")]
    public class PIClassDTO : IDomainEntity
    {
        public PIClassDTO() { }
        [PrimaryKey]
        public int ClassID { get; set; }
        public String ClassName { get; set; }
        public String AccountNumber { get; set; }
        public int? SortOrder { get; set; }
        public int DomainID { get; set; }
        public int? ParentClassID { get; set; }

    }
}
