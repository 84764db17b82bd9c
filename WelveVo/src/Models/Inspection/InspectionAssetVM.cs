/*
 * Links one asset to an inspection through InspectionAssetID and InspectionID. It carries that
 * asset's descriptive fields, a LOTO flag, BackflowID and PMID, a completion flag and location. It
 * is data only: unassigned IDs read 0 and Address reads null.
 */
using Newtonsoft.Json;

namespace WelveVo.Models.Inspection
{
    public class InspectionAssetVM
    {
        public int InspectionAssetID { get; set; }

        public int InspectionID { get; set; }

        public int AssetID { get; set; }

        public string AssetNumber { get; set; }

        public string AssetName { get; set; }

        public string AMClass { get; set; }

        public int ClassID { get; set; }

        public string Category { get; set; }

        public int? CategoryID { get; set; }

        public bool LOTO { get; set; }

        public string Department{ get; set; }

        public int BackflowID{ get; set; }

         public int PMID{ get; set; }

        public bool IsComplete { get; set; }

        public string UniqueValue{ get; set; }

        public double? ShapeFileId{ get; set; }

        public Common.AddressVM Address { get; set; }
    }
}
