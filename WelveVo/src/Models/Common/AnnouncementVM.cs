/*
 * Announcement record; Device is a list of strings that starts null until assigned, while DeviceID
 * is a single integer.
 */
using System;
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class AnnouncementVM
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string Type { get; set; }

        public List<string> Device { get; set; }

        public int UserID { get; set; }

        public int DeviceID { get; set; }

        public DateTime CreatedDate { get; set; }
    }
}
