/*
 * Carries a type, given both as an ID and as text, together with a set of asset IDs; data only,
 * with no logic.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class CAInsFromAssetVM
    {
        public int TypeID { get; set; }
        public string Type { get; set; }
        public IEnumerable<int> AssetIDs { get; set; }
    }
}
