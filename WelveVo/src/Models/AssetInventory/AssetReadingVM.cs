/*
 * Two plain data holders for asset meter readings. AssetReadingVM carries one reading with its
 * asset, date, optional PM and work order links and insert results. MAssetReadingValidVM reports
 * one validity flag and one message for the reading value, and another pair for its date.
 */
using System;
using WelveVo.Entities;

namespace WelveVo.Models.AssetInventory
{
    public class AssetReadingVM : IQueueEntity
    {
        public AssetReadingVM()
        {
        }

        public int AssetReadingID { get; set; }
        public string MeterType { get; set; }
        public int AssetID { get; set; }
        public double Reading { get; set; }
        public DateTime ReadingDate { get; set; }
        public string Comments { get; set; }
        public int? PMID { get; set; }
        public int? WOID { get; set; }
        public string AssetName { get; set; }
        public string AssetNumber { get; set; }

        public int LastInsertedID { get; set; }
        public string UpdatedNumber { get; set; }
    }

    public class MAssetReadingValidVM
    {
        public bool IsReadingValid { get; set; }
        public bool IsReadingDateValid { get; set; }
        public string InvalidReadingMsg { get; set; }
        public string InvalidReadingDateMsg { get; set; }

    }

}
