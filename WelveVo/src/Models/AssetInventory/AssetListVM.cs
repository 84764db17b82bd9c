/*
 * View-model row for an asset list: plain auto-properties carrying an asset's identity, class,
 * category, location, department, work counts, dates, cost and image bytes, plus UI flags such as
 * IsSelected and ShowAssetBrief. The constructor creates an empty Common.AddressVM, so Address is
 * non-null on every new instance. All other reference members start null and value members start
 * at their defaults. Nullable IDs, costs and dates let "not set" differ from zero.
 */
using System;

namespace WelveVo.Models.AssetInventory
{
    public class AssetListVM
    {
        public AssetListVM()
        {
            // Created up front so code that reads Address on a freshly built row does not meet
            // null; a setter can still replace it with null later.
            Address = new Common.AddressVM();
        }

        public int AssetID { get; set; }
        public string AssetNumber { get; set; }
        public string AssetName { get; set; }
        public Common.AddressVM Address { get; set; }
        public int? DepartmentID { get; set; }
        public int ClassID { get; set; }
        public int? AddressID { get; set; }
        public int PreventativeCount { get; set; }
        public int CorrectiveCount { get; set; }
        public int ImageId { get; set; }
        public string Department { get; set; }
        public string AMClass { get; set; }
        public string StreetAddress { get; set; }
        public byte[] Image { get; set; }
        public bool IsSelected { get; set; }
        public double? ShapeFileId { get; set; }
        public string UniqueValue { get; set; }
        public int CategoryID { get; set; }
        public string Category { get; set; }
        public int LocationID { get; set; }
        public string Location { get; set; }
        public bool IsActive { get; set; }
        public string Division { get; set; }
        public double? PurchaseCost { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public DateTime? InstallDate { get; set; }
        public DateTime? WarrantyExpiryDate { get; set; }
        public string SecondaryName { get; set; }
        public string ScanCodeNo { get; set; }
        public bool ShowAssetBrief { get; set; }
    }
}
