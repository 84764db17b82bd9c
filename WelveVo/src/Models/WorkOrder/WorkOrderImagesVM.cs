/*
 * Groups PM links and asset readings for one update, with a flag for updating PM meter readings.
 */
using System.Collections.Generic;

namespace WelveVo.Models.WorkOrder
{
    public class WOAssetsWithPMAndReadingDetailsVM
    {
        /// <summary>
        /// Unlike several other models here, the constructor leaves both lists null.
        /// </summary>
        public WOAssetsWithPMAndReadingDetailsVM()
        {
        }

        public bool UpdatePMMeterReading { get; set; }
        public List<WOAssetsWithPMDetailsVM> PMDetails { get; set; }
        public List<WelveVo.Models.AssetInventory.AssetReadingVM> ReadingDetails { get; set; }
    }

    public class WOAssetsWithPMDetailsVM
    {
        public WOAssetsWithPMDetailsVM()
        {
        }

        public int PMID { get; set; }
        public int AssetID { get; set; }
        public string MeterType { get; set; }
    }
}
