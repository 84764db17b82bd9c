/*
 * Maps rows of ProjectDTO keyed by ProjectID: number, name, status, type and priority as strings,
 * a non-nullable IsActive and an optional ParentProjectID.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("ProjectDTO")]
    public class ProjectDTO : IDomainEntity
    {
        public ProjectDTO() { }
        [PrimaryKey]
        public int ProjectID { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectName { get; set; }
        public Boolean IsActive { get; set; }
        public string ProjectStatus { get; set; }
        public string ProjectType { get; set; }
        public string ProjectPriority { get; set; }
        public int? ParentProjectID { get; set; }
        public int DomainID { get; set; }
    }
}
