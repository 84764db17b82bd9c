/*
 * Holds one object's ID, name and type, three availability flags, and an optional last-modified
 * date and modifier ID.
 */
using System;

namespace WelveVo.Models.Common
{
    public class QuarevikObjectVM
    {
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
