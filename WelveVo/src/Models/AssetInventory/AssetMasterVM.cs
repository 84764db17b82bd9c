/*
 * Page of asset list rows with a Count and the filters applied; both collections start empty, and
 * Count is stored on its own, not derived from Assets.
 */
using System.Collections.Generic;

namespace WelveVo.Models.AssetInventory
{
    public class AssetMasterVM
    {
        public AssetMasterVM()
        {
            Assets = new List<AssetListVM>();
            AppliedFilter = new Dictionary<string, Dictionary<string, string>>();
        }

        public int Count { get; set; }

        public List<AssetListVM> Assets { get; set; }

        public Dictionary<string, Dictionary<string, string>> AppliedFilter { get; set; }

    }
}
