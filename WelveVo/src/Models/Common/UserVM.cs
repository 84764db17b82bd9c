/*
 * Holds a user's name, ID, domain and last login date; Duration is kept as a string.
 */
using System;

namespace WelveVo.Models.Common
{
    public class UserVM
    {
        public string UserName { get; set; }
        public string Duration { get; set; }
        public int UserID { get; set; }
        public DateTime LastLoginDate { get; set; }
        public int DomainID { get; set; }
    }
}
