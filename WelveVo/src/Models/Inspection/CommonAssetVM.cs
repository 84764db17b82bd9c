/*
 * Gives a compact view of an asset: ID, name, number, unique value, shape file ID, address,
 * category, class, department and image ID. It holds data only, and Address stays null until
 * assigned.
 */
using Newtonsoft.Json;

namespace WelveVo.Models.Inspection
{
    public class CommonAssetVM
    {
        public int AssetID { get; set; }
        public string AssetName { get; set; }
        public string AssetNumber { get; set; }
        public string UniqueValue { get; set; }
        public double? ShapeFileId { get; set; }
        public Common.AddressVM Address { get; set; }
        public string Category{ get; set; }
        public string AMClass { get; set; }
        public string Department { get; set; }
        public int ImageId { get; set; }
    }
}
