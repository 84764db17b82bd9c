/*
 * Holds a single static, initially empty list of AssetListVM items shared across the app.
 */
using WelveVo.Models.AssetInventory;
using System.Collections.Generic;

namespace WelveVo.Droid
{
    public static class GisHelper
    {
        public static List<AssetListVM> gisAssets = new List<AssetListVM>();
    }
}
