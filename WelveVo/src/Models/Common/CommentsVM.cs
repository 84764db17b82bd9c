/*
 * Describes one comment: its body, the entity and object IDs it is tied to, author name and ID,
 * and creation time. It also stores CanEdit and CanDelete flags, which this class keeps but never
 * computes.
 */
using WelveVo.Entities;
using Newtonsoft.Json;
using System;

namespace WelveVo.Models.Common
{
    public class CommentsVM
    {
        public int CommentID { get; set; }
        public string Body { get; set; }
        public int EntityId { get; set; }
        public int ObjectId { get; set; }
        public DateTime? CreatedDate { get; set; }

        public string UserName { get; set; }

        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }

        public int? UserID { get; set; }
    }
}
