/*
 * Holds one message per row of SystemMessageDTO: a code, text, type, language and an IsClient
 * flag.
 */
using System;
using SQLite;

namespace WelveVo.Entities
{
    [Table("SystemMessageDTO")]
    public class SystemMessageDTO
    {
        [PrimaryKey]
        public int SystemMessageID { get; set; }
        public string Code { get ; set; }
        public string Message { get ; set; }
        public string Type { get ; set; }
        public bool IsClient { get; set; }
        public string Language { get ; set; }
    }
}
