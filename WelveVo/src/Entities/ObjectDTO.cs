/*
 * Maps rows of ObjectDTO: an object's name and type, three capability flags, and ModifiedDate and
 * ModifiedBy, which stay null when no change was recorded.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("ObjectDTO")]
    public class ObjectDTO
    {
        public ObjectDTO() { }
        [PrimaryKey]
        public int ObjectID { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public bool IsUDFAvail { get; set; }
        public bool IsOptionAvail { get; set; }
        public bool IsSecurityMod { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public int? ModifiedBy { get; set; }
    }
}
