/*
 * Keeps the recent IDs for one user and object as a single string.
 */
using System.Net.Http;

namespace WelveVo.Models.Common
{
    public class RecentViewVM
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ObjectId { get; set; }
        public string RecentIds { get; set; }
    }
}
