/*
 * Two data holders. One records an asset's replacement (its WOID, date, replacement ID and number,
 * and whether it is complete), and the other holds yes/no choices, all false by default, for
 * cloning it.
 */
using System;

namespace WelveVo.Models.AssetInventory
{

    public class AssetReplaceVM
    {

        public int AssetID { get; set; }

        public int WOID { get; set; }

        public DateTime? ReplaceDate { get; set; }

        /// <summary>
        /// Nullable, because a replacement asset may not have been picked yet.
        /// </summary>
        public int? ReplaceAssetID { get; set; }

        public string ReplaceAssetNumber { get; set; }

        public bool ReplaceComplete { get; set; }

    }

    public class ReplaceAssetCloneVM
    {
        public bool Docs { get; set; }

        public bool Image { get; set; }

        public bool PartList { get; set; }

        public bool AssetAttributes { get; set; }

        public bool Vendor { get; set; }

        public bool PM { get; set; }

        public bool PdM { get; set; }

        public bool QRCode { get; set; }

    }

}
