/*
 * Holds a short summary of one entity: its ID, number, optional date, asset name and type text;
 * data only.
 */
using System;

namespace WelveVo.Models.Common
{
    public class CAInsInfoVM
    {
        public CAInsInfoVM()
        { }
        public int EntityID { get; set; }
        public string Number { get; set; }
        public DateTime? Date { get; set; }
        public string AssetName { get; set; }
        public string Type { get; set; }
    }
}
